using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Animator.Classes;
using Animator.Interfaces;
using Animator.Model;
using Animator.Windows;
using A5Model.Classes;
using A5Model.Helper;
using Animator.View;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using MonitoredUndo;
using MessageBox = System.Windows.MessageBox;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Animator
{
    public partial class MainWindow
    {
        #region Logischer Inhalt

        private Dictionary<Element, Point> GetOffsetsFrom(Point origin, IEnumerable<Element> elements)
        {
            Dictionary<Element, Point> offsets = new Dictionary<Element, Point>();
            foreach (Element element in elements.OrderBy(item => item.ZIndex))
            {
                Point offset = new Point();
                offset.X = element.Left - origin.X;
                offset.Y = element.Top - origin.Y;
                offsets.Add(element, offset);
            }
            return offsets;
        }

        private Point GetTopLeftCorner(IEnumerable<Element> elements)
        {
            Point minimum = new Point(designerCanvas.Width, designerCanvas.Height);

            Point topLeft = new Point();
            foreach (var element in elements.Where(item => !item.IsGroup()).OrderBy(item => item.ZIndex))
            {

                if (element.Left <= minimum.X)
                {
                    topLeft = new Point(element.Left, topLeft.Y);
                    minimum.X = element.Left;
                }
                if (element.Top <= minimum.Y)
                {
                    topLeft = new Point(topLeft.X, element.Top);
                    minimum.Y = element.Top;
                }
            }
            return topLeft;
        }

        private void Paste_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsEditingText() && Clipboard.ContainsText())
                e.CanExecute = true;
            else if (Clipboard.ContainsData(typeof(List<Element>).ToString()) || Clipboard.ContainsData(typeof(List<Animation>).ToString()))
                e.CanExecute = true;
            else if (Clipboard.ContainsData("Animator_Key_Frame_List"))
                e.CanExecute = currentStoryboard != null && currentScene != null;
        }


        private Point GetPastePosition()
        {
            try
            {
                if (stageContextMenu.IsVisible)
                {
                    return (Point)pasteMenuItem.Tag;
                }
                return Mouse.GetPosition(designerCanvas);
            }
            catch
            {
                return Mouse.GetPosition(designerCanvas);
            }
        }
        #endregion


        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MonitoredUndo.UndoService.Current[MyUndoRoot.Instance].Undo();
        }

        private void Undo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = UndoService.Current[MyUndoRoot.Instance].CanUndo;
        }

        private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MonitoredUndo.UndoService.Current[MyUndoRoot.Instance].Redo();
        }

        private void Redo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = UndoService.Current[MyUndoRoot.Instance].CanRedo;
        }

        private async void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            bool proceed = await AskSaveProject();
            if (!proceed)
            {
                return;
            }
#if false // left out: new-project dialog and project factory of another version (NewProjectWindow, NameHelper, SetUp, ...)

            NewProjectWindow dialog = new NewProjectWindow();
            dialog.Projekttitel = StorageHelper.Instance.GetDefaultProjectName();
            dialog.ProgramVariant = Licensing.Instance.ProgramVariant;
            bool? result = dialog.ShowDialog();
            if (result != true)
            {
                return;
            }

            Project template = new Project();
            const double width = 800;
            const double height = 600;
            Project project = template.CreateProject(A5Editor.Classes.NameHelper.Instance, dialog.Projekttitel, new Size(width, height), width, height);
            if (project != null)
            {
                SetUp(project);
                Scene firstScene = project.FirstScene;
                RegisterToolkit(firstScene);
            }

            uiTabControl.SelectedTabViewModel = designerView;

            firstExplorerView.CurrentProject = project;
            ClearUndo();

            Utils.RefreshCommands(this);

            if (Licensing.Instance.IsDemo())
            {
                InitializeInformation();
            }
