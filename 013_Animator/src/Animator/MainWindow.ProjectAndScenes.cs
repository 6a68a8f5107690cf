using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Animator;
using Animator.Classes;
using Animator.Controls;
using Animator.Events;
using Animator.Interfaces;
using Animator.Model;
using Animator.View;
using Animator.Windows;

using MonitoredUndo;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SilverlightRectangle = System.Windows.Rect;
using SilverlightSize = System.Windows.Size;
using SilverlightPoint = System.Windows.Point;

#region file namespaces
using Assembly = System.Reflection.Assembly;
using Timer = System.Timers.Timer;
using System.Windows.Data;
#endregion
namespace Animator
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the easing menu again: first the built-in presets, then a separator, and for
        /// Ultimate and UltimateDemo variants a "custom" entry and the user's saved easings.
        /// </summary>
        private void CreateEasingMenu()
        {
            easings.Clear();
            customEasings.Clear();
            easingMenu.Items.Clear();

            easings.Add(new EasingItem(Animator.Properties.Resources.MainContextAniTimingLinear, Easing.EasingType.Linear));
            easings.Add(new EasingItem(Animator.Properties.Resources.MainContextAniEaseIn, Easing.EasingType.EaseIn));
            easings.Add(new EasingItem(Animator.Properties.Resources.MainContextAniEaseOut, Easing.EasingType.EaseOut));
            easings.Add(new EasingItem(Animator.Properties.Resources.MainContextAniEaseInOut, Easing.EasingType.EaseInOut));
            // The cubic presets are given as two Bezier control points on the curve editor's grid
            // (y downwards); the first four use predefined types instead.
            easings.Add(new EasingItem(Animator.Properties.Resources.MainContextAniEaseInCubic, new System.Drawing.Point(550, 950), new System.Drawing.Point(675, 810)));
            easings.Add(new EasingItem(Animator.Properties.Resources.MainContextAniEaseOutCubic, new System.Drawing.Point(215, 390), new System.Drawing.Point(355, 0)));
            easings.Add(new EasingItem(Animator.Properties.Resources.MainContextAniEaseInOutCubic, new System.Drawing.Point(645, 955), new System.Drawing.Point(355, 0)));
            easings.Add(new EasingItem(Animator.Properties.Resources.MainContextAniEaseInOutBack, new System.Drawing.Point(680, 1550), new System.Drawing.Point(265, -550)));

            // The user easings file is optional; if it cannot be read, the error is logged and the
            // list stays empty, so the menu still shows the presets.
            string file = Path.Combine(StorageHelper.GetDataDir(), "userEasings");
            if (File.Exists(file))
            {
                Stream fStream = null;
                List<EasingItem> easingList = null;
                try
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(List<EasingItem>));
                    // Opened with FileShare.None, so no other writer can change the file while it
                    // is read.
                    fStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
                    easingList = (List<EasingItem>)serializer.ReadObject(fStream);
                    foreach (EasingItem item in easingList)
                    {
                        customEasings.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, false);
                }
                finally
                {
                    if (fStream != null)
                    {
                        fStream.Close();
                        fStream.Dispose();
                    }
                }
            }
            foreach (EasingItem item in easings)
            {
                MenuItem tmpItem = new MenuItem();
                tmpItem.Header = item.Name;
                tmpItem.Style = (Style)FindResource("MenuItemStyle");
                tmpItem.Tag = item;
                tmpItem.Click += new RoutedEventHandler(EasingMenuItem_Click);
                easingMenu.Items.Add(tmpItem);
            }
            easingMenu.Items.Add(new Separator());

            if (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.UltimateDemo || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Ultimate)
            {
                MenuItem tmpItem = new MenuItem();
                tmpItem.Header = Animator.Properties.Resources.MainContextAniCustom;
                tmpItem.Style = (Style)FindResource("MenuItemStyle");
                tmpItem.Click += new RoutedEventHandler(EasingCreate_Click);
                easingMenu.Items.Add(tmpItem);

                foreach (EasingItem item in customEasings)
                {
                    MenuItem item2 = new MenuItem();
                    item2.Header = item.Name;
                    item2.Style = (Style)FindResource("MenuItemStyle");
                    item2.Tag = item;
                    item2.Click += new RoutedEventHandler(EasingMenuItem_Click);
                    easingMenu.Items.Add(item2);
                }
            }
        }

        /// <summary>
        /// A confirmed dialog replaces the user easings, saves them and rebuilds the menu; a
        /// cancelled dialog changes nothing.
        /// </summary>
        private void EasingCreate_Click(object sender, RoutedEventArgs e)
        {
            CustomEasingBezierEditor editor = new CustomEasingBezierEditor(customEasings);
            editor.ShowDialog();
            if (editor.DialogResult == true)
            {
                customEasings = editor.GetEasings();
                if (editor.Apply) ApplyEasing(editor.Selected);

                SaveCustomEasings();
                CreateEasingMenu();
            }
        }

        private void EasingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem tmpItem = (MenuItem)sender;
            EasingItem item = (EasingItem)tmpItem.Tag;
            // Every easing menu entry carries its EasingItem in Tag; the custom entry has no Tag
            // and uses a different handler.
            if (item == null) throw new Exception("No easing set");

            ApplyEasing(item);
        }

        /// <summary>
        /// Overwrites the user easings file with a snapshot of the current list; a failed write is
        /// only logged.
        /// </summary>
        private void SaveCustomEasings()
        {
            Stream stream = null;
            try
            {
                string file = Path.Combine(StorageHelper.GetDataDir(), "userEasings");
                DataContractSerializer serializer = new DataContractSerializer(typeof(List<EasingItem>));
                stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None);
                serializer.WriteObject(stream, customEasings.ToList());
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, false);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Template menu: opens the template chooser with a saved settings file and applies the
        /// chosen template.
        /// </summary>
        private async void loader_Click(object sender, RoutedEventArgs e)
        {
            // "Load template settings": the chooser opens with the settings file the user picks.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = A5Model.Properties.Strings.TemplateSettingsFilter;
            dialog.InitialDirectory = StorageHelper.Instance.TemplateSettingsHome;
            if (dialog.ShowDialog(this) == true)
                await ChooseAndApplyTemplate(dialog.FileName);
#if false // left out: online plugin update of another version (Services, StorageHelper.UpdatePluginsFromOnline)
            Services.ShowProgressBar(Animator.Properties.Resources.MainWindowUpdatePlugins);

            await StorageHelper.Instance.UpdatePluginsFromOnline();

            Services.HideProgressBar(Animator.Properties.Resources.MainWindowUpdatePluginFinished);
#endif
        }

        private async void chooser_Click(object sender, RoutedEventArgs e)
        {
            await ChooseAndApplyTemplate(null);
#if false // left out: online icon update of another version (Services, StorageHelper.UpdateIconsFromOnline)
            Services.ShowProgressBar(Animator.Properties.Resources.MainWindowUpdateIcons);

            await StorageHelper.Instance.UpdateIconsFromOnline();

            Services.HideProgressBar(Animator.Properties.Resources.MainWindowUpdateIconsFinished);
#endif
        }

