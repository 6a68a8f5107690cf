using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Animator.Classes;
using Animator.Controls;
using Animator.Events;
using Animator.Model;
using Animator.View;
using Animator.Windows;
using MonitoredUndo;

namespace Animator
{
    /// <summary>
    /// The members that the other parts of the main window call but that none of them declares:
    /// the window's start and close, the handlers the XAML and the constructor wire, the
    /// transport commands and the small jobs that join the panels to the project.
    /// </summary>
    public partial class MainWindow
    {
        public static System.Windows.Input.RoutedCommand ToggleSideBarCommand = new System.Windows.Input.RoutedCommand();

        // "A key exists at the current time" for Left, Top, Bézier, Width and Height; set when a
        // resize starts (MainWindow.ResizeAndElementViews) and read when it completes (MainWindow.TransformCompleted).
        private bool leftKeyAtCurrentTime;
        private bool topKeyAtCurrentTime;
        private bool bezierKeyAtCurrentTime;
        private bool widthKeyAtCurrentTime;
        private bool heightKeyAtCurrentTime;

        private Project projectWithStageHandler;

        /// <summary>
        /// The scenes of the current project, sorted by page number, for the scene list.
        /// </summary>
        private CollectionViewSource viewSource
        {
            get
            {
                CollectionViewSource scenes = (CollectionViewSource)FindResource("viewSource");
                if (currentProject != null && scenes.Source != currentProject.Scenes)
                    scenes.Source = currentProject.Scenes;
                return scenes;
            }
        }

        #region Start and close

        /// <summary>
        /// Runs once when the window is shown: licence changes, add-ons, template menu, easing
        /// menu, live animations, then the very first project, or the project file given on the
        /// command line.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isFirstActivation) return;
            isFirstActivation = false;

            Licensing.Instance.LicenseChanged += Instance_LicenseChanged;
            UpdateFeatureVisibility();
            LoadAddOns();
            CreateTemplateMenu();
            CreateEasingMenu();

            liveAnimationSets = await StorageHelper.Instance.LoadLiveAnimationSet(Path.Combine(StorageHelper.GetProgramDir(), "LiveAnimations"));
            customLiveAnimationSets = await StorageHelper.Instance.LoadLiveAnimationSet(Path.Combine(StorageHelper.GetDataDir(), "userLiveAnimations"));
            liveAnimationsControl.LiveDefaultCollection = liveAnimationSets;
            liveAnimationsControl.LiveUserCollection = customLiveAnimationSets;

            webControl.ImageTaken += webControl_ImageTaken;
            // playTimer_Tick (constructor) follows the ruler; PlayTimer_OnTick moves the time on.
            playTimer.Tick += PlayTimer_OnTick;
            ctrlJSFunctionList.FunctionDoubleClicked += CtrlJSFunctionList_FunctionDoubleClicked;

            // The very first project lives in the temporary project folder until the user saves it.
            if (await CreateFirstProject(false))
            {
                if (string.IsNullOrEmpty(currentProject.Directory))
                    currentProject.Directory = StorageHelper.Instance.ProjectHomeTemp;
                // Like a new project, the first one starts with an 800 x 600 stage.
                if (currentProject.StageRect.Width <= 0 || currentProject.StageRect.Height <= 0)
                    currentProject.StageRect = new Rect(0.0, 0.0, 800.0, 600.0);
                UndoService.Current[MyUndoRoot.Instance].Clear();
                hasPendingChanges = false;
                StorageHelper.Instance.SaveProject(currentProject);
                StorageHelper.Instance.CopyOutputFilesToProject(currentProject, Licensing.Instance.IsDemo() || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.WatJSEdit);
                AttachProject(currentProject);
                await DisplayScene(myTimeCursor.CurrentTime);
            }
            CenterStageInView();
            // A project file given on the command line replaces the very first project.
            if (App.StartupArgs != null && App.StartupArgs.Length > 0 && App.StartupArgs[0].EndsWith(Constants.ProjectFileEnding, StringComparison.OrdinalIgnoreCase))
                await OpenProjectFile(App.StartupArgs[0]);
        }

