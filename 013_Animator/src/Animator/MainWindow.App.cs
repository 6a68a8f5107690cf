/*
 * Manages the editor's project lifecycle: applying a template that generates scenes into a fresh
 * project, creating a new untitled project, opening a project file, loading one scene into the
 * editor and reacting to stage size changes. All of it works on shared window state
 * (currentProject, currentScene, currentStoryboard, the undo root and the keyframe selection).
 * Before currentProject is replaced, UnloadCurrentScene and CloseCurrentProject run first.
 * AttachProject then binds the new project, and the undo history is cleared so that setup steps
 * are not undoable. Scene previews come from switching to each scene in turn and capturing the web
 * control's stage image.
 */
using A5Core.Helper;
using A5Interfaces;
using Animator.Classes;
using Animator.Model;
using Animator.View;
using Animator.Windows;
using Microsoft.Win32;
using MonitoredUndo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace Animator
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns false only when AskSaveProject yields false. In that case the current project
        /// stays open. Every other path returns true, including templates that generate no scenes
        /// and a dialog that produces none.
        /// </summary>
        private async Task<bool> ApplyTemplate(
          ITemplate template,
          string templateName)
        {
            // Templates that do not generate scenes are skipped entirely; the current project is
            // left as it is.
            if (template.IsGeneratingScenes)
            {
                if (!await this.AskSaveProject())
                    return false;
                this.UnloadCurrentScene();
                this.CloseCurrentProject();
                this.keyFrameSelectionService.ClearSelection();
                // The new project always holds exactly one scene, so generated scenes are numbered
                // from 2 on.
                await this.CreateNewProject(true);
                // The undo batch is disposed in the finally block, so the template's changes are
                // grouped under the template-apply description even if a step throws.
                UndoBatch undoBatch = new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.VorlageAnwenden, true);
                try
                {
                    // The template is given the fresh project before its dialog runs, so the
                    // scenes it builds can refer to it.
                    template.Project = this.currentProject;
                    // A null result means no scenes were produced. The adding block is skipped,
                    // but DisposeWindow below is still attempted.
                    IEnumerable scenes = template.ShowTemplateDialog(templateName);
                    if (scenes != null)
                    {
                        // Only a Yes answer opens the save dialog. The template's settings are
                        // written only when that dialog is confirmed.
                        MessageWindow askWindow = new MessageWindow(true, true, false, false, Animator.Properties.Resources.ASK_SAVE_TEMPL_SET_HEAD, Animator.Properties.Resources.ASK_SAVE_TEMPL_SET);
                        askWindow.ShowDialogAsChild((Window)this);
                        if (askWindow.Result == MessageBoxResult.Yes)
                        {
                            SaveFileDialog saveDialog = new SaveFileDialog();
                            saveDialog.AddExtension = true;
                            // New settings files get the .wats extension and start in the template
                            // settings folder.
                            saveDialog.DefaultExt = ".wats";
                            saveDialog.Filter = A5Model.Properties.Strings.TemplateSettingsFilter;
                            string settingsHome = StorageHelper.Instance.TemplateSettingsHome;
                            saveDialog.InitialDirectory = settingsHome;
                            saveDialog.OverwritePrompt = true;
                            if (saveDialog.ShowDialog((Window)this) == true)
                                template.Save(saveDialog.FileName);
                        }
                        // The scene shown before the loop is remembered so the editor can return
                        // to it once all previews are captured.
                        Scene previousScene = this.currentScene;
                        // Example: the new project has 1 scene, so three generated scenes get page
                        // numbers 2, 3 and 4, in the order the template returned them.
                        int pageNo = this.currentProject.Scenes.Count + 1;
                        if (template.IsGeneratingFunctions)
                            this.currentProject.JavaScriptProject = (JavaScriptProject)template.CreatedJavaScriptProject;
                        foreach (Scene scene in scenes)
                        {
                            scene.Project = this.currentProject;
                            scene.PageNo = pageNo++;
                            this.currentProject.Scenes.Add(scene);
                            foreach (Element element in scene.Elements)
                            {
                                // Background paths of image elements are passed to AddResource,
                                // and each path is replaced by the value it returns.
                                if (element is EImage)
                                    element.BackgroundImagePath = this.currentProject.AddResource(ProjectResource.Resourcetypes.Image, element.BackgroundImagePath);
                            }
                            // Each scene must be the one on display before CaptureStageImage runs,
                            // because the preview is taken from the live stage.
                            await this.SwitchScenes(scene);
                            scene.PreviewImage = this.webControl.CaptureStageImage();
                        }
                        await this.SwitchScenes(previousScene);
                        await this.CheckAction();
                        try
                        {
                            if (template is ITemplate_3)
                                ((ITemplate_3)template).DisposeWindow();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, false, "Fehler nach Abschluss eines Templates");
                        }
                        // The project is attached again after the generated scenes have been
                        // added.
                        this.AttachProject(this.currentProject);
                    }
                    // Errors from DisposeWindow are logged and not rethrown, so a failing template
                    // window cannot abort applying the template.
                    try
                    {
                        if (template is ITemplate_3)
                            ((ITemplate_3)template).DisposeWindow();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, false, "Fehler nach Abschluss eines Templates");
                    }
                }
                finally
                {
                    undoBatch?.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a project with one auto-starting scene, a main storyboard and a globals function.
        /// It saves the project to disk and shows its storyboard. It always returns true.
        /// </summary>
        private async Task<bool> CreateNewProject(bool refreshView)
        {
            this.IsInRecordMode = false;
            string projectName = Animator.Properties.Resources.UnbenanntesProjekt;
            // Because counter is post-incremented, the first name check is done with 0.
            int counter = 0;
            string freeName;
            // Tries the base name with increasing counters until IsProjectNameTaken returns false;
            // the free name it returned then becomes the project name ("name", "name 1", ...).
            while (this.IsProjectNameTaken(StorageHelper.Instance.ProjectHomeTemp, projectName, counter++, out freeName))
            {
            }
            this.currentProject = new Project();
            this.currentProject.Name = freeName;
            // Every new project starts with an 800 by 600 stage at the origin.
            this.currentProject.StageRect = new Rect(0.0, 0.0, 800.0, 600.0);
            this.currentProject.PropertyChanged += new PropertyChangedEventHandler(this.currentProject_PropertyChanged);
            this.currentProject.JavaScriptProject.Functions.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Functions_CollectionChanged);
            this.CenterStageInView();

            Scene scene = new Scene();
            scene.Project = this.currentProject;
            scene.PageNo = 1;
            // The first scene has page number 1 and the name "1", which is why generated scenes
            // continue from page 2.
            scene.SceneName = "1";
            scene.Elements.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Elements_CollectionChanged);
            scene.Storyboards.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Storyboards_CollectionChanged);
            scene.AutoStart = true;
            this.currentProject.Scenes.Add(scene);
            this.currentScene = scene;
            this.currentScene.PropertyChanged += new PropertyChangedEventHandler(this.currentScene_PropertyChanged);
            var mainStoryboard = new Storyboard();
            mainStoryboard.Project = this.currentProject;
            mainStoryboard.Scene = scene;
            // This storyboard is the first in the scene's list, so LoadScene's Storyboards[0] is
            // the main timeline for a new project.
            mainStoryboard.IsMainStoryboard = true;
            mainStoryboard.Name = Animator.Properties.Resources.Hauptzeitleiste;
            scene.Storyboards.Add(mainStoryboard);
            // The new scene has no elements, so the list of element views starts empty.
            this.elementViews = new List<ElementView>();
            // Each new project starts with one function marked as the globals section.
            var globalsFunction = new JavaScriptFunction();
            globalsFunction.IsGlobalsSection = true;
            globalsFunction.Name = "Globals";
            globalsFunction.Text = "// Global variables";
            this.currentProject.JavaScriptProject.Functions.Add(globalsFunction);
            this.AttachProject(this.currentProject);

            this.DataContext = currentProject;
            this.BatchBuildMenu();

            this.ctrlJSFunctionList.FunctionDoubleClicked += this.CtrlJSFunctionList_FunctionDoubleClicked;
            this.propertiesControl.ElementPropertiesChanged += new EventHandler(this.propertiesControl_ElementPropertiesChanged);

            // Without a directory, the project is saved into the temporary project folder, so even
            // an untitled project is written to disk at once.
            if (string.IsNullOrEmpty(currentProject.Directory))
                currentProject.Directory = StorageHelper.Instance.ProjectHomeTemp;
            StorageHelper.Instance.SaveProject(currentProject);
            // The second argument is true in the demo or in the WatJSEdit variant.
            StorageHelper.Instance.CopyOutputFilesToProject(currentProject, Licensing.Instance.IsDemo() || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.WatJSEdit);
            this.webControl.Project = this.currentProject;

            await this.SetCurrentStoryboard(mainStoryboard, refreshView);

            // The history is cleared only after the storyboard is set, so none of the setup steps
            // can be undone.
            UndoService.Current[MyUndoRoot.Instance].Clear();
            UndoService.Current[MyUndoRoot.Instance].UndoStackChanged += new System.EventHandler(this.MainWindow_UndoStackChanged);
            UndoService.Current[MyUndoRoot.Instance].UndoStackChanged += new System.EventHandler(this.OnModelChanged);
            UndoService.Current[MyUndoRoot.Instance].RedoStackChanged += new System.EventHandler(this.MainWindow_RedoStackChanged);
            // The fresh project starts out counting as unchanged.
            this.hasPendingChanges = false;
            return true;
        }

        /// <summary>
        /// Only StageRect changes are handled. The stage is re-centred and the scene is redrawn at
        /// the time cursor's current position.
        /// </summary>
        private async void CurrentProject_StageRectChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StageRect")
            {
                this.CenterStageInView();
                await this.DisplayScene(this.myTimeCursor.CurrentTime);
            }
        }

        /// <summary>
        /// If the file cannot be loaded, a version error is shown and false is returned. The open
        /// project is then left untouched.
        /// </summary>
        private async Task<bool> OpenProjectFile(string fileName)
        {
            this.IsInRecordMode = false;
            Project project = StorageHelper.Instance.LoadProject(fileName);
            if (project == null)
            {
                MessageWindow errorWindow = new MessageWindow(false, false, true, false, Animator.Properties.Resources.LOADERR_VERSION_HEAD, Animator.Properties.Resources.LOADERR_VERSION);
                errorWindow.ShowDialogAsChild((Window)this);
                return false;
            }
            else
            {
                // The wait cursor is disposed in the finally block, so it is removed even when
                // loading a scene throws.
                WaitCursor waitCursor = new WaitCursor();
                try
                {
                    // The old scene and project are released before the loaded project replaces
                    // currentProject.
                    this.UnloadCurrentScene();
                    this.CloseCurrentProject();
                    this.currentProject = project;
                    StorageHelper.Instance.CopyOutputFilesToProject(this.currentProject, Licensing.Instance.IsDemo() || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.WatJSEdit);
                    this.AttachProject(this.currentProject);

                    // As in CreateNewProject, the undo history is cleared and the handlers are
                    // subscribed after the project is attached.
                    UndoService.Current[MyUndoRoot.Instance].Clear();
                    UndoService.Current[MyUndoRoot.Instance].UndoStackChanged += new System.EventHandler(this.MainWindow_UndoStackChanged);
                    UndoService.Current[MyUndoRoot.Instance].UndoStackChanged += new System.EventHandler(this.OnModelChanged);
                    UndoService.Current[MyUndoRoot.Instance].RedoStackChanged += new System.EventHandler(this.MainWindow_RedoStackChanged);
                    this.hasPendingChanges = false;
                    this.DataContext = this.currentProject;
                    this.BatchBuildMenu();
                    this.currentProject.PropertyChanged += new PropertyChangedEventHandler(this.currentProject_PropertyChanged);
                    this.currentProject.JavaScriptProject.Functions.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Functions_CollectionChanged);
                    this.propertiesControl.ElementPropertiesChanged += new EventHandler(this.propertiesControl_ElementPropertiesChanged);
                    this.webControl.Project = this.currentProject;

                    // Scenes are visited from last to first, each switched to and captured.
                    // Example: with three scenes the order is 2, 1, 0, so the first scene is the
                    // one left on display.
                    for (int index = this.currentProject.Scenes.Count - 1; index >= 0; --index)
                    {
                        await this.SwitchScenes(this.currentProject.Scenes[index]);
                        this.currentProject.Scenes[index].PreviewImage = this.webControl.CaptureStageImage();
                    }
                    // In the WatJSEdit, Server and Cities variants, every scene and element action
                    // set to GoToUrl is reset to None. All timeable events are removed as well.
                    if (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.WatJSEdit || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Server || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Cities)
                    {
                        foreach (Scene scene in this.currentProject.Scenes)
                        {
                            if (scene.OnAnimationFinished == EventTypes.GoToUrl)
                                scene.OnAnimationFinished = EventTypes.None;
                            if (scene.OnKeyDown == EventTypes.GoToUrl)
                                scene.OnKeyDown = EventTypes.None;
                            if (scene.OnKeyPress == EventTypes.GoToUrl)
                                scene.OnKeyPress = EventTypes.None;
                            if (scene.OnKeyUp == EventTypes.GoToUrl)
                                scene.OnKeyUp = EventTypes.None;
                            if (scene.OnSceneLoad == EventTypes.GoToUrl)
                                scene.OnSceneLoad = EventTypes.None;
                            foreach (Element element in scene.Elements)
                            {
                                if (element.OnMouseClick == EventTypes.GoToUrl)
                                    element.OnMouseClick = EventTypes.None;
                                if (element.OnMouseDown == EventTypes.GoToUrl)
                                    element.OnMouseDown = EventTypes.None;
                                if (element.OnMouseOut == EventTypes.GoToUrl)
                                    element.OnMouseOut = EventTypes.None;
                                if (element.OnMouseOver == EventTypes.GoToUrl)
                                    element.OnMouseOver = EventTypes.None;
                                if (element.OnMouseUp == EventTypes.GoToUrl)
                                    element.OnMouseUp = EventTypes.None;
                            }
                            if (scene.TimeableEvents != null)
                            {
                                // Removing from the end keeps the remaining indices valid while
                                // the list shrinks.
                                for (int index = scene.TimeableEvents.Count - 1; index >= 0; --index)
                                    scene.TimeableEvents.RemoveAt(index);
                            }
                        }
                    }
                    // The selection service is rebuilt from the keyframes flagged IsSelected in
                    // whichever storyboard is current after the scene loop.
                    this.keyFrameSelectionService.ClearSelection();
                    if (this.currentStoryboard != null && this.currentStoryboard.Animations != null)
                    {
                        foreach (Animation animation in this.currentStoryboard.Animations)
                        {
                            if (animation.KeyFrames != null)
                            {
                                foreach (KeyFrame keyFrame in animation.KeyFrames)
                                {
                                    if (keyFrame.IsSelected)
                                        this.keyFrameSelectionService.AddToSelection(keyFrame);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    waitCursor?.Dispose();
                }
                return true;
            }
        }

        /// <summary>
        /// Replaces the current scene in the editor. It wires the change handlers, builds a view
        /// for each element and fills the scene controls. Then it rewinds the time cursor and shows
        /// the scene's first storyboard. It expects the scene to have at least one storyboard.
        /// </summary>
        private async Task<bool> LoadScene(Scene scene)
        {
            this.UnloadCurrentScene();
            this.currentScene = scene;
            this.currentScene.PropertyChanged += new PropertyChangedEventHandler(this.currentScene_PropertyChanged);
            this.currentScene.Elements.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Elements_CollectionChanged);
            this.currentScene.Storyboards.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Storyboards_CollectionChanged);
            // Every element is passed through AddElementView before the storyboard is shown.
            foreach (Element element in this.currentScene.Elements)
                this.AddElementView(element);
            var colorConverter = new System.Windows.Media.ColorConverter();
            // The scene stores its background as a colour string, which ColorConverter parses for
            // the colour picker.
            this.sceneColorPicker.SelectedColor = new System.Windows.Media.Color?((System.Windows.Media.Color)colorConverter.ConvertFrom(scene.BackgroundColor));
            this.sceneNameBox.Text = scene.SceneName;
            this.autoStartCheckBox.IsChecked = new bool?(scene.AutoStart);
            this.transparentCheckBox.IsChecked = new bool?(scene.BackgroundTransparent);
            // The cursor is reset to zero before the storyboard is shown, so the new scene always
            // opens at its start.
            this.myTimeCursor.CurrentTime = TimeSpan.Zero;
            await this.SetCurrentStoryboard(scene.Storyboards[0], true);
            return true;
        }
    }
}