#if false // left out: template settings archive of another version (ArchiveBinary); nothing calls it
        private async Task<bool> BatchBuildTreeNode(ITemplate tmpItem, string saveFileName) { return await ArchiveBinary.Migrate(tmpItem, saveFileName); }        
#endif

        /// <summary>
        /// When a timer tick occurs stops the timer
        /// </summary>
        private void delayedLoadingTimer_Tick(object sender, EventArgs e)
        {
            delayTimer.Stop();
        }

        private void BatchBuildMenu()
        {
            var versionText = "";
            if (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Demo || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.UltimateDemo)
                versionText = " " + Animator.Properties.Resources.TRIAL_INFO;
            if (currentProject == null)
                this.Title = Constants.ProgramNameExact + " " + Constants.Version + versionText;
            else
                this.Title = Constants.ProgramNameExact + " " + Constants.Version + versionText + " - " + currentProject.Name;
        }

        private void SetTimeCursorDataContext()
        {
            myTimeCursor.DataContext = Configuration.Instance;
        }

        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PixelPerSecond")
            {
                timeRuler.ManualRefresh();
                ((ListCollectionView)(listBoxTimelines.ItemsSource)).Refresh();
            }
        }

        /// <summary>
        /// Saves the window state, position and size and the bottom pane height for the next
        /// session; RestoreWindowPlacement restores them.
        /// </summary>
        private void SaveWindowPlacement()
        {
            //store current window position and sizes
            Configuration.Instance.MainWinMaximized = WindowState == WindowState.Maximized;
            Configuration.Instance.MainWinLeft = this.Left;
            Configuration.Instance.MainWinTop = this.Top;
            Configuration.Instance.MainWindowWidth = this.Width;
            Configuration.Instance.MainWinHeight = this.Height;
            Configuration.Instance.BottomGridHeight = bottomGrid.Height;
        }

        private void RestoreWindowPlacement()
        {
            // The window state is restored first, then the normal bounds.
            this.WindowState = Configuration.Instance.MainWinMaximized ? WindowState.Maximized : WindowState.Normal;
            this.Left = Configuration.Instance.MainWinLeft;
            this.Top = Configuration.Instance.MainWinTop;
            this.Width = Configuration.Instance.MainWindowWidth;
            this.Height = Configuration.Instance.MainWinHeight;
            bottomGrid.Height = Configuration.Instance.BottomGridHeight;
        }

        /// <summary>
        /// Creates a new project with one scene holding a canvas. Returns false if one has already
        /// been made, or if saving the old project first was cancelled or failed.
        /// </summary>
        private async Task<bool> CreateFirstProject(bool askSave) {
            if (isInitialized)
                return false;

            Properties.Settings.Default.FirstRun = false;
            if (askSave) {
                bool state = await AskSaveProject();
                if (state == false) return false;
            }

            // The outgoing project is marked as saved, so CleanProject does not delete its files.
            if (currentProject != null) currentProject.HasBeenSavedByUser = true;

            if (currentProject != null) { UnloadCurrentScene(); CloseCurrentProject(); }

            #region Create the very first project
            currentProject = new Animator.Model.Project();
            currentProject.Name = Animator.Properties.Resources.NewProject;
            Scene firstScene = AddScene();
            firstScene.Elements.Add(new ECanvas());
            #endregion

            #region initialize Undo/Redo
            // The undo and redo handlers are attached here and removed in CloseCurrentProject, so each
            // project lifetime adds them once.
            UndoService.Current[MyUndoRoot.Instance].UndoStackChanged += new EventHandler(MainWindow_UndoStackChanged);
            UndoService.Current[MyUndoRoot.Instance].UndoStackChanged += new EventHandler(OnModelChanged);
            UndoService.Current[MyUndoRoot.Instance].RedoStackChanged += new EventHandler(MainWindow_RedoStackChanged);
            #endregion

            this.DataContext = currentProject; // Binding for the UI

            #region After loading we set some final settings
            Properties.Settings.Default.StartupWithExpDesigner = false;
#if false // PropertiesControl has no storyboard combo box; SwitchScenes below selects the main storyboard
            propertiesControl.StoryBoardComboBox.SelectRoot();
#endif

            currentProject.PropertyChanged += new PropertyChangedEventHandler(currentProject_PropertyChanged);
            propertiesControl.ElementPropertiesChanged += new EventHandler(propertiesControl_ElementPropertiesChanged);

            BatchBuildMenu();

            // Clears the undo history after setup, so building the first project cannot be undone.
            UndoService.Current[MyUndoRoot.Instance].Clear();

            // The first scene is shown only after the DataContext and handlers are set, because
            // SwitchScenes uses the project bindings.
            await SwitchScenes(currentProject.Scenes[0]);

            currentProject.JavaScriptProject.Functions.CollectionChanged += new NotifyCollectionChangedEventHandler(Functions_CollectionChanged);

            viewSource.View.Refresh();

            designerCanvas.Focus();
            #endregion

            // Marks the first project as made, so any later call returns false at once.
            isInitialized = true;
            return true;
        }

        /// <summary>
        /// Brings an existing window for the function to the front; toggling Topmost raises it
        /// without keeping it on top.
        /// </summary>
        private void CtrlJSFunctionList_FunctionDoubleClicked(object sender, GenericEventArgs<JavaScriptFunction> e) {
            foreach (JavaScriptFunctionWindow win in JSWindows) {
                if (win.Function == e.Value) {
                    win.WindowState = WindowState.Normal;
                    win.BringIntoView();
                    win.Topmost = true;
                    win.Topmost = false;
                    return;
                }
            }
            JavaScriptFunctionWindow newWin = new JavaScriptFunctionWindow();
            // The new window loads the function the event names, which is not always the focused one.
            newWin.LoadFunction(currentProject, e.Value);
            newWin.Owner = this;
            newWin.Show();
            JSWindows.Add(newWin);
            newWin.Closed += new EventHandler(win_Closed);
        }

        private JavaScriptFunctionWindow FindFunctionWindow(JavaScriptFunction function) {
            foreach (JavaScriptFunctionWindow win in JSWindows) {
                if (win.Function == function) {
                    return win;
                }
            }
            return null;
        }

        /// <summary>
        /// Closes the editor windows of functions removed from the project.
        /// </summary>
        private void Functions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.OldItems != null) {
                foreach (JavaScriptFunction function in e.OldItems) {
                    JavaScriptFunctionWindow win = FindFunctionWindow(function);
                    if (win != null) {
                        win.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the name is taken, either as a folder or as a project file; freeName
        /// is set only when it is free. Counter 0 means the bare name, counter 2 gives "name 2".
        /// </summary>
        private bool IsProjectNameTaken(string directory, string baseName, int counter, out string freeName) {
            string candidate = baseName;
            if (counter > 0) candidate = candidate + " " + counter.ToString();
            bool exists = Directory.Exists(Path.Combine(directory, candidate)) || File.Exists(Path.Combine(directory, candidate + Constants.ProjectFileEnding));
            if (!exists) freeName = candidate;
            else freeName = null;
            return exists;
        }

        private void win_Closed(object sender, EventArgs e) {
            RemoveFunctionWindow(sender as JavaScriptFunctionWindow);
        }

        /// <summary>
        /// Unhooks the window and removes it from the open window list; a null argument is ignored.
        /// </summary>
        private void RemoveFunctionWindow(JavaScriptFunctionWindow win) {
            if (win != null) {
                win.Closed -= new EventHandler(win_Closed);
                JSWindows.Remove(win);
            }
        }

        /// <summary>
        /// Current project changed HasBeenSaved needs to be resetted
        /// </summary>
        private async void currentProject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            Project obj = sender as Project;
            if (e.PropertyName == "Name") {
#if false // left out: another version's storage (.orca files in the data dir, RequestRouter, Project.ProjectFile, MakeStringPathSafe)
                string name, file;
                name = StorageHelper.Instance.MakeStringPathSafe(currentProject.Name);
                file = name + ".orca";
                // Trims the name 5 characters at a time until name plus ".orca" fits within 255
                // minus totalBlocks characters. Example: with totalBlocks 40 the file name may be
                // at most 215 characters.
                while (file.Length > 255 - totalBlocks) {
                    name = name.Substring(0, name.Length - 5);
                    file = name + ".orca";
                }
                string newName = Path.Combine("Projects", file);
                file = StorageHelper.Instance.MakeStringPathSafe(currentProject.ProjectFile);
                newName = StorageHelper.Instance.MakeStringPathSafe(newName);
                // The old project file and its recent-projects entry are removed only when a
                // current project file is set.
                if (!string.IsNullOrWhiteSpace(Configuration.Instance.CurrentProjectFile)) {
                    if (File.Exists(Path.Combine(StorageHelper.GetDataDir(), file)))
                    {
                        File.Delete(Path.Combine(StorageHelper.GetDataDir(), file));   //delete file
                    }
                    if (!string.IsNullOrWhiteSpace(currentProject.ProjectFile)) Configuration.Instance.RecentProjects.RemovePath(currentProject.ProjectFile);
                }

                // The project is stored under the new name before the configuration points at it.
                var status = await RequestRouter.GetModules(name + Constants.ProjectFileEnding, obj);

                Configuration.Instance.CurrentProjectFile = newName;
                if (obj != null) Configuration.Instance.RecentProjects.NewOrUpdatePath(currentProject.ProjectFile, Animator.Properties.Resources.RecentProjectsDefaultGroupName);
                
                // A rename counts as unsaved until the user saves again.
                if (currentProject != null) currentProject.HasBeenSavedByUser = false;

#endif
                // The project is saved under a file name made from its new name; the old file and
                // its recent-projects entry are removed.
                if (obj != null && !string.IsNullOrEmpty(obj.Directory)) {
                    string oldFile = string.IsNullOrEmpty(obj.FileName) ? null : Path.Combine(obj.Directory, obj.FileName);
                    string oldStorageDir = oldFile == null ? null : StorageHelper.Instance.GetProjectStorageDir(obj);
                    obj.FileName = StorageHelper.CreateFileName(obj.Name) + Constants.ProjectFileEnding;
                    string newFile = Path.Combine(obj.Directory, obj.FileName);
                    // The media and runtime folder is named after the file, so it goes along.
                    if (oldStorageDir != null)
                        StorageHelper.CopyDirectory(oldStorageDir, StorageHelper.Instance.GetProjectStorageDir(obj));
                    if (oldFile != null && oldFile != newFile) {
                        if (File.Exists(oldFile)) File.Delete(oldFile);
                        Configuration.Instance.RecentProjects.RemovePath(oldFile);
                    }
                    StorageHelper.Instance.SaveProject(obj);
                    Configuration.Instance.CurrentProjectFile = newFile;
                    Configuration.Instance.RecentProjects.NewOrUpdatePath(newFile, Animator.Properties.Resources.RecentProjectsDefaultGroupName);
                    // A rename counts as unsaved until the user saves again.
                    obj.HasBeenSavedByUser = false;
                }

                BatchBuildMenu();
            }
        }

        private void CenterStageInView()
        {
            #region Center on horizontal and vertical
            // Centers the design canvas in the viewport; the vertical offset also includes the
            // timeline ruler height.
            if (!double.IsNaN(webControl.ActualWidth) && !double.IsNaN(stageScrollViewer.ActualWidth) &&
                !double.IsNaN(webControl.ActualHeight) && !double.IsNaN(stageScrollViewer.ActualHeight))
            {
                double halfViewportWidth = (webControl.ActualWidth - stageScrollViewer.ActualWidth) / 2;
                double halfViewportHeight = (webControl.ActualHeight - stageScrollViewer.ActualHeight + timeRuler.Height) / 2;
                stageScrollViewer.ScrollToHorizontalOffset(halfViewportWidth);
                stageScrollViewer.ScrollToVerticalOffset(halfViewportHeight);
            }
            #endregion
        }

#if false // left out: archive loading of another version (LoadProjectFromArchive, Status); nothing calls it, OpenProjectFile opens projects
        private async Task<bool> BatchBuildMethod(string projectFile) {
            Status status = await StorageHelper.Instance.LoadProjectFromArchive(projectFile, this);

            return status.Success;
        }
#endif

        /// <summary>
        /// Stops playback and resets the play icon before switching scenes.
        /// </summary>
        public async Task<bool> SwitchScenes(Scene scene) {
            if (myTimeCursor.State == System.Windows.Media.Animation.ClockState.Active) {
                playTimer.Stop();
                myTimeCursor.Stop();
                PlayImage.Source = (ImageSource)(new ImageSourceConverter()).ConvertFromString(Animator.Properties.Resources.ImagesPlaychangeIconSVG);
                PlayImage.Source.Freeze();
            }
            // Switching only happens when there is no current scene or a different one is
            // requested; calling with the scene already shown still stops playback above but
            // leaves bindings and handlers as they are.
            if ((currentScene == null) || ((currentScene != null) && (scene != currentScene))) {
                // Teardown of the old scene runs only if a view was built for it, so the first
                // call after a project is created skips it and only attaches the new scene.
                if (animationCollectionViewModel != null) {
                    designerCanvas.SelectionService.ClearSelection();
                    // Handlers are removed before the scene reference is dropped, so events from
                    // the old scene's elements or storyboards no longer reach this window once the
                    // new scene is bound.
                    currentScene.PropertyChanged -= new PropertyChangedEventHandler(currentScene_PropertyChanged);
                    currentScene.Elements.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Elements_CollectionChanged);
                    currentScene.Storyboards.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Storyboards_CollectionChanged);
                    propertiesControl.RemoveDependencies();

                    foreach (Element el in currentScene.Elements) {
                        RemoveElementView(el);
                    }
                    
                    elementViews.Clear();

                    ElementTree.ItemsSource = null;
                    TimelineElementTree.ItemsSource = null;

                    designerCanvas.CurrentStoryboard = null;
                    currentStoryboard = null;
                    currentScene = null;
                    
                }

                currentScene = scene;
                // The view is built after currentScene is assigned, so the build works on the new
                // scene.
                animationCollectionViewModel = await BuildSceneViews();

                // Playback is checked again after the await, because the clock could have been
                // started while the view was being built.
                if (myTimeCursor.State == System.Windows.Media.Animation.ClockState.Active) {
                    playTimer.Stop();
                    myTimeCursor.Stop();
                    PlayImage.Source = (ImageSource)(new ImageSourceConverter()).ConvertFromString(Animator.Properties.Resources.ImagesPlaychangeIconSVG);
                    PlayImage.Source.Freeze();
                }
                // Detaching the clock resets the timeline, so the playhead and the ruler start from
                // zero for the new scene; the ruler shows at least 100 s, or the whole storyboard.
                myTimeCursor.Clock = null;

                myTimeCursor.CurrentTime = TimeSpan.Zero;
                timeRuler.CurrentTime = TimeSpan.Zero;
                timeRuler.TimeEnd = currentStoryboard != null && currentStoryboard.Duration > TimeSpan.FromSeconds(100) ? currentStoryboard.Duration : TimeSpan.FromSeconds(100);
                timeRuler.ManualRefresh();

                // The stage has the size of the project's stage rectangle, e.g. 1920 x 1080.
                double stageHeight = currentScene.Project.StageRect.Height;
                if (currentScene.Project.StageRect.Width > 0 && stageHeight > 0) {
                    // Sizes are compared as rounded integers, so sub-pixel differences do not
                    // trigger a canvas resize and RecreateRange.
                    if (Convert.ToInt32(currentScene.Project.StageRect.Width) != Convert.ToInt32(designerCanvas.Width)) {
                        designerCanvas.Width = Convert.ToInt32(currentScene.Project.StageRect.Width);
#if false // zoom helper of another version (BlockBlob, CanvasDispose)
                        // The previous width is kept in BlockBlob.Source before CanvasDispose is
                        // set to 75 percent of the canvas. Example: 1920 wide gives 1440.
                        BlockBlob.Source = CanvasDispose.Width;
                        CanvasDispose.Width = designCanvas.containElement.Width * 75 / 100;
                        if (CanvasDispose.IsAttached) CanvasDispose.RecreateRange(false);
#endif
                    }
                    if (Convert.ToInt32(stageHeight) != Convert.ToInt32(designerCanvas.Height)) {
                        designerCanvas.Height = Convert.ToInt32(stageHeight);
#if false // zoom helper of another version (BlockBlob, CanvasDispose)
                        BlockBlob.Source = CanvasDispose.Height;
                        CanvasDispose.Height = designCanvas.containElement.Height * 75 / 100;
                        if (CanvasDispose.IsAttached) CanvasDispose.RecreateRange(false);
#endif
                    }
                }
                // Scene and collection handlers are attached only after sizing, so resizing the
                // design canvas does not raise this scene's change handlers.
                currentScene.PropertyChanged += new PropertyChangedEventHandler(currentScene_PropertyChanged);
                CenterStageInView();

                currentScene.Storyboards.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Storyboards_CollectionChanged);
                designerCanvas.CurrentStoryboard = currentStoryboard;

                ElementTree.ItemsSource = currentScene.Elements;

                foreach (Element element in currentScene.Elements)
                    designerCanvas.SelectionService.ClearSelection();

                currentScene.Elements.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Elements_CollectionChanged);
                storyboardsComboBox.ItemsSource = currentScene.Storyboards;
                storyboardsComboBox.SelectedItem = currentStoryboard;

                ElementTree.ItemsSource = currentScene.Elements;
                TimelineElementTree.ItemsSource = currentScene.Elements;

                designerCanvas.SelectStoryboard(currentStoryboard);
            }

            return true;
        }

        private void Storyboards_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)                                     // Fires when a storyboard is added or deleted
        {
            OnStoryboardsChanged(e);
#if false // left out: another version's storyboard model (TimeStart/TimeEnd, PropertyValue, KeyFrameType); OnStoryboardsChanged (MainWindow.ModelChanges) does this job
            // Ignores storyboard changes until isInitialized is set; this flag is also set at the
            // end of CreateFirstProject.
            if (!isInitialized)
                return;

            var storyboardCount = currentScene.Storyboards.Count;
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:

                    // Runs only when the scene goes from one storyboard to two, so the new
                    // storyboard follows right after the main one.
                    if (storyboardCount == 2) {
                        var target = (Storyboard)e.NewItems[0];
                        var source = currentScene.Storyboards[0];
                        var start = TimeSpan.Zero;

                        // If the check passes, the new storyboard starts 0.1 s after the last
                        // keyframe of the source. Example: source ends at 4.0 s, target starts at
                        // 4.1 s.
                        if (CheckNextStoryboardStartTime(source, target)) {
                            start = source.Animations.GetStoryboardTimeEnd() + TimeSpan.FromSeconds(0.1);
                        }

                        // A new storyboard begins with zero length: its start and end are the
                        // same.
                        target.TimeStart = target.TimeEnd = start;

                        foreach (Animation animation in source.Animations) {
                            bool isFirst = true;

                            // Each animated property gets a NullValue keyframe at the new start;
                            // only the first property of each animation also gets one at the
                            // source end time.
                            foreach (PropertyValue value in animation.GetAllPropertyValues()) {
                                // Required for Single value properties to appear in the PropertyManager
                                animation.KeyFrames.Add(new KeyFrame(KeyFrameType.NullValue, start, new PropertyValue(value.AffectedProperty, null)));

                                if (isFirst) {
                                    animation.KeyFrames.Add(new KeyFrame(KeyFrameType.NullValue, source.Animations.GetStoryboardTimeEnd(), new PropertyValue(value.AffectedProperty, null)));
                                    isFirst = false;
                                }
                            }
                        }
                    }

                    currentStoryboard = (Storyboard)e.NewItems[0];
                    designerCanvas.CurrentStoryboard = currentStoryboard;

                    break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        // The selected storyboard is replaced only if it was one of those removed;
                        // removing any other leaves the selection alone.
                        if (e.OldItems.Contains(currentStoryboard)) {
                            // With storyboards left, the first one becomes current and the project
                            // is marked changed; with none left, the tools are hidden.
                            if (storyboardCount > 0) {
                                designerCanvas.CurrentStoryboard = currentStoryboard = (Storyboard)currentScene.Storyboards[0];
                                hasPendingChanges = true;
                            }
                            else {
                                designerCanvas.CurrentStoryboard = currentStoryboard = null;
                                ShowTools(false);
                            }

                            designerCanvas.SelectionService.ClearSelection();
                        }

                        break;
                    }
            }