#endif
            this.UnloadCurrentScene();
            this.CloseCurrentProject();
            await this.CreateNewProject(true);
        }

        private void New_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private async void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            bool proceed = await AskSaveProject();
            if (!proceed)
            {
                return;
            }

            Open_Dialog();
        }

        private void Open_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (currentProject == null) return;

            // Diese Zeile einfügen, damit erst gefragt wird, wenn das Projekt noch nicht gespeichert wurde
            if (!currentProject.HasBeenSavedByUser)
            {
                SaveAs_Executed(sender, e);
            }
            else
            {
                if (string.IsNullOrEmpty(currentProject.Directory))
                {
                    currentProject.Directory = StorageHelper.Instance.ProjectHome;
                }
                currentProject.HasBeenSavedByUser = true;
                StorageHelper.Instance.SaveProject(currentProject);
                hasPendingChanges = false;
            }
        }

        private void Save_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = currentProject != null;
        }

        /// <summary>
        /// Speichert das Projekt unter einem neuen Dateinamen, wenn das Projekt als Vorlage gespeichert wird, 
        /// dann wird die erste Szene innerhalb der Vorlage geändert (der name z.b.)
        /// das Projekt ist normalerweise die Vorlage mit der Ausnahme, dass es das erste Projekt ist
        /// </summary>
        private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
#if false // left out: SaveHelper of another version; the project is saved with StorageHelper.SaveProject under the chosen name
            bool proceed = SaveHelper.ExportAnimator(this,
                                                     currentProject,
                                                     Licensing.Instance.IsDemo() ||
                                                     Licensing.Instance.ProgramVariant ==
                                                     Constants.ProgramVariants.Free);
            if (proceed)
            {
                BatchBuildMenu();
                hasPendingChanges = false;
            }
