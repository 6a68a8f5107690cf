/*
 * Command handlers for the main window, each command paired with an _Executed handler that does
 * the work and an _Enabled handler that sets CanExecute. Scene duplication and applying live
 * animation sets or effects run inside an UndoBatch, so each command undoes as a single step. Live
 * animation sets are built from the selected key frames, kept in customLiveAnimationSets, and the
 * whole collection is written to the "userLiveAnimations" folder under the data directory after
 * every create or delete. Panel toggles flip visibility flags on Configuration.Instance. Effects
 * are applied by creating an Effect of the description's type and adding it to the current
 * storyboard with one key frame valued true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MonitoredUndo;
using Animator.Controls;
using Animator.Model;
using Animator.Properties;
using Animator.Windows;
using Animator.View;
using Animator.Classes;

namespace Animator
{
    public partial class MainWindow : Window
    {
	    // '#LA1#
        private void DuplicateScene_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // All page number shifts and the insert share one undo batch, so one undo removes the
            // copy and restores the old numbering together.
            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.Szeneduplizieren))
            {
                var curScene = currentScene;
                // The list position is kept apart from PageNo, because PageNo is the visible page
                // number while index decides where the copy sits in Scenes.
                var index = currentProject.Scenes.IndexOf(curScene);

                // Pagenumbers after selected Page are increased by 1
                foreach (var sc in currentProject.Scenes)
                {
                    // Shifting first keeps page numbers unique: with pages 1, 2, 3 and page 2
                    // duplicated, page 3 becomes 4 and the copy takes the freed number 3.
                    if (sc.PageNo > curScene.PageNo) ++sc.PageNo;
                }

                // Duplicate scene is inserted one after current scene
                var newScene = curScene.DeepClone();
                // Set after the shift loop, so the copy is not itself renumbered by it.
                newScene.PageNo = curScene.PageNo + 1;
                currentProject.Scenes.Insert(index + 1, newScene);
            }
            return;
        }
        
        private void DuplicateScene_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only with a current scene, since the execute handler reads curScene.PageNo
            // without a null check.
            e.CanExecute = (currentScene != null) ? true : false;
            return;
        }

        #region LiveAnimation Operations

        // '#LA2#
        private void CreateNewLiveAnimation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The selection is copied into a new list before the set is built from the storyboard.
            List<KeyFrame> keyFrames = new List<KeyFrame>(keyFrameSelectionService.CurrentSelection.OfType<KeyFrame>());
            LiveAnimationSet newSet = LiveAnimationSet.FromStoryboard(currentStoryboard, keyFrames);
            customLiveAnimationSets.Sets.Add(newSet);
            // The back reference lets DeleteLiveAnimation remove a set through
            // FocusedSet.Collection.
            newSet.Collection = customLiveAnimationSets;

            var saveDir = System.IO.Path.Combine(StorageHelper.GetDataDir(), "userLiveAnimations");
            // The whole collection is saved, not only the new set.
            StorageHelper.Instance.SaveLiveAnimationSet(customLiveAnimationSets, saveDir);
            // The sidebar is opened before the user animations are listed, so the new set is
            // visible when it becomes the focused set below.
            if (Configuration.Instance.SideBarState != Configuration.DockingStates.SideBarOpen)
                Configuration.Instance.SideBarState = Configuration.DockingStates.SideBarOpen;
            OpenUserLiveAnimations();

            FocusedSetControl.FocusedSet = newSet;
        }

        private void CreateNewLiveAnimation_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // At least one selected item is needed; only KeyFrame items are used when the set is
            // built.
            e.CanExecute = keyFrameSelectionService.CurrentSelection.Count > 0;
        }

        // '#LA3#
        private void ApplyFocusedLiveAnimation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // One undo batch covers the application to every selected element.
            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.LiveAnimationanwende))
            {
                foreach (ElementView elV in designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>())
                {
                    DoApplyLiveAnimationSet(currentStoryboard, elV, FocusedSet);
                }
            }
        }

        /// <summary>
        /// For every animation in the set, finds or creates the matching animation on the element,
        /// then copies its key frames shifted by the current time: a stored key at 2s with the
        /// pointer at 5s lands at 7s.
        /// </summary>
        public static void DoApplyLiveAnimationSet(Storyboard sb, ElementView elV, LiveAnimationSet set)
        {
            Element elm = elV.Element;
            foreach (var anS in set.Animations)
            {
                object initialValue = null;
                // A Bézier animation needs a start value: the element's top-left corner, with a
                // direction point 10 units right and down from it.
                if (anS.Property.PropName == "Bézier")
                {
                    initialValue = new BezierPoint() { Pos = new Point(elm.Left, elm.Top), StartDir = new Point(elm.Left + 10d, elm.Top + 10d) };
                }
                var an = AnimationHelper.GetOrCreateAnimation(sb, elm, anS.Property.PropName, true, initialValue);

                foreach (var kfS in anS.KeyFrames)
                {
                    var kf = AnimationHelper.GetOrCreateKeyFrame(an, StaticTimePointer.CurrentTime + kfS.KeyTime, false);
                    // Bézier points are cloned so the storyboard and the stored set never share
                    // one instance; other values are assigned as they are.
                    if (kfS.KeyValue != null && an.Property.PropName == "Bézier") // Avoid that thes are referened kf.KeyValues
                        kf.KeyValue = ((BezierPoint)kfS.KeyValue).Clone();
                    else
                        kf.KeyValue = kfS.KeyValue;
                }
                // Duration is adjusted once per animation, after all of its key frames exist.
                AnimationHelper.AdjustDuration(an);
            }
        }

        private void ApplyFocusedLiveAnimation_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs both a focused set and at least one selected element view.
            e.CanExecute = (FocusedSet != null && designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().Count() > 0);
        }

        // '#LA5#
        private void EditLiveAnimationName_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Edit mode is reached through the ListTextBox inside the container of the selected
            // item; any missing step ends the command silently.
            ListBox lb = FocusedSetControl.listBox;
            // don't worry for setting focus... the edit textbox is visible already when clicked
            if (lb == null) return;
            ListBoxItem lbi = WpfHelper.GetListBoxItemFromSelectedItem(lb);
            // lbi should not be null in this context
            if (lbi != null)
            {
                ListTextBox ltb = WpfHelper.FindChild<ListTextBox>(lbi, null);
                ltb?.SetInEditMode();
            }
        }

        private void EditLiveAnimationName_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always present focus Control, surely will be FocusedSet != null 
            // but normally you don't edit name here
            e.CanExecute = true;
        }

        // '#LA6#
        private void DeleteLiveAnimation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // After removal the user collection is saved, so the deletion persists.
            FocusedSet.Collection.Sets.Remove(FocusedSet);
            var saveDir = System.IO.Path.Combine(StorageHelper.GetDataDir(), "userLiveAnimations");
            StorageHelper.Instance.SaveLiveAnimationSet(customLiveAnimationSets, saveDir);
        }

        private void DeleteLiveAnimation_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (FocusedSet != null);
        }

        #endregion

        #region Config Toggles

        // '#LA7#
        // Platform
        private void ToggleSideBarCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each toggle inverts one visibility flag; the enabled handlers below return true,
            // except the effects bar.
            Configuration.Instance.SideBarVisible = !Configuration.Instance.SideBarVisible;
        }

        private void ToggleSideBarCommand_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        // '#LA8#
        // Properties
        private void TogglePropertiesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Configuration.Instance.PropertiesBarVisible = !Configuration.Instance.PropertiesBarVisible;
        }

        private void TogglePropertiesCommand_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        // '#LA9#
        // Scene
        private void ToggleSceneBarCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Configuration.Instance.SceneBarVisible = !Configuration.Instance.SceneBarVisible;
        }

        private void ToggleSceneBarCommand_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        // '#LA10#
        // LiveAnimation
        private void ToggleLiveAnimationCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Configuration.Instance.LiveAnimationBarVisible = !Configuration.Instance.LiveAnimationBarVisible;
        }

        private void ToggleLiveAnimationCommand_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        // '#LA11#
        // Effect
        private void ToggleEffectsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Configuration.Instance.EffectBarVisible = !Configuration.Instance.EffectBarVisible;
        }

        private void ToggleEffectsCommand_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The effects bar can be toggled only when Lic.ProgramFeatures.HasEffects is true.
            e.CanExecute = Lic.ProgramFeatures.HasEffects;
        }

        #endregion

        // '#LA12#
        #region Effect Operation

        private void ApplyFocusedEffect_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.Effektanwenden))
            {
                // Background effects go to a hidden scene element; all other effects go to each
                // selected element at the time cursor.
                if (FocusedEffectDescription.IsBackgroundAnimation)
                {
                    // Apply effect to the scene background
                    ApplyBackgroundEffect(FocusedEffectDescription);
                }
                else
                {
                    // Apply Effect to all selected elements
                    foreach (ElementView elV in designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>())
                    {
                        ApplyElementEffect(elV, FocusedEffectDescription, currentStoryboard, myTimeCursor.CurrentTime);
                    }
                }
            }
            // Runs after the undo batch has closed; ApplyElementEffect also calls it once per
            // element.
            ShowEffectTab();
        }

        private void ApplyBackgroundEffect(EffectDescription currentEffectDescription)
        {
            // The hint dialog is shown before anything changes.
            ShowInvisibleEffectHint();

            // Find existing background element or create a new one
            ESceneBackground elToApplyEffect = null;
            var effectType = currentEffectDescription.EffectType;
            // Reuses the first background element with the same effect type; the null-conditional
            // makes non-background elements compare as null, so they never match a set type.
            var availableBackgrounds = currentScene.Elements.Where(el => (el as ESceneBackground)?.EffectType == effectType);
            if (availableBackgrounds.Any())
                elToApplyEffect = availableBackgrounds.First() as ESceneBackground;
            else
            {
                elToApplyEffect = new ESceneBackground();
                elToApplyEffect.EffectType = effectType;
                // The number is the element count plus one: a scene with 4 elements gives "#5".
                elToApplyEffect.Name = Animator.Properties.Resources.Hintergrund + currentEffectDescription.DisplayName + " #" + (currentScene.Elements.Count+1).ToString();
                elToApplyEffect.Scene = currentScene;
                elToApplyEffect.Storyboard = currentStoryboard;
                // The background carrier sits off screen, 10 by 10, at ZIndex -1000, so it holds
                // the effect without being seen or covering other elements.
                elToApplyEffect.Left = -10000; // Offscreen left! 
                elToApplyEffect.Top = -10000;  // Offscreen top! 
                elToApplyEffect.Width = 10;    // Tiny size 
                elToApplyEffect.Height = 10;   // Tiny size 
                elToApplyEffect.ZIndex = -1000; // Always behind everything! 
                currentScene.Elements.Add(elToApplyEffect);
            }

                // Create Effect
                var eff = (Effect)Activator.CreateInstance(effectType);
                eff.Element = elToApplyEffect;
                eff.Name = currentEffectDescription.DisplayName;
                eff.Storyboard = currentStoryboard;
                currentStoryboard.Animations.Add(eff);

                // Create a KeyFrame
                var keyf = new KeyFrame();
                keyf.Animation = eff;
                keyf.KeyTime = myTimeCursor.CurrentTime;
                // A single key valued true marks the point where the effect starts.
                keyf.KeyValue = true;
                eff.KeyFrames.Add(keyf);

                AnimationHelper.AdjustDuration(eff);
                // Neighbour links are updated after AdjustDuration, once the key frame is in the
                // effect's list.
                AnimationHelper.AdjustPrevNextKeys(keyf, eff);

            // Select Background
            designerCanvas.SelectionService.ClearSelection();
            // The background element is selected so it is the one shown in the editor.
            var backgroundEV = FindElementView(elToApplyEffect.Id);
            designerCanvas.SelectionService.SelectItem(backgroundEV);
        }

        /// <summary>
        /// Takes storyboard and start time as parameters rather than reading the window's fields,
        /// so callers can target other storyboards; it shows the hint dialog on every call.
        /// </summary>
        public void ApplyElementEffect(ElementView elV, EffectDescription desc, Storyboard currentStoryboard, TimeSpan startTime)
        {
            ShowInvisibleEffectHint();

            var elm = elV.Element;

            // Create Effect
            var eff = (Effect)Activator.CreateInstance(desc.EffectType);
            eff.Element = elm;
            eff.Name = desc.DisplayName;
            eff.Storyboard = currentStoryboard;
            currentStoryboard.Animations.Add(eff);

            // Create a KeyFrame
            var keyf = new KeyFrame();
            keyf.Animation = eff;
            keyf.KeyTime = startTime;
            keyf.KeyValue = true;
            eff.KeyFrames.Add(keyf);

            AnimationHelper.AdjustDuration(eff);
            AnimationHelper.AdjustPrevNextKeys(keyf, eff);

            ShowEffectTab();
        }

        private void ShowInvisibleEffectHint() 
        {
            // Shown as a modal child of the window, so applying continues only after it is closed.
            var window = new MessageWindow(false, false, true, false, Animator.Properties.Resources.INVISIBLE_EFFECT_HEAD, Animator.Properties.Resources.INVISIBLE_EFFECT);
            window.ShowDialogAsChild(this);
        }

        private void ApplyFocusedEffect_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Checked first because CanApplyEffect invokes the description's delegate without a
            // null check on the description.
            if (FocusedEffectDescription == null) { e.CanExecute = false; return; }
            var elementViews = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>();
           
            e.CanExecute = CanApplyEffect(FocusedEffectDescription, elementViews, currentStoryboard);
        }

        public static bool CanApplyEffect(EffectDescription effeDesc, IEnumerable<ElementView> views, Storyboard currentStoryboard)
        {
            // The description's own CanApply delegate decides; a null result counts as not
            // applicable.
            var res = effeDesc.CanApply.Invoke(effeDesc,
                                    views?.Select((v) => v.Element), currentStoryboard);
            if (res.HasValue) return res.Value;
            else return false;
        }
        #endregion
    }
}