#endif
        }

        private void Animations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnAnimationChanged(sender, e);
#if false // CopyImage/CleanDatabase are declared nowhere; OnAnimationChanged (MainWindow.ModelChanges) redraws the stage
            CopyImage();
            CleanDatabase(false);
#endif
        }

        private async void CurrentStoryboard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Duration")
            {
                // The ruler end is changed only when some animation runs longer than 100 s, so the
                // timeline always shows at least 100 s.
                bool found = false;
                TimeSpan maxDuration = TimeSpan.FromSeconds(100);
                foreach (Animation animation in currentStoryboard.Animations)
                {
                    if (animation.Duration > maxDuration)
                    {
                        maxDuration = animation.Duration;
                        found = true;
                    }
                }
                if (found)
                {
                    timeRuler.TimeEnd = maxDuration;
                    timeRuler.ManualRefresh();
                }
            }
            // Changes to the preview image are ignored. Redrawing the scene for them would probably
            // cause the image to be updated again.
            if ((e.PropertyName != "PreviewImage") && (e.PropertyName != "HasImage"))
            {
                await this.DisplayScene(this.myTimeCursor.CurrentTime);
                this.AddSymbol();
            }
        }

        private void AddRandomTextBoxes(int count)
        {
            // Seeded from the current second, so runs in the same second place boxes in the same
            // spots.
            Random random = new Random(DateTime.Now.Second);
            // All boxes are added in one undo batch, so one undo removes them all.
            UndoService.Current[MyUndoRoot.Instance].BeginChangeSetBatch(Animator.Properties.Resources.Elementverschieben, true);
            for (int i = 0; i < count; i++)
            {
                SilverlightPoint position = new SilverlightPoint(random.Next(100, 200), random.Next(100, 200));
                CreateElement("Animator.Model.ETextBox", position);
            }
            UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
        }

        /// <summary>
        /// Adds a scene numbered after the existing ones, with a main storyboard, and returns it.
        /// </summary>
        private Scene AddScene()
        {
            Scene scene = new Scene();
            scene.Project = currentProject;
            // Scene numbers start at 1, so with 3 scenes the new one is number 4 and is named "4".
            scene.PageNo = currentProject.Scenes.Count + 1;
            scene.SceneName = scene.PageNo.ToString();
            scene.AutoStart = true;
            currentProject.Scenes.Add(scene);

            Storyboard storyboard = new Storyboard();
            storyboard.Project = currentProject;
            storyboard.Scene = scene;
            storyboard.IsMainStoryboard = true;
            storyboard.Name = Animator.Properties.Resources.Hauptzeitleiste;
            scene.Storyboards.Add(storyboard);
            return scene;
        }

        /// <summary>
        /// Unloads the view and detaches the current scene, in the same order as the teardown in
        /// SwitchScenes.
        /// </summary>
        private void UnloadCurrentScene()
        {
            if (animationCollectionViewModel != null)
            {
                animationCollectionViewModel.SelectionService.ElementSelectionChanged -= new EventHandler<Animator.Events.ListChangedEventArgs>(Acvm_SelectionChanged);
                animationCollectionViewModel.Unload();
                animationCollectionViewModel = null;
            }
            if (currentScene != null)
            {
                designerCanvas.SelectionService.ClearSelection();
                currentScene.PropertyChanged -= new PropertyChangedEventHandler(currentScene_PropertyChanged);
                currentScene.Elements.CollectionChanged -= new NotifyCollectionChangedEventHandler(Elements_CollectionChanged);
                currentScene.Storyboards.CollectionChanged -= new NotifyCollectionChangedEventHandler(Storyboards_CollectionChanged);
                propertiesControl.RemoveDependencies();

                foreach (Element element in currentScene.Elements)
                {
                    RemoveElementView(element);
                }

                elementViews.Clear();
                timelineLeftListBox.ItemsSource = null;
                listBoxTimelines.ItemsSource = null;
                designerCanvas.CurrentStoryboard = null;
                currentStoryboard = null;
                currentScene = null;
            }
        }

        /// <summary>
        /// Closes the function windows last to first, because each Close takes its window out of
        /// JSWindows through win_Closed.
        /// </summary>
        private void CloseCurrentProject()
        {
            webControl.Project = null;
            for (int i = JSWindows.Count - 1; i >= 0; i--)
            {
                JSWindows[i].Close();
            }
            if (currentProject != null)
            {
                propertiesControl.RemoveDependencies();
                keyFrameSelectionService.ClearSelection();
                while (UndoService.Current[MyUndoRoot.Instance].IsInBatch) UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
                UndoService.Current[MyUndoRoot.Instance].Clear();
                UndoService.Current[MyUndoRoot.Instance].UndoStackChanged -= new EventHandler(MainWindow_UndoStackChanged);
                UndoService.Current[MyUndoRoot.Instance].UndoStackChanged -= new EventHandler(OnModelChanged);
                UndoService.Current[MyUndoRoot.Instance].RedoStackChanged -= new EventHandler(MainWindow_RedoStackChanged);
                hasPendingChanges = false;
                this.DataContext = null;
                propertiesControl.ElementPropertiesChanged -= new EventHandler(propertiesControl_ElementPropertiesChanged);
                currentProject.JavaScriptProject.Functions.CollectionChanged -= new NotifyCollectionChangedEventHandler(Functions_CollectionChanged);
                currentProject.PropertyChanged -= new PropertyChangedEventHandler(currentProject_PropertyChanged);
                // A project the user never saved is deleted from storage when it is closed.
                if (!currentProject.HasBeenSavedByUser)
                {
                    StorageHelper.Instance.DeleteProject(currentProject);
                }
                currentProject = null;
            }
        }

        private void webControl_ImageTaken(object sender, EventArgs e)
        {
            if (currentScene != null) currentScene.PreviewImage = webControl.LastImage;
        }

        public bool IsInRecordMode
        {
            get
            {
                return (bool)GetValue(IsInRecordModeProperty);
            }

            set
            {
                SetValue(IsInRecordModeProperty, value);
            }
        }

        private static void OnIsInRecordModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StaticIsInRecordMode = (bool)e.NewValue;
        }

        private void MainWindow_UndoStackChanged(object sender, EventArgs e)
        {
            // Any undo or redo change marks the project as changed; the history lists are filled
            // only while a debugger is attached.
            hasPendingChanges = true;
            if (System.Diagnostics.Debugger.IsAttached)
            {
                lstUndo.ItemsSource = null;
                lstUndo.ItemsSource = UndoService.Current[MyUndoRoot.Instance].UndoStack;
            }
        }

        private void MainWindow_RedoStackChanged(object sender, EventArgs e)
        {
            hasPendingChanges = true;

            if (System.Diagnostics.Debugger.IsAttached)
            {
                lstRedo.ItemsSource = null;
                lstRedo.ItemsSource = UndoService.Current[MyUndoRoot.Instance].RedoStack;
            }
        }