#endif
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.DefaultExt = Constants.ProjectFileEnding;
            dialog.Filter = Constants.ProgramNameCommon + "|*" + Constants.ProjectFileEnding;
            dialog.InitialDirectory = StorageHelper.Instance.ProjectHome;
            dialog.FileName = currentProject.FileName;
            bool proceed = dialog.ShowDialog(this) == true;
            if (proceed)
            {
                // The media and runtime folder goes with the project to its new place.
                string oldStorageDir = StorageHelper.Instance.GetProjectStorageDir(currentProject);
                currentProject.Directory = Path.GetDirectoryName(dialog.FileName);
                currentProject.FileName = Path.GetFileName(dialog.FileName);
                StorageHelper.CopyDirectory(oldStorageDir, StorageHelper.Instance.GetProjectStorageDir(currentProject));
                currentProject.HasBeenSavedByUser = true;
                StorageHelper.Instance.SaveProject(currentProject);
                // The project folder is new, so it gets the runtime files, restricted as before
                // for demo and free versions.
                StorageHelper.Instance.CopyOutputFilesToProject(currentProject,
                                                                Licensing.Instance.IsDemo() ||
                                                                Licensing.Instance.ProgramVariant ==
                                                                Constants.ProgramVariants.Free);
                Configuration.Instance.CurrentProjectFile = dialog.FileName;
                Configuration.Instance.RecentProjects.NewOrUpdatePath(dialog.FileName, Animator.Properties.Resources.RecentProjectsDefaultGroupName);
                BatchBuildMenu();
                hasPendingChanges = false;
            }
        }

        private void SaveAs_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = currentProject != null;
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.Elementelöschen, true))
            {
                DeleteSelectedElements();
            }
        }

        private void DeleteSelectedElements()
        {
            List<ISelectable> selection = new List<ISelectable>(designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>());
            foreach (var item in selection)
            {
                ElementView view = (ElementView)item;
                currentScene.Elements.Remove(view.Element);

                foreach (Storyboard storyboard in currentScene.Storyboards)
                {
                    // alle Animationen vom Element entfernen
                    IEnumerable<Animation> elementAnimations = storyboard.Animations.Where(animation => animation.Element == view.Element);
                    List<Animation> toRemove = new List<Animation>(elementAnimations);
                    foreach (var animation in toRemove)
                    {
                        storyboard.Animations.Remove(animation);
                    }
                }

            }

            // die Gesamtdauer neu berechnen
            TimeSpan? maxDuration = currentStoryboard.Animations.Select(animation => (TimeSpan?)animation.Duration).Max();
            if (maxDuration != null)
                currentStoryboard.Duration = maxDuration.Value;
            else
            {
                currentStoryboard.Duration = TimeSpan.Zero;
            }
        }

        private void Delete_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsAnyElementViewSelected();
        }

        private bool IsAnyElementViewSelected()
        {
            return designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().Count() > 0;
        }
        #region BringForward

        private void BringForward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.Ebenenachvorne, true))
            {
                IEnumerable<ElementView> selected = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().OrderByDescending(view => view.ZIndex);
                foreach (ElementView selectedView in selected)
                {
                    int currentIndex = (int)currentStoryboard.GetPropertyValue(myTimeCursor.CurrentTime, selectedView.Element, AnimatableProperties.Instance.GetPropertyByName("ZIndex"));
                    int newIndex = currentIndex + 1;

                    foreach (ElementView view in elementViews)
                    {
                        if (view == selectedView)
                        {
                            if (IsInRecordMode)
                                AnimationHelper.SetValueInRecordMode(currentStoryboard, view.Element, "ZIndex", newIndex,
                                                                 myTimeCursor.CurrentTime);
                            else
                                AnimationHelper.SetValueInNormalMode(currentStoryboard, view.Element, "ZIndex", newIndex,
                                                                 myTimeCursor.CurrentTime);
                        }
                        else
                        {
                            if (view.ZIndex == newIndex)
                            {
                                if (IsInRecordMode)
                                    AnimationHelper.SetValueInRecordMode(currentStoryboard, view.Element, "ZIndex", currentIndex,
                                                                     myTimeCursor.CurrentTime);
                                else
                                    AnimationHelper.SetValueInNormalMode(currentStoryboard, view.Element, "ZIndex", currentIndex,
                                                                     myTimeCursor.CurrentTime);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        private void Order_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().Count() > 0;
        }
        #region BringToFront

        private void BringToFront_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.Nachvornebringen, true))
            {
                // die oberste ZIndex aller Elemente finen
                int topIndex = GetHighestZIndex(myTimeCursor.CurrentTime);
                IEnumerable<ElementView> selected = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>();
                foreach (ElementView selectedView in selected)
                {
                    int currentIndex = (int)currentStoryboard.GetPropertyValue(myTimeCursor.CurrentTime, selectedView.Element, AnimatableProperties.Instance.GetPropertyByName("ZIndex"));
                    foreach (ElementView view in elementViews)
                    {
                        if (view == selectedView)
                        {
                            // Element an die oberste Stelle setzen
                            if (IsInRecordMode)
                                AnimationHelper.SetValueInRecordMode(currentStoryboard, view.Element, "ZIndex", topIndex, myTimeCursor.CurrentTime);
                            else
                                AnimationHelper.SetValueInNormalMode(currentStoryboard, view.Element, "ZIndex", topIndex, myTimeCursor.CurrentTime);
                        }
                        else
                        {
                            // alle anderen Elemente um einen nach hinten schieben
                            if (view.ZIndex > currentIndex)
                            {
                                if (IsInRecordMode)
                                    AnimationHelper.SetValueInRecordMode(currentStoryboard, view.Element, "ZIndex", view.ZIndex - 1, myTimeCursor.CurrentTime);
                                else
                                    AnimationHelper.SetValueInNormalMode(currentStoryboard, view.Element, "ZIndex", view.ZIndex - 1, myTimeCursor.CurrentTime);
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region SendBackward

        private void SendBackward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.Ebenenachhinten, true))
            {
                IEnumerable<ElementView> selected = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().OrderBy(view => view.ZIndex);

                foreach (ElementView selectedView in selected)
                {
                    int currentIndex = (int)currentStoryboard.GetPropertyValue(myTimeCursor.CurrentTime, selectedView.Element, AnimatableProperties.Instance.GetPropertyByName("ZIndex"));
                    int newIndex = currentIndex - 1;

                    foreach (ElementView view in elementViews)
                    {
                        if (view == selectedView)
                        {
                            if (IsInRecordMode)
                                AnimationHelper.SetValueInRecordMode(currentStoryboard, view.Element, "ZIndex", newIndex, myTimeCursor.CurrentTime);
                            else
                                AnimationHelper.SetValueInNormalMode(currentStoryboard, view.Element, "ZIndex", newIndex, myTimeCursor.CurrentTime);
                        }
                        else
                        {
                            if (view.ZIndex == newIndex)
                            {
                                if (IsInRecordMode)
                                    AnimationHelper.SetValueInRecordMode(currentStoryboard, view.Element, "ZIndex", currentIndex, myTimeCursor.CurrentTime);
                                else
                                    AnimationHelper.SetValueInNormalMode(currentStoryboard, view.Element, "ZIndex", currentIndex, myTimeCursor.CurrentTime);
                            }
                        }
                    }
                }
            }
        }

        private int GetLowestZIndex(TimeSpan time)
        {
            int minimum = int.MaxValue;
            foreach (ElementView view in elementViews)
            {
                int index = (int)currentStoryboard.GetPropertyValue(time, view.Element, AnimatableProperties.Instance.GetPropertyByName("ZIndex"));
                if (index < minimum)
                    minimum = index;
            }
            if (minimum == Int32.MaxValue)
            {
                minimum = 0;
            }
            return minimum;
        }

        private int GetHighestZIndex(TimeSpan time)
        {
            int maximum = Int32.MinValue;
            foreach (ElementView view in elementViews)
            {
                int index = (int)currentStoryboard.GetPropertyValue(time, view.Element, AnimatableProperties.Instance.GetPropertyByName("ZIndex"));
                if (index > maximum)
                    maximum = index;
            }
            if (maximum < 0)
            {
                maximum = 0;
            }
            return maximum;
        }
        #endregion
        #region SendToBack

        private void SendToBack_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.Nachhintenbringen, true))
            {
                // die unterste ZIndex aller Elemente finen
                int bottomIndex = GetLowestZIndex(myTimeCursor.CurrentTime);
                IEnumerable<ElementView> selected = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>();
                foreach (ElementView selectedView in selected)
                {
                    int currentIndex = (int)currentStoryboard.GetPropertyValue(myTimeCursor.CurrentTime, selectedView.Element, AnimatableProperties.Instance.GetPropertyByName("ZIndex"));
                    foreach (ElementView view in elementViews)
                    {
                        if (view == selectedView)
                        {
                            // Element an die unterste Stelle setzen
                            if (IsInRecordMode)
                                AnimationHelper.SetValueInRecordMode(currentStoryboard, view.Element, "ZIndex", bottomIndex, myTimeCursor.CurrentTime);
                            else
                                AnimationHelper.SetValueInNormalMode(currentStoryboard, view.Element, "ZIndex", bottomIndex, myTimeCursor.CurrentTime);
                        }
                        else
                        {
                            // alle anderen Elemente um einen nach vorne schieben
                            if (view.ZIndex < currentIndex)
                            {
                                if (IsInRecordMode)
                                    AnimationHelper.SetValueInRecordMode(currentStoryboard, view.Element, "ZIndex", view.ZIndex + 1, myTimeCursor.CurrentTime);
                                else
                                    AnimationHelper.SetValueInNormalMode(currentStoryboard, view.Element, "ZIndex", view.ZIndex + 1, myTimeCursor.CurrentTime);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region GroupGroup
        private void Group_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.Elementegruppieren, true))
            {
                IEnumerable<ElementView> members = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().Where(view => !view.Element.IsGroup());
                Rect bounds = GetBoundingBox(members);
                var group = new ElementGroup();
                group.Left = bounds.Left;
                group.Top = bounds.Top;
                group.Width = bounds.Width;
                group.Height = bounds.Height;
                currentScene.Elements.Add(group);

                foreach (ElementView member in members)
                {
                    member.ParentID = group.Id;
                    member.Element.ParentId = group.Id;
                }
                ElementView groupView = FindElementView(group.Id);
                designerCanvas.SelectionService.SelectItem(groupView);
            }
        }
        #endregion

        #region SortSort
        private Rect GetBoundingBox(IEnumerable<ElementView> views)
        {
            // die Position und die Ausrichtung der Grupe berechnen
            double left = Double.MaxValue;
            double top = Double.MaxValue;
            double right = Double.MinValue;
            double bottom = Double.MinValue;

            foreach (ElementView view in views)
            {
                left = Math.Min(Canvas.GetLeft(view), left);
                top = Math.Min(Canvas.GetTop(view), top);
                right = Math.Max(Canvas.GetLeft(view) + view.Width, right);
                bottom = Math.Max(Canvas.GetTop(view) + view.Height, bottom);
            }
            return new Rect(new Point(left, top), new Point(right, bottom));
        }

        #endregion

        private void Group_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            int count = (from view in designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>() where !view.Element.IsGroup() select view).Count();
            e.CanExecute = (count > 1);
        }
        #region UnGroup
        private void UnGroup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.Gruppierungauflösen, true))
            {
                ElementView[] groups = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().Where(view => view.IsGroup).ToArray();
                foreach (ElementView item in groups)
                {
                    ElementView groupView = item;
                    IEnumerable<ElementView> children = elementViews.Where(view => view.ParentID == groupView.Element.Id).ToList();
                    foreach (ElementView child in children)
                    {
                        child.ParentID = Guid.Empty;
                        child.Element.ParentId = Guid.Empty;
                    }
                    designerCanvas.SelectionService.RemoveFromSelection(groupView);
                    ElementGroup group = (ElementGroup)groupView.Element;
                    currentScene.Elements.Remove(group);
                }
            }
        }

        private void UnGroup_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            IEnumerable<ElementView> groups = designerCanvas.SelectionService.CurrentSelection.OfType<ElementView>().Where(view => view.IsGroup);
            e.CanExecute = groups.Count() > 0;
        }
        #endregion

        #region Export und AsGif

        private void Export_Executed(object sender, ExecutedRoutedEventArgs e)
        {
#if false // left out: SaveHelper.ExportWeb of another version; StorageHelper.ExportProject does this job
            bool proceed = SaveHelper.ExportWeb(currentProject,
                                                Licensing.Instance.IsDemo() ||
                                                Licensing.Instance.ProgramVariant ==
                                                Constants.ProgramVariants.Free,
                                                Licensing.Instance.GetCrippledRuntimeEnd(),
                                                Licensing.Instance.IsDemo() ||
                                                Licensing.Instance.IsFree());

            if (proceed)
            {
                MessageWindow dialog = new MessageWindow(false, false, true, false, Constants.ProgramNameCommon, Animator.Properties.Resources.StatusText_Done);
                dialog.ShowDialogAsChild(this);
            }
#endif
            if (folderBrowserDialog == null) folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            bool proceed = folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            if (proceed)
                StorageHelper.Instance.ExportProject(folderBrowserDialog.SelectedPath, currentProject, "media",
                                                     Licensing.Instance.GetCrippledRuntimeEnd(),
                                                     Licensing.Instance.IsDemo() ||
                                                     Licensing.Instance.IsFree());

            if (proceed)
            {
                MessageWindow dialog = new MessageWindow(false, false, true, false, Constants.ProgramNameCommon, Animator.Properties.Resources.StatusText_Done);
                dialog.ShowDialogAsChild(this);
            }
        }

        private void Export_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private async void ExportAsGif_Executed(object sender, ExecutedRoutedEventArgs e)
        {
#if false // left out: GIF pipeline of another version (SaveHelper, GifExport, Utils, LinkHelper, ...); ExportGifWindow does this job
            // first save project, as we export the project so far
            bool proceed = false;
            if (Licensing.Instance.IsDemo())
            {
                proceed = SaveHelper.ExportExecutable(
                    this,
                    currentProject,
                    Licensing.Instance.IsDemo(),
                    GifExport.Instance.FileName,
                    true,
                    GifExport.Instance.DisableOfflineAccess);
            }
            else
            {
                SaveAs_Executed(sender, e);
                proceed = SceneChanged == false;
            }

            if (proceed)
            {
                TimeSpan durationError = currentStoryboard.Duration;

                if (!GifExport.Instance.ShowHiddenElementsDuringExport)
                {
                    //De-activate unwanted behaviors
                    foreach (Element element in currentScene.Elements)
                    {
                        if (element is ElementJalnonexTimer)
                        {
                            ((ElementJalnonexTimer)element).Active = false;
                        }
                        else if (element is ElementJalnonexSoundPlayer elementJalnonexSoundPlayer)
                        {
                            if (elementJalnonexSoundPlayer.AutoPlay)
                            {
                                elementJalnonexSoundPlayer.AutoPlay = false;
                                elementJalnonexSoundPlayer.CurrentPosition = 0;
                            }
                        }
                        else
                        {
                            AdvancesScene.SetBeginState(this, currentStoryboard, element, TimeSpan.FromMilliseconds(0));
                        }
                    }
                }

                if (Application.Current.MainWindow is ApplicationWindow window)
                {
                    IsInRecordMode = false;

                    //current duration could get reset for first scene, so we need to take a copy
                    durationError = currentStoryboard.Duration;

                    BeginCurrentTime();

                    window.currentProject.Height = window.currentProject.Height +
                                                   ApplicationWindow.PREVIEW_HEIGHT_ADJUSTMENT;

                    window.SetCurrentValue(ApplicationWindow.HeightProperty, window.currentProject.Height);
                    window.Height = window.currentProject.Height;
                }

                ProgressWindow messageWindow = new ProgressWindow();
                messageWindow.Topmost = true;

                TaskHelper.ProgressChangedDelegate del1 = delegate(int progress)
                {
                    messageWindow.progressBar.Value = progress;
                };

                TaskHelper.WorkProgressCancelledChanged del2 = delegate(bool cancelled)
                {
                    if (messageWindow.operationCanceled == false)
                        messageWindow.operationCanceled = cancelled;
                };

                SvgWrapper.RenderEvent = del2;

                string workingDir = GifExport.Instance.WorkingDir;
                Directory.CreateDirectory(workingDir);

                NodeEditor.Instance.CurrentNode = null;

                double ratio = GifExport.Instance.Fps;

                string[] oldFiles = Directory.GetFiles(workingDir, "*.*");

                foreach (string oldFile in oldFiles)
                {
                    File.Delete(oldFile);
                }
                try
                {
                    int frameIndex = 0;
                    int width = GifExport.Instance.ResX;
                    int height = GifExport.Instance.ResY;

                    TimeSpan time = TimeSpan.Parse("0");

                    while (time <= durationError)
                    {
                        ApplicationWindow.RenderDelegate render = Utils.Instance.CreateBitmap;
                        currentStoryboard.CurrentTime = time;

                        timerTick();
                        BitmapFrame messageRender = render(width, height);

                        if (messageRender != null)
                        {
                            string frameFile = string.Format(@"{0}\imp{1:D8}.png", GifExport.Instance.WorkingDir, frameIndex);

                            // die gerenderte aktuelle Seite speichern, die Dateien werden dann im TEMP Verzeichnis 
                            using (Stream fileStream = new FileStream(frameFile, FileMode.Create,
                                                                      FileAccess.Write,
                                                                      FileShare.None))
                            {
                                PngBitmapEncoder encoder = new PngBitmapEncoder();
                                encoder.Frames.Add(messageRender);
                                encoder.Save(fileStream);
                            }
                            frameIndex++;
                        }
                        time = A5Core.Classes.Utils.AddTimeSpans(time, TimeSpan.FromSeconds(1 / ratio));
                    }

                    string errorText;
                    string outputText;
                    bool succeeded;


                    Utils.Instance.RenderHandler(
                        GifExport.Instance.ResX,
                        GifExport.Instance.ResY,
                        GifExport.Instance.Kbit,
                        GifExport.Instance.Fps,
                        GifExport.Instance.OutputDir + @"\" + GifExport.Instance.FileName,
                        workingDir, del1, del2, out errorText, out outputText, ref messageWindow.operationCanceled,
                        out succeeded);
                }
                finally
                {
                    adapter.Action();

                    //completly revert all changes using /normal mode and NOT using beginCurrentTime (record mode!)
                    LinkHelper.ShowSelectedKeyFrame(true);
                    LinkHelper.HandleChain(Guid.Empty, linkState, null);
                }
            }
#endif
            ExportGifWindow window = new ExportGifWindow(this);
            window.Owner = this;
            window.ShowDialog();
            await Task.CompletedTask;
        }



        private void ExportAsGif_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        #endregion
        #region ExportWebSiteX5

        private void ExportWebSiteX5_Executed(object sender, ExecutedRoutedEventArgs e) 
        {
#if false // left out: SaveHelper.ExportWebSiteX5 of another version; the export of StorageHelper.ExportProject is zipped with AddDirectoryToZip
            
            bool proceed = SaveHelper.ExportWebSiteX5(currentProject, (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Demo)||(Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Trial)||(Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Free), Licensing.Instance.GetCrippledRuntimeEnd());
            if (proceed)
            {
                MessageWindow dlg = new MessageWindow(false, false, true, false,Animator.Properties.Resources.ExportWebSiteX5, Animator.Properties.Resources.ExportWebSiteX5_Success);
                dlg.ShowDialog();
            }
#endif
            if (exportWX5Dialog == null)
            {
                exportWX5Dialog = new System.Windows.Forms.SaveFileDialog();
                exportWX5Dialog.DefaultExt = Constants.WX5ExportFileEnding;
                exportWX5Dialog.Filter = Animator.Properties.Resources.FileFilterWAX5;
            }
            bool proceed = exportWX5Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            if (proceed)
            {
                string exportDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                StorageHelper.Instance.ExportProject(exportDir, currentProject, "media", Licensing.Instance.GetCrippledRuntimeEnd(),
                    (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Demo)||(Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Trial)||(Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Free));
                using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(exportWX5Dialog.FileName)))
                {
                    AddDirectoryToZip(exportDir, zipStream, exportDir.Length + 1);
                }
                StorageHelper.RecursiveDelete(new DirectoryInfo(exportDir));
            }
            if (proceed)
            {
                MessageWindow dlg = new MessageWindow(false, false, true, false,Animator.Properties.Resources.ExportWebSiteX5, Animator.Properties.Resources.ExportWebSiteX5_Success);
                dlg.ShowDialog();
            }
        }
        
        private void AddDirectoryToZip(string directory, ZipOutputStream zipStream, int prefixLength)
        {
            // zuerst die Dateien
            string[] files = Directory.GetFiles(directory);
            foreach (string file in files)
        {
            string entryName = file.Substring(prefixLength);
            entryName = ZipEntry.CleanName(entryName);
            ZipEntry push = new ZipEntry(entryName);
            push.DateTime = new FileInfo(file).LastWriteTime;
            push.Size = new FileInfo(file).Length;
            zipStream.PutNextEntry(push);
            
            byte[] buffer = new byte[4096];
            using (FileStream source = File.OpenRead(file))
            {
                StreamUtils.Copy(source, zipStream, buffer);
            }
            
            zipStream.CloseEntry();
        }
            // jetzt die enthaltenen Unterordner
            string[] subDirectories = Directory.GetDirectories(directory);
            foreach (string subDirectory in subDirectories)
            {
                AddDirectoryToZip(subDirectory, zipStream, prefixLength);
            }
        }

        private void ExportWebSiteX5_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region ShowConfig

        private void ShowConfig_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ConfigWindow configWindow = new ConfigWindow();
            ConfigWindowViewModel viewModel = new ConfigWindowViewModel(Configuration.Instance.UseBrowser,
                                                                            Configuration.Instance.Browser1,
                                                                            Configuration.Instance.Browser2,
                                                                            Configuration.Instance.Browser3,
                                                                            Configuration.Instance.RasterSize,
                                                                            Configuration.Instance.ProgramCulture);
            configWindow.ViewModel = viewModel;
            bool? result = configWindow.ShowDialog();
            if (result == true)
            {
                if (configWindow.ViewModel.UseBrowser0)
                    Configuration.Instance.UseBrowser = 0;
                else if (configWindow.ViewModel.UseBrowser1)
                    Configuration.Instance.UseBrowser = 1;
                else if (configWindow.ViewModel.UseBrowser2)
                    Configuration.Instance.UseBrowser = 2;
                else if (configWindow.ViewModel.UseBrowser3)
                    Configuration.Instance.UseBrowser = 3;
                Configuration.Instance.Browser1 = configWindow.ViewModel.Browser1;
                Configuration.Instance.Browser2 = configWindow.ViewModel.Browser2;
                Configuration.Instance.Browser3 = configWindow.ViewModel.Browser3;
                Configuration.Instance.RasterSize = configWindow.ViewModel.RasterSize;
                Configuration.Instance.ProgramCulture = (A5Model.Classes.A5Culture.ProgramCultures)viewModel.CultureIndex;
            }
        }

        private void ShowConfig_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        private async void DeleteScene_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Check if full version and license valid, otherwise return an abort message 
            var proceed = await CheckAction();
            if (!proceed)
            {
                return;
            }

            using (new UndoBatch(MyUndoRoot.Instance, Animator.Properties.Resources.Szenelöschen, true))
            {
                // Switches to a neighbour scene first and numbers the pages again.
                await DeleteCurrentScene();
            }
        }

        private void DeleteScene_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = currentProject != null && currentProject.Scenes.Count > 1 && currentScene != null;
        }

        private async Task<bool> CheckAction()
        {
            if (Licensing.Instance.IsDemo() || Licensing.Instance.IsFree())
            {
                MessageBoxResult result = MessageBox.Show(Animator.Properties.Resources._Name + @": " + Animator.Properties.Resources.IsDemo + Environment.NewLine +
                                   Animator.Properties.Resources.SaveProject,
                                   Animator.Properties.Resources._Name, MessageBoxButton.YesNoCancel,
                                   MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    return false;
                }

                if (result == MessageBoxResult.No)
                {
                    return true;
                }

                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }
                return true;
            }

           // Vor allen Aktionen prüfen, ob die Lizenz weiterhin gültig ist
            bool isValid = await Task.Run(() =>
            {
                try
                {
                    lock (this)
                    {
                        return Licensing.Instance.LicenseKeyIsValid(false);
                    }
                }
                catch (ThreadAbortException)
                {
                    // Eine abgebrochene Prüfung gilt nicht als gültige Lizenz.
                    return false;
                }
                catch (WebException)
                {
                    // Ohne Verbindung kann die Lizenz nicht bestätigt werden; das gilt als ungültig.
                    return false;
                }
                catch (ApplicationException)
                {
                    // Eine fehlgeschlagene Prüfung gilt als ungültig.
                    return false;
                }
            });


            if (!isValid)
            {
                MessageBox.Show(Animator.Properties.Resources.DongleNotFoundLongText,
                                    Animator.Properties.Resources._Name,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                return false;
            }

            return true;
        }
    }
}