        /// <summary>
        /// Asks to save changes; keeps the window open when the user cancels. The window geometry
        /// and the configuration are saved for the next start.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // AskSaveProject asks synchronously; its task is already complete here.
            if (isInitialized && !AskSaveProject().Result)
            {
                e.Cancel = true;
                return;
            }
            if (playTimer.IsEnabled) playTimer.Stop();
            SaveWindowPlacement();
            Configuration.Instance.Save();
            Licensing.Instance.LicenseChanged -= Instance_LicenseChanged;
        }

        /// <summary>
        /// Closes the splash screen; runs on the splash screen's dispatcher before the program
        /// shuts down.
        /// </summary>
        private void BatchBuildPage()
        {
            if (Animator.Windows.SplashScreen.Current != null)
                Animator.Windows.SplashScreen.Current.Close();
        }

        /// <summary>
        /// Asks whether the changes of the current project are to be saved. True when the caller
        /// may go on (saved, or not to be saved), false when the user cancels.
        /// </summary>
        private Task<bool> AskSaveProject()
        {
            if (currentProject == null || !hasPendingChanges)
                return Task.FromResult(true);

            MessageWindow ask = new MessageWindow(true, true, false, true, Constants.ProgramNameCommon, Properties.Resources.SaveProject);
            ask.ShowDialogAsChild(this);
            if (ask.Result == MessageBoxResult.Yes)
            {
                Save_Executed(this, null);
                return Task.FromResult(!hasPendingChanges);
            }
            return Task.FromResult(ask.Result == MessageBoxResult.No);
        }

        /// <summary>
        /// Opens a project file chosen by the user.
        /// </summary>
        private async void Open_Dialog()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = Constants.ProgramNameCommon + "|*" + Constants.ProjectFileEnding;
            dialog.InitialDirectory = StorageHelper.Instance.ProjectHome;
            if (dialog.ShowDialog(this) != true) return;
            if (await OpenProjectFile(dialog.FileName))
            {
                Configuration.Instance.CurrentProjectFile = dialog.FileName;
                Configuration.Instance.RecentProjects.NewOrUpdatePath(dialog.FileName, Properties.Resources.RecentProjectsDefaultGroupName);
            }
        }

        /// <summary>
        /// Runs the template chooser (with a settings file, when one is given) and applies the
        /// chosen template.
        /// </summary>
        private async Task ChooseAndApplyTemplate(string settingsFile)
        {
            TemplateChooserWindow window = new TemplateChooserWindow();
            window.ViewModel = new TemplateChooserViewModel();
            window.ViewModel.LoadSettingsFile = settingsFile;
            window.ShowDialogAsChild(this);
            if (window.Result == MessageBoxResult.OK && window.ViewModel.SelectedTemplate != null)
                await ApplyTemplate(window.ViewModel.SelectedTemplate.Template, window.ViewModel.TemplateSettingsJson);
        }

        #endregion

        #region Project and scene

        /// <summary>
        /// Hands the project to the panels that show it: the preview browser, the scene lists, the
        /// properties panel and the stage size.
        /// </summary>
        private void AttachProject(Project project)
        {
            webControl.Project = project;
            viewSource.Source = project.Scenes;
            scenesList.SelectedItem = currentScene;
            // A scene set up without SwitchScenes (CreateNewProject) gets its lists and the time
            // pointer at zero here, as a scene switch gives them.
            if (currentScene != null && currentScene.Project == project)
            {
                storyboardsComboBox.ItemsSource = currentScene.Storyboards;
                ElementTree.ItemsSource = currentScene.Elements;
                TimelineElementTree.ItemsSource = currentScene.Elements;
                myTimeCursor.CurrentTime = TimeSpan.Zero;
            }
            propertiesControl.RemoveProject();
            propertiesControl.SetProject(project);

            if (projectViewModel != null) projectViewModel.Dispose();
            projectViewModel = new ProjectViewModel(new ResolutionCollection(), project);
            stagePanel.DataContext = projectViewModel;

            if (projectWithStageHandler != null) projectWithStageHandler.PropertyChanged -= CurrentProject_StageRectChanged;
            projectWithStageHandler = project;
            project.PropertyChanged += CurrentProject_StageRectChanged;
        }

        /// <summary>
        /// Builds the views of the current scene and opens its main storyboard.
        /// </summary>
        private async Task<AnimationCollectionViewModel> BuildSceneViews()
        {
            foreach (Element element in currentScene.Elements)
                AddElementView(element);
            // The scene list shows the scene being built; its fields are bound to the selection.
            scenesList.SelectedItem = currentScene;
            if (!string.IsNullOrEmpty(currentScene.BackgroundColor))
                sceneColorPicker.SelectedColor = (Color)ColorConverter.ConvertFromString(currentScene.BackgroundColor);
            await SetCurrentStoryboard(currentScene.FindMainStoryboard() ?? currentScene.Storyboards[0], true);
            return animationCollectionViewModel;
        }

        private async void currentScene_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PreviewImage" || e.PropertyName == "HasImage") return;
            hasPendingChanges = true;
            await DisplayScene(myTimeCursor.CurrentTime);
        }

        private void sceneColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (currentScene == null || !e.NewValue.HasValue) return;
            // Stored as "#RRGGBB", as PropertiesControl.SetColorValue stores colours; written only
            // when it is another colour than the scene's.
            string color = "#" + e.NewValue.Value.ToString().Substring(3);
            if (string.IsNullOrEmpty(currentScene.BackgroundColor) || (Color)ColorConverter.ConvertFromString(currentScene.BackgroundColor) != (Color)ColorConverter.ConvertFromString(color))
                currentScene.BackgroundColor = color;
        }

        private async void storyboardsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Storyboard storyboard = storyboardsComboBox.SelectedItem as Storyboard;
            if (storyboard != null && storyboard != currentStoryboard && storyboard.Scene == currentScene)
                await SetCurrentStoryboard(storyboard, true);
        }

        private void buttonTimelines_Click(object sender, RoutedEventArgs e)
        {
            timelineEditor.DataContext = new TimelineEditorViewModel(currentScene);
            timelineEditorPopup.IsOpen = true;
        }

        private async void TimelineEditor_CloseRequested1(object sender, EventArgs e)
        {
            timelineEditorPopup.IsOpen = false;
            TimelineEditorViewModel viewModel = timelineEditor.DataContext as TimelineEditorViewModel;
            if (viewModel != null && viewModel.SelectedTimeline != null && viewModel.SelectedTimeline.Storyboard != currentStoryboard)
                await SetCurrentStoryboard(viewModel.SelectedTimeline.Storyboard, true);
        }

        #endregion

        #region Selection, time and changes

        private void SelectionService_SelectionChanged(object sender, Animator.Events.ListChangedEventArgs e)
        {
            UpdateEffectControls(false);
            CommandManager.InvalidateRequerySuggested();
        }

        private async void SelectionService_ButtonStateChanged(object sender, EventArgs e)
        {
            await DisplayScene(myTimeCursor.CurrentTime);
        }

        /// <summary>
        /// A selection of rows in the timeline selects their elements on the stage.
        /// </summary>
        private void Acvm_SelectionChanged(object sender, Animator.Events.ListChangedEventArgs e)
        {
            if (animationCollectionViewModel == null || animationCollectionViewModel.Mode != SelectionModes.Select) return;
            List<Element> elements = animationCollectionViewModel.SelectionService.CurrentSelection.OfType<AnimationViewModel>()
                .Select(x => x.Element).Distinct().ToList();
            if (elements.Count > 0)
                designerCanvas.SelectionService.SetSelectedComponents(elements);
        }

        /// <summary>
        /// The time pointer moved: outside playback the views take their place at the new time
        /// and the stage is rendered again; during playback the stage shows the scene at that time.
        /// </summary>
        private async void OnCurrentTimeChanged(object sender, EventArgs e)
        {
            if (currentStoryboard == null) return;
            if (playTimer.IsEnabled)
            {
                await RenderSceneAsync(myTimeCursor.CurrentTime);
                return;
            }
            foreach (ElementView view in elementViews)
                UpdateElementViewBounds(view, FindElement(view.Id));
            await DisplayScene(myTimeCursor.CurrentTime);
        }

        /// <summary>
        /// The properties panel changed the selected elements: the views and the stage follow.
        /// </summary>
        private async void propertiesControl_ElementPropertiesChanged(object sender, EventArgs e)
        {
            hasPendingChanges = true;
            foreach (ElementView view in designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>())
                UpdateElementViewBounds(view, FindElement(view.Id));
            await DisplayScene(myTimeCursor.CurrentTime);
        }

        /// <summary>
        /// True while the text of a selected element is edited in the browser; cut, copy and paste
        /// then act on that text.
        /// </summary>
        private bool IsEditingText()
        {
            return designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().Any(v => v.IsInEditMode);
        }

        private void RefreshAnimations()
        {
            if (animationCollectionViewModel != null)
                animationCollectionViewModel.GetListCollectionView().Refresh();
        }

        /// <summary>
        /// Gives the selected key frames the easing, as one undo step.
        /// </summary>
        private void ApplyEasing(EasingItem easing)
        {
            List<KeyFrame> keyFrames = keyFrameSelectionService.CurrentSelection.OfType<KeyFrame>().ToList();
            if (keyFrames.Count == 0) return;
            using (new UndoBatch(MyUndoRoot.Instance, easing.Name, true))
            {
                foreach (KeyFrame keyFrame in keyFrames)
                    keyFrame.TimingFunction = easing;
            }
        }

        private void KeyFrame_Click(object sender, RoutedEventArgs e)
        {
            KeyFrame keyFrame = ((FrameworkElement)sender).DataContext as KeyFrame;
            if (keyFrame == null) return;
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.None)
                keyFrameSelectionService.ClearSelection();
            if (keyFrame.IsSelected) keyFrameSelectionService.RemoveFromSelection(keyFrame);
            else keyFrameSelectionService.AddToSelection(keyFrame);
            myTimeCursor.CurrentTime = keyFrame.KeyTime;
        }

        #endregion

        #region Elements and effects

        /// <summary>
        /// The buy menu of the demo opens the licence activation, as the splash screen does.
        /// </summary>
        private void menuBuy_Click(object sender, RoutedEventArgs e)
        {
            ActivateLicense dialog = new ActivateLicense();
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        private void buttonAddFunction_Click(object sender, RoutedEventArgs e)
        {
            ctrlJSFunctionList.AddFunction();
        }

        /// <summary>
        /// Adds a scene after the last one and shows it.
        /// </summary>
        private async void menuAddScene_Click(object sender, RoutedEventArgs e)
        {
            if (currentProject == null) return;
            Scene scene;
            using (new UndoBatch(MyUndoRoot.Instance, Properties.Resources.MainMenuSzeneDazu, true))
            {
                scene = AddScene();
            }
            scenesList.SelectedItem = scene;
            await SwitchScenes(scene);
        }

        /// <summary>
        /// Shows the normal, hover or pressed state of the selected buttons on the stage.
        /// </summary>
        private void buttonState_Click(object sender, RoutedEventArgs e)
        {
            designerCanvas.SelectionService.CurrentState = (EButton.ButtonStates)Enum.Parse(typeof(EButton.ButtonStates), ((FrameworkElement)sender).Tag.ToString());
        }

        private void ShowEffectTab()
        {
            tabEffects.IsSelected = true;
        }

        /// <summary>
        /// Applies a dropped effect to the scene background or to each selected element.
        /// </summary>
        private void ApplyEffectToElements(EffectDescription effectDescription)
        {
            if (effectDescription.IsBackgroundAnimation)
                ApplyBackgroundEffect(effectDescription);
            else
                foreach (ElementView elV in designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>())
                    ApplyElementEffect(elV, effectDescription, currentStoryboard, myTimeCursor.CurrentTime);
            ShowEffectTab();
        }

        /// <summary>
        /// A video or sound dropped while a single element of that kind without a file is selected
        /// fills that element instead of adding a new one.
        /// </summary>
        private Element GetPresetElement(Point position, string format)
        {
            List<ElementView> selected = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().ToList();
            if (selected.Count != 1 || selected[0].Element.GetType().FullName != format) return null;
            EVideo video = selected[0].Element as EVideo;
            if (video != null && string.IsNullOrEmpty(video.FileOgg) && string.IsNullOrEmpty(video.FileMp4)) return video;
            ESound sound = selected[0].Element as ESound;
            if (sound != null && string.IsNullOrEmpty(sound.FileOgg) && string.IsNullOrEmpty(sound.FileMp3) && string.IsNullOrEmpty(sound.FileWav)) return sound;
            return null;
        }

        private Point? symbolDragStart;

        private void listSVGSymbols_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            symbolDragStart = e.GetPosition(listSVGSymbols);
        }

        private void listSVGSymbols_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!symbolDragStart.HasValue || e.LeftButton != MouseButtonState.Pressed) return;
            Vector diff = symbolDragStart.Value - e.GetPosition(listSVGSymbols);
            if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            symbolDragStart = null;
            SVGSymbol symbol = listSVGSymbols.SelectedItem as SVGSymbol;
            if (symbol == null) return;
            popupSVGSymbols.IsOpen = false;
            DragDrop.DoDragDrop(listSVGSymbols, new DataObject("Animator.Model.ESVGSymbol", symbol), DragDropEffects.Copy);
        }

        /// <summary>
        /// Keeps the place where the stage's context menu was opened; pasting from the menu puts
        /// the elements there.
        /// </summary>
        private void stageContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            pasteMenuItem.Tag = Mouse.GetPosition(designerCanvas);
        }

        #endregion

        #region Transport

        private async void PlayPause_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (currentStoryboard == null) return;
            if (playTimer.IsEnabled)
            {
                await StopPlaybackAsync();
            }
            else
            {
                StartPlayback();
                await DisplayScene(myTimeCursor.CurrentTime);
            }
        }

        private async void Rewind_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (playTimer.IsEnabled) await StopPlaybackAsync();
            myTimeCursor.CurrentTime = TimeSpan.Zero;
        }

        private async void Forward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (playTimer.IsEnabled) await StopPlaybackAsync();
            if (currentStoryboard != null)
                myTimeCursor.CurrentTime = AnimationHelper.SnapTimeToRaster(currentStoryboard.Duration);
        }

        private async void StepBackward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (playTimer.IsEnabled) await StopPlaybackAsync();
            TimeSpan step = TimeSpan.FromMilliseconds(Configuration.Instance.TimeRasterMillis);
            TimeSpan time = AnimationHelper.SnapTimeToRaster(myTimeCursor.CurrentTime) - step;
            myTimeCursor.CurrentTime = time < TimeSpan.Zero ? TimeSpan.Zero : time;
        }

        private async void StepForward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (playTimer.IsEnabled) await StopPlaybackAsync();
            TimeSpan step = TimeSpan.FromMilliseconds(Configuration.Instance.TimeRasterMillis);
            myTimeCursor.CurrentTime = AnimationHelper.SnapTimeToRaster(myTimeCursor.CurrentTime) + step;
        }

        #endregion
    }
}