#if false // built once: Elements_CollectionChanged of MainWindow.ModelChanges (views through AddElementView/RemoveElementView) is kept; this copy needs connector types of another version
        private void Elements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) // Fires when a element is added or deleted
        {
            switch (e.Action) {
                // A new element was added
                case NotifyCollectionChangedAction.Add:
                    foreach (Element element in e.NewItems) {
                        ElementDialog(element);

                        if (element is ECanvas) {
                            MessageBoxResult result = MessageBox.Show(Animator.Properties.Resources.ProjectResolutionAutomatic1, Animator.Properties.Resources.ProjectResolutionAutomatic2, MessageBoxButton.YesNo);
                            if (result == MessageBoxResult.Yes) {
                                currentScene.Project.AspectRatio = (element as ECanvas).AspectRatio;
                                currentScene.Project.ResolutionX = Convert.ToInt32((element as ECanvas).ResolutionX);
                                currentScene.Project.ResolutionY = Convert.ToInt32((element as ECanvas).ResolutionY);
                            }

                            // The selection handler is removed while the selection is cleared, so
                            // it does not fire for the empty state; it is attached again before
                            // the new canvas is selected, so that selection raises it.
                            designerCanvas.SelectionService.SelectionChanged -= Acvm_SelectionChanged;
                            designerCanvas.SelectionService.ClearSelection();
                            designerCanvas.SelectionService.SelectionChanged += Acvm_SelectionChanged;
                            designerCanvas.SelectionService.SetSelectedComponents(new Element[] { element });
                            // The selection mode is set again after SelectElements, which leaves
                            // it in Select.
                            animationCollectionViewModel.Mode = Animator.Controls.SelectionModes.Select;
                            SelectElements();
                            animationCollectionViewModel.Mode = Animator.Controls.SelectionModes.Select;
                        }
                        else {
                            designerCanvas.SelectionService.SelectionChanged -= Acvm_SelectionChanged;
                            designerCanvas.SelectionService.ClearSelection();
                            // NewItems always contains the element being looped over, so the
                            // element is always added here; it then becomes the primary selection
                            // if the selection service kept it.
                            if (e.NewItems.Contains(element)) {
                                designerCanvas.SelectionService.AddToSelection(element);
                            }
                            if (designerCanvas.SelectionService.SelectedElements.Contains(element)) {
                                designerCanvas.SelectionService.PrimarySelection = element;
                            }

                            designerCanvas.SelectionService.SelectionChanged += Acvm_SelectionChanged;

                            animationCollectionViewModel.Mode = Animator.Controls.SelectionModes.Select;
                        }
                    }
                    break;

                // An element on the canvas was deleted.
                case NotifyCollectionChangedAction.Remove:
                    foreach (Element element in e.OldItems) {
                        designerCanvas.Animations.Remove(element.Animations);
                        designerCanvas.SelectionService.RemoveFromSelection(element);
                        hasPendingChanges = true;
                        // Deleting a connector (line, curve, polyline or port) tells every
                        // non-connector element that the link is gone, then drops the project
                        // links that used it as their line.
                        if ((element is ELine) || (element is ECurve) || (element is EPolyline) || (element is EPort)) {
                            // Links to remove are gathered first and removed afterwards, because
                            // the link collection cannot change while it is being enumerated.
                            List<ConnectionLink> tmpList = new List<ConnectionLink>();
                            foreach (Element myElement in currentScene.Elements) {
                                if (!(myElement is ELine) && !(myElement is ECurve) && !(myElement is EPolyline) && !(myElement is EPort)) {
                                    myElement.OnConnectedLinkDeleted((Connectable)element);
                                }
                            }
                            foreach (ConnectionLink link in currentScene.Project.ConnectionLink) {
                                if (link.ConnectorLine == element) {
                                    tmpList.Add(link);
                                }
                            }
                            foreach (ConnectionLink link in tmpList) {
                                currentScene.Project.ConnectionLink.Remove(link);
                            }
                        }
                        else {
                            // Deleting any other element drops the links that pointed to it.
                            List<ConnectionLink> tmpList = new List<ConnectionLink>();
                            foreach (ConnectionLink link in currentScene.Project.ConnectionLink) {
                                if (link.ConnectTo == element) {
                                    tmpList.Add(link);
                                }
                            }
                            foreach (ConnectionLink link in tmpList) {
                                currentScene.Project.ConnectionLink.Remove(link);
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    // A move is handled as a re-add of the moved items, so they are set up and
                    // selected again.
                    Elements_CollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.OldItems));
                    break;
            }
        }
#endif

#if false // left out: numeric boxes of another version (A5Controls); AddElementView wires Element_OnPropertyChanged (MainWindow.ElementSync) instead
        private void element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Element element = AllocateBitmap(sender);
            if (element != null) {
                // Only the primary selection updates the numeric boxes; with SnapToPixel on,
                // values are rounded to whole pixels.
                if (designerCanvas.SelectionService.PrimarySelection == element) //access to this selected element
                {
                    if (e.PropertyName == "Left") {
                        A5Controls.A5NumericUpDown numLeft = (A5Controls.A5NumericUpDown)designerCanvas.FindName("numLeft");
                        if (numLeft != null) {
                            if (currentScene.Project.SnapToPixel) numLeft.Value = Convert.ToDecimal(Math.Round((element as Connectable).Left));
                            else numLeft.Value = Convert.ToDecimal((element as Connectable).Left);
                        }
                    }
                    else if (e.PropertyName == "Top") {
                        A5Controls.A5NumericUpDown numTop = (A5Controls.A5NumericUpDown)designerCanvas.FindName("numTop");
                        if (numTop != null) {
                            if (currentScene.Project.SnapToPixel) numTop.Value = Convert.ToDecimal(Math.Round((element as Connectable).Top));
                            else numTop.Value = Convert.ToDecimal((element as Connectable).Top);
                        }
                    }
                    else if (e.PropertyName == "Height") {
                        A5Controls.A5NumericUpDown numHeight = (A5Controls.A5NumericUpDown)designerCanvas.FindName("numHeight");
                        if (numHeight != null) {
                            if (currentScene.Project.SnapToPixel) numHeight.Value = Convert.ToDecimal(Math.Round((element as Connectable).Height));
                            else numHeight.Value = Convert.ToDecimal((element as Connectable).Height);
                        }
                    }
                    else if (e.PropertyName == "Width") {
                        A5Controls.A5NumericUpDown numWidth = (A5Controls.A5NumericUpDown)designerCanvas.FindName("numWidth");
                        if (numWidth != null) {
                            if (currentScene.Project.SnapToPixel) numWidth.Value = Convert.ToDecimal(Math.Round((element as Connectable).Width));
                            else numWidth.Value = Convert.ToDecimal((element as Connectable).Width);
                        }
                    }
                }
            }
        }
