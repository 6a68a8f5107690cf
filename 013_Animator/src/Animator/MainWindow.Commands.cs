/*
 * Binds the main window's routed commands to their Executed and CanExecute handlers and implements
 * a group of them: previews, converting Left/Top motion into a Bézier path, and inserting key
 * frames. It also rebuilds the effect settings panel for the selected element, fills the symbol
 * popup on first open, and passes through the focused items of the live animation and effect child
 * controls. The key frame and Bézier commands wrap their edits in one undo batch, which is closed
 * in a finally block so a thrown exception still ends it. InitCommands must run before any of
 * these commands can be invoked or enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using A5Model.Model;
using Animator.Classes;
using Animator.Controls;
using Animator.Model;
using Animator.View;
using MonitoredUndo;

namespace Animator
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds effectsPanel with one configuration control per Effect animation of the single
        /// selected element in currentStoryboard. With zero or several selected element views the
        /// panel is cleared and left empty. When selectBackground is true and that one element is
        /// an ESceneBackground, the background tab is selected as well.
        /// </summary>
        private void UpdateEffectControls(bool selectBackground)
        {
            Element selectedElement = null;

            // Returns before clearing, so without a storyboard or selection service the panel
            // keeps whatever controls it already had.
            if (currentStoryboard == null || designerCanvas.SelectionService == null) return;

            IEnumerable<Animation> effects = null;

            // OfType drops selection items that are not ElementView, so other selected objects do
            // not count toward the single-selection test below.
            IEnumerable<ElementView> selectedViews = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>();

            // Only exactly one selected view yields effects; otherwise effects stays null and
            // selectedElement stays null, so the background check below is false.
            if (selectedViews.Count() == 1)
            {
                selectedElement = selectedViews.First().Element;
                // The query is lazy and runs in the foreach below, keeping animations that belong
                // to this element and are Effect instances.
                effects = currentStoryboard.Animations.Where(m => m.Element == selectedElement && m is Effect);
            }

            if (selectBackground && selectedElement is ESceneBackground)
                backgroundTab.IsSelected = true;

            // Cleared on every call before adding, so repeated calls do not pile up controls, and
            // an empty selection leaves an empty panel.
            effectsPanel.Children.Clear();

            if (effects != null)
            {
                foreach (Effect effect in effects)
                {
                    // ConfigurationControlType is treated as a type name inside the executing
                    // assembly; that type must exist there, derive from EffectControlBase and have
                    // a public parameterless constructor, since the next line invokes it and casts
                    // the result.
                    Type controlType = Assembly.GetExecutingAssembly().GetType(effect.ConfigurationControlType);
                    EffectControlBase control = (EffectControlBase)controlType.GetConstructor(Type.EmptyTypes).Invoke(null);
                    effectsPanel.Children.Add(control);

                    // The control is added to the panel first and then loaded with the effect and
                    // the time cursor.
                    control.LoadData(effect, myTimeCursor);
                }
            }
        }

        /// <summary>
        /// Only opens the popup; the symbol list itself is filled by the Opened handler.
        /// </summary>
        void buttonSVGSymbol_Click(object sender, RoutedEventArgs e)
        {
            popupSVGSymbols.IsOpen = true;
        }

        private void popupSVGSymbols_Opened(object sender, EventArgs e)
        {
            // The symbol list is built once, at the first opening; later openings find ItemsSource
            // set and reuse it.
            if (listSVGSymbols.ItemsSource == null)
            {
                SVGSymbols symbols = new SVGSymbols();
                listSVGSymbols.ItemsSource = symbols.Symbols;
            }
        }

        public void OpenUserLiveAnimations()
        {
            liveAnimationsControl.OpenUserLiveAnimations();
        }

        /// <summary>
        /// These read-only properties pass through whatever the child controls report as focused,
        /// for the live animation and effect commands to use.
        /// </summary>
        public LiveAnimationListControl FocusedSetControl
        {
            get
            {
                return liveAnimationsControl.FocusedSetControl;
            }
        }

        public LiveAnimationSet FocusedSet
        {
            get
            {
                return liveAnimationsControl.FocusedSet;
            }
        }

        public EffectDescription FocusedEffectDescription
        {
            get
            {
                return effectsControl.FocusedEffectDescription;
            }
        }

        /// <summary>
        /// Each binding pairs a command with its Executed and CanExecute handlers on this window;
        /// WPF asks the CanExecute handler to enable or disable the menu items and buttons bound to
        /// that command. Calling this a second time would add a second set of bindings.
        /// </summary>
        public void InitCommands()
        {
            //File Menu
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, Cut_Executed, Cut_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, Copy_Executed, Copy_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, Paste_Executed, Paste_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, Delete_Executed, Delete_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, Undo_Executed, Undo_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, Redo_Executed, Redo_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, Save_Executed, Save_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, SaveAs_Executed, SaveAs_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, New_Executed, New_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, Open_Executed, Open_Enabled));

            // BringForward, BringToFront, SendBackward and SendToBack all share Order_Enabled, so
            // they are enabled or disabled together.
            this.CommandBindings.Add(new CommandBinding(BringForward, BringForward_Executed, Order_Enabled));
            this.CommandBindings.Add(new CommandBinding(CopyWithAnimation, CopyElementsWithAnimation_Executed, CopyElementsWithAnimation_Enabled));
            this.CommandBindings.Add(new CommandBinding(CopyKeyFrames, CopyKeyFrames_Executed, CopyKeyFrames_Enabled));
            this.CommandBindings.Add(new CommandBinding(BringToFront, BringToFront_Executed, Order_Enabled));
            this.CommandBindings.Add(new CommandBinding(SendBackward, SendBackward_Executed, Order_Enabled));
            this.CommandBindings.Add(new CommandBinding(SendToBack, SendToBack_Executed, Order_Enabled));

            this.CommandBindings.Add(new CommandBinding(Group, Group_Executed, Group_Enabled));
            this.CommandBindings.Add(new CommandBinding(UnGroup, UnGroup_Executed, UnGroup_Enabled));

            this.CommandBindings.Add(new CommandBinding(Export, Export_Executed, Export_Enabled));
            this.CommandBindings.Add(new CommandBinding(ExportAsGif, ExportAsGif_Executed, ExportAsGif_Enabled));
            this.CommandBindings.Add(new CommandBinding(ExportWebSiteX5, ExportWebSiteX5_Executed, ExportWebSiteX5_Enabled));
            this.CommandBindings.Add(new CommandBinding(ShowConfig, ShowConfig_Executed, ShowConfig_Enabled));
            this.CommandBindings.Add(new CommandBinding(DeleteScene, DeleteScene_Executed, DeleteScene_Enabled));

            this.CommandBindings.Add(new CommandBinding(TogglePropertiesCommand, TogglePropertiesCommand_Executed, TogglePropertiesCommand_Enabled));
            this.CommandBindings.Add(new CommandBinding(ToggleSceneBarCommand, ToggleSceneBarCommand_Executed, ToggleSceneBarCommand_Enabled));
            this.CommandBindings.Add(new CommandBinding(ToggleLiveAnimationCommand, ToggleLiveAnimationCommand_Executed, ToggleLiveAnimationCommand_Enabled));
            this.CommandBindings.Add(new CommandBinding(ToggleEffectsCommand, ToggleEffectsCommand_Executed, ToggleEffectsCommand_Enabled));
            this.CommandBindings.Add(new CommandBinding(ToggleSideBarCommand, ToggleSideBarCommand_Executed, ToggleSideBarCommand_Enabled));

            this.CommandBindings.Add(new CommandBinding(OpenForum, OpenForum_Executed, OpenForum_Enabled));

            //LiveAnimaton Menu
            this.CommandBindings.Add(new CommandBinding(CreateNewLiveAnimation, CreateNewLiveAnimation_Executed, CreateNewLiveAnimation_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplyFocusedLiveAnimation, ApplyFocusedLiveAnimation_Executed, ApplyFocusedLiveAnimation_Enabled));
            this.CommandBindings.Add(new CommandBinding(EditLiveAnimationName, EditLiveAnimationName_Executed, EditLiveAnimationName_Enabled));
            this.CommandBindings.Add(new CommandBinding(DeleteLiveAnimation, DeleteLiveAnimation_Executed, DeleteLiveAnimation_Enabled));

            this.CommandBindings.Add(new CommandBinding(ApplyFocusedEffect, ApplyFocusedEffect_Executed, ApplyFocusedEffect_Enabled));

            //Other
            this.CommandBindings.Add(new CommandBinding(DuplicateScene, DuplicateScene_Executed, DuplicateScene_Enabled));

            this.CommandBindings.Add(new CommandBinding(PlayPause, PlayPause_Executed, PlayPause_Enabled));
            this.CommandBindings.Add(new CommandBinding(Rewind, Rewind_Executed, Rewind_Enabled));
            this.CommandBindings.Add(new CommandBinding(Forward, Forward_Executed, Forward_Enabled));
            this.CommandBindings.Add(new CommandBinding(StepBackward, StepBackward_Executed, StepBackward_Enabled));
            this.CommandBindings.Add(new CommandBinding(StepForward, StepForward_Executed, StepForward_Enabled));

            this.CommandBindings.Add(new CommandBinding(MoveLeft, MoveLeft_Executed, MoveLeft_Enabled));
            this.CommandBindings.Add(new CommandBinding(MoveRight, MoveRight_Executed, MoveRight_Enabled));
            this.CommandBindings.Add(new CommandBinding(MoveUp, MoveUp_Executed, MoveUp_Enabled));
            this.CommandBindings.Add(new CommandBinding(MoveDown, MoveDown_Executed, MoveDown_Enabled));

            this.CommandBindings.Add(new CommandBinding(Preview, Preview_Executed, Preview_Enabled));

            this.CommandBindings.Add(new CommandBinding(PreviewBrowser1, PreviewBrowser1_Executed, PreviewBrowser1_Enabled));
            this.CommandBindings.Add(new CommandBinding(PreviewBrowser2, PreviewBrowser2_Executed, PreviewBrowser2_Enabled));
            this.CommandBindings.Add(new CommandBinding(PreviewBrowser3, PreviewBrowser3_Executed, PreviewBrowser3_Enabled));

            //Toolbar
            this.CommandBindings.Add(new CommandBinding(InsertKeyFrame, InsertKeyFrame_Executed, InsertKeyFrame_Enabled));
            this.CommandBindings.Add(new CommandBinding(ConvertToBezierPath, ConvertToBezierPath_Executed, ConvertToBezierPath_Enabled));

            this.CommandBindings.Add(new CommandBinding(PreviewAll, PreviewAll_Executed, PreviewAll_Enabled));
            this.CommandBindings.Add(new CommandBinding(PreviewCurrentScene, PreviewCurrentScene_Executed, PreviewCurrentScene_Enabled));
            this.CommandBindings.Add(new CommandBinding(PreviewAllGsap, PreviewAllGsap_Executed, PreviewAllGsap_Enabled));
        }

        /// <summary>
        /// Always enabled.
        /// </summary>
        private void OpenForum_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenForum_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Picks one of two support addresses by the program culture, Japanese or any other,
            // and hands it to Process.Start.
            if (A5Model.Classes.A5Culture.Instance.ProgramCulture == A5Model.Classes.A5Culture.ProgramCultures.Japanese )
                System.Diagnostics.Process.Start("https://jp-support.example/support");
            else
                System.Diagnostics.Process.Start("http://forum.vendor.example/index.php");
        }

        private void PreviewCurrentScene_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs a current scene, whose position is used below.
            e.CanExecute = currentScene != null;
        }

        private void PreviewCurrentScene_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Passes 0 as the first argument, as Preview does, plus the current scene's position
            // in currentProject.Scenes as the second.
            PreviewCommand(0, currentProject.Scenes.IndexOf(currentScene));
        }

        private void PreviewAll_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled when there is no current scene, no project, or a project with no scenes.
            if (currentScene == null || currentProject == null || currentProject.Scenes.Count() == 0)
                e.CanExecute = false;
            else
                e.CanExecute = true;

        }

        private void PreviewAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Same call as Preview_Executed, but reachable only when the check above passes, while
            // Preview is always enabled.
            PreviewCommand(0);
        }

        private void PreviewAllGsap_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (currentScene == null || currentProject == null || currentProject.Scenes.Count() == 0)
                e.CanExecute = false;
            else
                e.CanExecute = true;
        }

        private void PreviewAllGsap_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //Start html5 gsap previewer
            PreviewCommand(0, null, true);
        }

        /// <summary>
        /// Builds a Bézier animation for the one selected element from its Left and Top animations:
        /// the start point is the position at time zero, each later Left or Top key time gets a key
        /// frame holding the position sampled there, and then direction handles are set between
        /// neighbouring points.
        /// </summary>
        private void ConvertToBezierPath_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Everything up to the finally block becomes one change set, so a single Undo reverts
            // the whole conversion.
            UndoService.Current[MyUndoRoot.Instance].BeginChangeSetBatch("Convert to Bézier", true);

            try
            {
                var propertyLeft = AnimatableProperties.Instance.GetPropertyByName("Left");
                var propertyTop = AnimatableProperties.Instance.GetPropertyByName("Top");
                // First() needs a selected element view; ConvertToBezierPath_Enabled allows the
                // command only when exactly one is selected.
                Element element = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().First().Element;

                BezierPoint startPoint = new BezierPoint();

                // The storyboard values of Left and Top at time zero are cast to double and form
                // the path's start point.
                double x = (double)currentStoryboard.GetPropertyValue(System.TimeSpan.Zero, element, propertyLeft);
                double y = (double)currentStoryboard.GetPropertyValue(System.TimeSpan.Zero, element, propertyTop);
                startPoint.Pos = new Point(x, y);

                Animation animation = AnimationHelper.GetOrCreateAnimation(currentStoryboard, element, "Bézier", true, startPoint);

                // On the main storyboard the start point is also stored on the element, and the
                // handle loop below reads it back from there for the first key frame.
                if (currentStoryboard.IsMainStoryboard)
                    element.BezierStart = startPoint;


                // Gathers every Left and Top key frame after time zero and sorts by time. A time
                // keyed in both animations appears twice; for example Left keys at 1s and 2s and
                // Top keys at 2s and 3s give 1s, 2s, 2s, 3s, and the second visit to 2s writes the
                // same sampled point again.
                var pAni = currentStoryboard.Animations
                    .Where(m => m.Element == element && (m.Property == propertyLeft || m.Property == propertyTop))
                    .SelectMany(m => m.KeyFrames, (m, k) => new { m, k })
                    .Where(t => t.k.KeyTime > TimeSpan.Zero)
                    .Select(t => t.k);
                var pKeys = pAni.OrderBy(m => m.KeyTime);

                foreach (KeyFrame keyFrame in pKeys)
                {
                    KeyFrame newKeyFrame = AnimationHelper.GetOrCreateKeyFrame(animation, keyFrame.KeyTime, false);

                    // A source key frame with a null value still gets a key frame at its time, but
                    // no point is written into it.
                    if (keyFrame.KeyValue != null)
                    {
                        BezierPoint pnt = new BezierPoint();

                        // Both coordinates are read from the storyboard at this time, so a time
                        // keyed only in Top still gets Left's value for that moment.
                        double x2 = (double)currentStoryboard.GetPropertyValue(keyFrame.KeyTime, element, propertyLeft);
                        double y2 = (double)currentStoryboard.GetPropertyValue(keyFrame.KeyTime, element, propertyTop);
                        pnt.Pos = new Point(x2, y2);

                        newKeyFrame.KeyValue = pnt;
                    }
                }

                AnimationHelper.AdjustDuration(animation);

                // Key frame j gets StartDir aimed at the next point when it is not the last, and
                // EndDir aimed at the previous point when it is not the first, both through
                // GetPointOnLine with 20. With three key frames, j = 0 sets only StartDir, j = 1
                // sets both, j = 2 sets only EndDir; a single key frame gets neither.
                for (int j = 0; j < animation.KeyFrames.Count; j++)
                {
                    if (j < animation.KeyFrames.Count - 1)
                    {
                        BezierPoint p1 = null;
                        // For the first key frame the point comes from element.BezierStart on the
                        // main storyboard and from the key frame at time zero otherwise; later
                        // frames use the storyboard value at their own key time.
                        if (j == 0 && currentStoryboard.IsMainStoryboard)
                            p1 = element.BezierStart;
                        else if (j == 0 && !currentStoryboard.IsMainStoryboard)
                            p1 = (BezierPoint)AnimationHelper.GetExistingKeyFrame(animation, TimeSpan.Zero).KeyValue;
                        else
                            p1 = (BezierPoint)currentStoryboard.GetPropertyValue(animation.KeyFrames[j].KeyTime, element, animation.Property);

                        BezierPoint p2 = (BezierPoint)AnimationHelper.GetExistingKeyValueAfter(animation, animation.KeyFrames[j].KeyTime);

                        p1.StartDir = AnimationHelper.GetPointOnLine(p1.Pos, p2.Pos, 20);
                    }

                    if (j > 0)
                    {
                        BezierPoint p1 = (BezierPoint)currentStoryboard.GetPropertyValue(animation.KeyFrames[j].KeyTime, element, animation.Property);
                        BezierPoint p2 = (BezierPoint)currentStoryboard.GetPropertyValue(animation.KeyFrames[j - 1].KeyTime, element, animation.Property);

                        p1.EndDir = AnimationHelper.GetPointOnLine(p1.Pos, p2.Pos, 20);
                    }
                }

                // Called after all key frames and handles are written, so the refreshed view shows
                // the finished Bézier animation.
                RefreshAnimations();
            }
            finally
            {
                UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
            }
        }

        /// <summary>
        /// Enables conversion only for exactly one selected element that has no Bézier animation
        /// yet and has both a Left and a Top animation, each with a key value after time zero;
        /// these are the conditions the Executed handler relies on for First() and for sampling.
        /// </summary>
        private void ConvertToBezierPath_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            //count selection == 1
            //Element has both animtions Top Left, but no Bézier animation 

            bool canConvert = false;

            if (designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().Count() == 1)
            {
                Element element = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().First().Element;
                Animation animation = AnimationHelper.GetExistingAnimation(currentStoryboard, element, "Bézier");

                // An existing Bézier animation disables the command, so conversion cannot run
                // twice on the same element.
                if (animation == null)
                {
                    Animation animationLeft = AnimationHelper.GetExistingAnimation(currentStoryboard, element, "Left");

                    if (animationLeft != null)
                    {
                        if (animationLeft != null && AnimationHelper.GetExistingKeyValueAfter(animationLeft, TimeSpan.Zero) != null)
                        {
                            Animation animationTop = AnimationHelper.GetExistingAnimation(currentStoryboard, element, "Top");

                            if (animationTop != null)
                            {
                                if (animationTop != null && AnimationHelper.GetExistingKeyValueAfter(animationTop, TimeSpan.Zero) != null)
                                    canConvert = true;
                            }
                        }
                    }
                }
            }

            e.CanExecute = canConvert;
        }

        /// <summary>
        /// If any selected timeline row is a plain animation, only those rows get a key frame at
        /// the current time and element group rows are ignored; otherwise each selected element
        /// group row gives a key frame to every animation of that element in currentStoryboard. For
        /// example, selecting an element group row together with its Left row keys only Left.
        /// </summary>
        private void InsertKeyFrame_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UndoService.Current[MyUndoRoot.Instance].BeginChangeSetBatch(Properties.Resources.Keyframeshinzufügen, true);

            try
            {
                bool hasAnimations = false;
                // This first pass only decides which of the two modes below applies.
                foreach (AnimationViewModel x in animationCollectionViewModel.SelectionService.CurrentSelection)
                {
                    if (!x.IsElementGroup)
                    {
                        hasAnimations = true;
                    }
                }

                if (hasAnimations)
                {
                    foreach (AnimationViewModel animationVM in animationCollectionViewModel.SelectionService.CurrentSelection)
                    {
                        if (animationVM.IsElementGroup)
                        {
                        }
                        else
                        {
                            AddKeyFrameAtCurrentTime(animationVM.Animation);
                        }
                    }
                }
                else //element
                {
                    foreach (AnimationViewModel animationVM in animationCollectionViewModel.SelectionService.CurrentSelection)
                    {
                        if (!animationVM.IsElementGroup)
                            continue;

                        // Goes through every animation in the storyboard, effects included, and
                        // keys each one whose Element matches the group row.
                        foreach (Animation x in currentStoryboard.Animations)
                        {
                            if (x.Element == animationVM.Element)
                                AddKeyFrameAtCurrentTime(x);
                        }
                    }
                }
            }
            finally
            {
                UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
            }
        }

        /// <summary>
        /// Always enabled; with an empty selection neither loop does anything and the undo batch
        /// holds no changes.
        /// </summary>
        private void InsertKeyFrame_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Preview_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PreviewCommand(0);
        }

        private void Preview_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void PreviewBrowser1_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The three browser commands pass 1, 2 and 3 as the first argument, where the other
            // preview commands pass 0.
            PreviewCommand(1);
        }

        private void PreviewBrowser1_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void PreviewBrowser2_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PreviewCommand(2);
        }

        private void PreviewBrowser2_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void PreviewBrowser3_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PreviewCommand(3);
        }

        private void PreviewBrowser3_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