#endif

        private async void playTimer_Tick(object sender, EventArgs e) {
            if (timeRuler.CurrentTime != null)
                timeRuler.CurrentTime = myTimeCursor.CurrentTime;
            // Playback stops when the playhead is within 50 ms of the end, so small tick timing
            // jitter does not overshoot the end.
            if (timeRuler.TimeEnd - timeRuler.CurrentTime <= TimeSpan.FromSeconds(0.05)) {
                playTimer.Stop();
                myTimeCursor.Stop();
                // If another storyboard follows the current one, it is selected and played from
                // zero; the last storyboard just stops.
                if (currentScene.Storyboards.IndexOf(currentStoryboard) < currentScene.Storyboards.Count - 1) {
                    storyboardsComboBox.SelectedIndex = currentScene.Storyboards.IndexOf(currentStoryboard) + 1;
                    myTimeCursor.CurrentTime = timeRuler.CurrentTime = TimeSpan.Zero;
                    await SetCurrentStoryboard((Storyboard)storyboardsComboBox.SelectedItem, true);
                }
            }
        }

        private void StartPlayback() {
            toolbarPauseGlyph.Visibility = Visibility.Visible;
            toolbarPlayGlyph.Visibility = Visibility.Hidden;
            timelinePauseGlyph.Visibility = Visibility.Visible;
            timelinePlayGlyph.Visibility = Visibility.Hidden;
            // Starting at or past the end rewinds to zero so playback does not stop at once.
            if (myTimeCursor.CurrentTime >= currentStoryboard.Duration) myTimeCursor.CurrentTime = TimeSpan.Zero;
            foreach (ElementView elm in elementViews) elm.Visibility = Visibility.Hidden;
            // The wall-clock start is moved back by the current time, so a resumed play continues
            // from the playhead.
            playStartTime = DateTime.Now - myTimeCursor.CurrentTime;
            playTimer.Start();
        }

#if false // left out: saves template settings through ArchiveBinary of another version; the end of playback stops through StopPlaybackAsync
        private async Task<bool> CopyOutline() {
            await BatchBuildTreeNode(CurrentCaption, currentProject.ProjectFile);

            return true;
        }
#endif

        private void UpdateElementViewBounds(ElementView vElement, Element element) {
            if (currentStoryboard == null) return;
            if (vElement.IsGroup) {
                // A group's box is the union of its sub-views that are shown; with none shown, the
                // group keeps its old bounds.
                IEnumerable<ElementView> connected = elementViews.Where(c => vElement.SubViews.ToList().Contains(c));
                if (connected.Count() == 0) return;
                SilverlightRectangle bounds = GetBoundingBox(connected);
                Canvas.SetLeft(vElement, bounds.Left);
                Canvas.SetTop(vElement, bounds.Top);
                vElement.Width = Math.Max(0, bounds.Width);
                vElement.Height = Math.Max(0, bounds.Height);
            }
            else {
                // For a button, the shown sub-button is measured instead of the button itself.
                if (element is EButton) element = (element as EButton).CurrentButton;
                SilverlightPoint pos = currentStoryboard.GetResolvedPosition(myTimeCursor.CurrentTime, element, true, true);
                object width = currentStoryboard.GetPropertyValue(myTimeCursor.CurrentTime, element, AnimatableProperties.Instance.GetPropertyByName("Width"));
                object height = currentStoryboard.GetPropertyValue(myTimeCursor.CurrentTime, element, AnimatableProperties.Instance.GetPropertyByName("Height"));
                Canvas.SetLeft(vElement, pos.X);
                Canvas.SetTop(vElement, pos.Y);
                // Negative animated sizes are clamped to zero so the view never gets an invalid
                // size.
                vElement.Width = Math.Max(0, (double)width);
                vElement.Height = Math.Max(0, (double)height);
            }

        }

        private void buttonAddKeyFrame_Click(object sender, RoutedEventArgs e) {
            InsertKeyFrame_Executed(sender, null);
        }

        private void AddKeyFrameAtCurrentTime(Animation animation) {
            AnimationHelper.GetOrCreateKeyFrame(animation, myTimeCursor.CurrentTime, true);
        }
    }
}
