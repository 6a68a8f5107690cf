/*
 * Turns drags, drops and click-to-place gestures on the design canvas into new scene elements or
 * applied effects. Element creation runs through TryResourcesAddElements, which reads the first
 * format of the dropped or attached data and asks the user for a file, video link or online image
 * when that format needs one. It then creates the element at the current mouse position inside one
 * undo batch and selects it. The button and canvas handlers share pressedButton,
 * pendingElementData and attachedElementData: a click on the pressed button attaches the pending
 * data to the cursor, and a later click or mouse-up places it. ElementsCanvas_Drop sends effect
 * descriptions and live animation sets to the current selection instead of creating elements.
 */
using A5Model.Classes;
using A5Model.Helper;
using A5Model.Model;
using Animator.Classes;
using Animator.Model;
using Animator.View;
using Animator.Windows;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Animator
{
    public partial class MainWindow
    {
        /// <summary>
        /// Returns true only when the end of the undo block is reached; it returns false when the
        /// event was already handled, when any dialog is cancelled, or when SVG code is not
        /// compatible. The click and mouse-up paths pass null for e, so every use of e is guarded.
        /// </summary>
        private async Task<bool> TryResourcesAddElements(DragEventArgs e)
        {
            // A drop handled by ElementView_Drop is marked handled here, so if it also reaches
            // ElementsCanvas_Drop no second element is added.
            if (e != null && e.Handled) { return false; }  // http://www.codeproject.com/Articles/37638/WPF-Drag-and-Drop-Enhancements
            if (e != null) { e.Handled = true; }

            // The data object comes from GetDropData for both a real drop and the null case used
            // by click-to-place.
            IDataObject d = GetDropData(e);
            this.attachedElementData = null;    // Verweis auf das "gezogene" Element
            this.Cursor = Cursors.Arrow;

            try
            {
                // Hit testing is switched back on for every element view before any early return
                // can happen.
                foreach (ElementView el in this.elementViews) { el.IsHitTestVisible = true; } // alle Elemente aktivieren

                // Only the first format is read; it picks the element type and may be rewritten
                // below.
                string format = d.GetFormats()[0];

                // Every change made while creating the element is grouped into one undo step;
                // early returns inside the block still dispose the batch.
                using (MonitoredUndo.UndoBatch undoBatch = new MonitoredUndo.UndoBatch(Model.MyUndoRoot.Instance, Properties.Resources.Elementhinzufügen, true))
                {
                    // The element is placed at the mouse position on the canvas, not at a position
                    // carried by the drop data.
                    Point p = Classes.MouseUtilities.GetMousePosition(this.designerCanvas);
                    // Prüfen, ob ein Element anderen Typs hinzugefügt werden soll
                    string path = "";
                    bool imageFromPixabay = false;
                    if (format == "Animator.Model.EVideo")
                    {
                        var chooseSource = new ChooseVideoSource();

                        if (chooseSource.ShowDialog() != true)
                            return false;
                        // A YouTube choice replaces the format, so the EYoutube branch further
                        // down handles it instead of the EVideo branch.
                        if (chooseSource.SelectedSource == ChooseVideoSource.SourceTypes.Youtube)
                        {// It's YouTube
                            path = chooseSource.DummyYoutube.VideoURL;
                            format = "Animator.Model.EYoutube";
                        }
                        else
                        {
                            // This is not a YouTube Video. Select your file manually.
                            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                            dlg.Filter = "WebVideo|*.ogg;*.ogv;*.mp4;";

                            if (dlg.ShowDialog() != true)
                                return false;

                            // Paths are lowercased so the extension checks below can compare
                            // against lowercase endings.
                            path = dlg.FileName.ToLower();
                        }
                    }
                    else if (format == "Animator.Model.Datei")
                    {
                        var file = (d.GetData(format) as Datei);

                        // A file from a resource list takes the element type of its list; a list
                        // type matching none of the three keeps the Datei format, which falls to
                        // the final else branch.
                        if (file.ParentList.FileType == DateiListe.ListType.Image)
                            format = "Animator.Model.EImage";
                        else if (file.ParentList.FileType == DateiListe.ListType.Video)
                            format = "Animator.Model.EVideo";
                        else if (file.ParentList.FileType == DateiListe.ListType.Sound)
                            format = "Animator.Model.ESound";

                        path = file.FullPath;

                        // Files with this ending get their real format detected, then are copied
                        // to the temp folder under that format's extension, overwriting any
                        // earlier copy, and the copy is used from here on.
                        if (Path.GetExtension(path) == Constants.ImageFileEnding)
                        {
                            // this image could be an SVG image, replace the file ending
                            // rename file -> !!! Scalable Vector Graphics have to be renamed for an unknown reason - maybe the Format cannot be read on the file extension
                            string filetype = ImageHelper.GetRealImageFormat(path);
                            string targetfile = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(path)) + filetype;

                            System.IO.File.Copy(path, targetfile, true);

                            path = targetfile;
                        }
                    }
                    else if (format == "Animator.Model.EImage" || format == "Animator.Model.ESVG")
                    {
                        var chooseSource = new ChooseImageSource();

                        if (chooseSource.ShowDialog() != true)
                            return false;

                        if (chooseSource.SelectedSource == ChooseImageSource.SourceTypes.Online)
                        {
                            Pixabay.ImageBrowser browser = new Pixabay.ImageBrowser();
                            // The same online browser is used for both formats; for ESVG it is
                            // switched to vector graphics.
                            browser.BrowseVectorGraphics = (format == "Animator.Model.ESVG");
                            if (browser.ShowDialog() != true)
                                return false;
                            path = browser.DownloadedImage.ToLower();

                            imageFromPixabay = true;
                        }
                        else
                        {
                            // This is not a Pixabay Image. Select your file manually.
                            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                            dlg.Filter = Animator.Properties.Resources.FileFilterBitmapOrVector;

                            if (dlg.ShowDialog() != true)
                                return false;

                            path = dlg.FileName.ToLower();
                        }
                    }
                    else if (format == "Animator.Model.ESound")
                    {
                        Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                        dlg.Filter = "Audio|*.mp3;*.wav;*.ogg;";

                        if (dlg.ShowDialog() != true)
                            return false;

                        path = dlg.FileName.ToLower();
                    }

                    // Stays null unless a preset element is found or one of the branches below
                    // creates one.
                    Model.Element nel = null;

                    // bei Video und Sound ein vorgegebenes Element ermitteln
                    if ((format == "Animator.Model.EVideo" || format == "Animator.Model.ESound"))
                        nel = this.GetPresetElement(p, format);

                    // For both image formats the file extension decides the element type: an .svg
                    // path becomes an ESVG, anything else an EImage.
                    if (format == "Animator.Model.EImage" || format == "Animator.Model.ESVG")
                    {
                        if (path.ToLower().EndsWith(".svg"))
                        {
                            string strSvgCode = File.ReadAllText(path);
                            var svgInfo = ESVG.GetSVGInfo(strSvgCode);
                            if (svgInfo.IsCompatible == false)
                            {
                                MessageWindow daLog = new MessageWindow(false, false, true, false, Constants.ProgramNameCommon, Properties.Resources.SVG_LOAD_ERROR);
                                daLog.ShowDialog();
                                return false;
                            }

                            nel = this.CreateElement("Animator.Model.ESVG", p);
                            ESVG svg = (ESVG)nel;
                            svg.Width = 200;
                            // Height keeps the SVG's aspect ratio at a fixed width of 200; with an
                            // aspect ratio of 1.6 the height is 200 / 1.6 = 125.
                            svg.Height = Math.Round(svg.Width / svgInfo.InitialAspectRatio);
                            svg.InnerHtml = svgInfo.CleanSVG;
                            // The element name gets a number from the count of project elements of
                            // the same type.
                            int num = this.currentProject.GetAllElementsByType(nel.GetType()).Count;
                            nel.Name = A5Model.Properties.Strings.ESVG + ' ' + num.ToString();
                        }
                        else
                        {
                            nel = this.CreateElement("Animator.Model.EImage", p);

                            // The image is registered as a project resource and the element stores
                            // the path that AddResource returns, not the source path.
                            string sPath = this.currentProject.AddResource(ProjectResource.Resourcetypes.Image, path);
                            nel.BackgroundImagePath = sPath;

                            // Images from the online browser get a numbered default name, local
                            // files keep their file name.
                            if (imageFromPixabay == true)
                            {
                                int num = this.currentProject.GetAllElementsByType(nel.GetType()).Count;
                                nel.Name = A5Model.Properties.Strings.EImage + ' ' + num.ToString();
                            }
                            else
                            {
                                nel.Name = System.IO.Path.GetFileNameWithoutExtension(path);
                            }

                            // aus Bilddatei tatsächliche Breite auslesen und nel.Width zuweisen 
                            BitmapImage bmp = new BitmapImage();
                            bmp.BeginInit();
                            bmp.UriSource = new Uri(path, UriKind.Absolute);
                            // OnLoad reads the whole file during EndInit, so the width and height
                            // below are known right away.
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            // https://stackoverflow.com/questions/41890338/how-do-i-make-bitmapimage-load-the-uri-at-runtime
                            bmp.EndInit();

                            // Width in device-independent units times DPI / 96 gives the pixel
                            // size; a 300-pixel image at 144 DPI has Width 200, and 200 × 1.5 =
                            // 300.
                            nel.Width = (int)Math.Round((bmp.DpiX / 96) * bmp.Width, 0);  // rounded to avoid values like .9999999 in Width/Height
                            nel.Height = (int)Math.Round((bmp.DpiY / 96) * bmp.Height, 0);

                            // https://stackoverflow.com/questions/7702860/how-to-release-an-image-that-is-being-used-by-a-bitmapimage-instance
                            bmp.UriSource = null;
                            // Dropping the URI and the reference lets the bitmap be released once
                            // the size is read.
                            bmp = null;
                        }

                        // The scene is redrawn at the time cursor's current time so the new image
                        // or SVG is shown.
                        await this.DisplayScene(myTimeCursor.CurrentTime);
                    }
                    else if (format == "Animator.Model.EVideo")
                    {
                        // im Fall eines Videoelements kann bereits ein vom Objekt vorgegebenes neues Element verwendet werden
                        if (nel == null)
                            // wenn es kein vorgegebenes neues Element gibt, muss jetzt eines erstellt und eingefügt werden
                            nel = this.CreateElement(format, p);

                        // im MyUndoRoot werden Videos in zwei Versionen abgespeichert; Pfad zum Video sichern
                        string file = this.currentProject.AddResource(ProjectResource.Resourcetypes.Video, path);
                        // The extension of the stored resource path picks the video property to
                        // fill; a path matching neither ending leaves both unset.
                        if (file.EndsWith(".ogg") | file.EndsWith(".ogv"))
                            ((EVideo)nel).FileOgg = file;
                        else if (file.EndsWith("mp4"))
                            ((EVideo)nel).FileMp4 = file;
                    }
                    else if (format == "Animator.Model.EYoutube")
                    {
                        // im Fall eines Videoelements kann bereits ein vom Objekt vorgegebenes neues Element verwendet werden
                        if (nel == null)
                            // wenn es kein vorgegebenes neues Element gibt, muss jetzt eines erstellt und eingefügt werden
                            nel = this.CreateElement(format, p);

                        // The video id is taken from the URL the user entered in the video source
                        // dialog.
                        var id = A5Model.Classes.YoutubeAPI.GetVideoIdFromURL(path);
                        // Tell YoutubeAPI to get the information for the Youtube video
                        var ratio = await A5Model.Classes.YoutubeAPI.GetVideoInfo(id);
                        // Height is width times the ratio returned for the video; with width 400
                        // and ratio 0.5625 the height is 225, and the element receives the ratio
                        // times 100, here 56.25.
                        nel.Height = nel.Width * ratio;
                        ((EYoutube)nel).InitVideoElementManually(path, id, ratio * 100);
                    }
                    else if (format == "Animator.Model.ESound")
                    {
                        // im Fall eines Audioelements kann bereits ein vom Objekt vorgegebenes neues Element verwendet werden
                        if (nel == null)
                            // wenn es kein vorgegebenes neues Element gibt, muss jetzt eines erstellt und eingefügt werden
                            nel = this.CreateElement(format, p);

                        // im MyUndoRoot werden Sounds in zwei Versionen abgespeichert; Pfad zum Sound sichern
                        string file = this.currentProject.AddResource(ProjectResource.Resourcetypes.Audio, path);
                        // Same as for video: the ending of the stored path picks ogg, mp3 or wav,
                        // and any other ending fills none of them.
                        if (file.EndsWith(".ogg") | file.EndsWith(".ogv"))
                            ((ESound)nel).FileOgg = file;
                        else if (file.EndsWith(".mp3"))
                            ((ESound)nel).FileMp3 = file;
                        else if (file.EndsWith(".wav"))
                            ((ESound)nel).FileWav = file;
                    }
                    else if (format == "Animator.Model.ESVG")
                    {
                        // already added in the image block above
                    }
                    else if (format == "Animator.Model.ESVGSymbol")
                    {
                        // Unterstützung von svg-Elementen aus der Library
                        SVGSymbol svgSymbol = (SVGSymbol)d.GetData("Animator.Model.ESVGSymbol");

                        // Library symbols carry their SVG code in the data object, so no file is
                        // read here.
                        string strSvgCode = svgSymbol.SVG;
                        var svgInfo = ESVG.GetSVGInfo(strSvgCode);
                        if (svgInfo.IsCompatible == false)
                        {
                            MessageWindow daLog = new MessageWindow(false, false, true, false, Constants.ProgramNameCommon, Properties.Resources.SVG_LOAD_ERROR);
                            daLog.ShowDialog();
                            return false;
                        }

                        // Unlike a plain SVG, the symbol keeps the cleaned SVG as a template and
                        // builds its inner HTML from its geometry data.
                        nel = this.CreateElement(format, p);

                        ESVGSymbol svgSym = (ESVGSymbol)nel;

                        svgSym.Width = 200;
                        svgSym.Height = Math.Round(svgSym.Width / svgInfo.InitialAspectRatio);
                        svgSym.SVGTemplate = svgInfo.CleanSVG;
                        svgSym.CreateInnerHtml(svgSym.GeometryData);

                        await this.DisplayScene(myTimeCursor.CurrentTime);
                    }
                    else
                    {// Zur Sicherheit neues Element erstellen, falls es nicht oben erstellt wurde
                        // Formats with no branch of their own, such as add-on formats, are created
                        // from the format string as it stands.
                        if (nel == null)
                            nel = this.CreateElement(format, p);
                    }

                    // Element auswählen
                    ElementView newview = this.FindElementView(nel.Id);
                    // The new element's view is found by id and selected, so the user can edit it
                    // at once.
                    this.designerCanvas.SelectionService.SelectItem(newview);
                }

                return true;
            }
            finally
            {
                // The finally block runs on every exit, including cancel returns and exceptions,
                // and clears the press and drag state so the next gesture starts fresh.
                if (e != null)
                {
                    e.Handled = true;
                    e.Data.SetData("");
                }
                this.pendingElementData = null;
                this.dragStartPosition = null;
                this.pressedButton = null;
            }
        }

        /// <summary>
        /// The popup is closed first; then a click either places an attached element or, on the
        /// button that was pressed, attaches the pending element to a 50 × 50 gold drag cursor.
        /// </summary>
        private async void AddElementButton_Click(object sender, RoutedEventArgs e)
        {
            this.elementsPopup.IsOpen = false;

            // No pressed button but attached data means the element chosen earlier is placed now,
            // at the mouse position.
            if (this.pressedButton == null && this.attachedElementData != null)
            {
                await this.TryResourcesAddElements(null);
            }
            else if (this.pressedButton == (Control)sender)
            {
                this.attachedElementData = this.pendingElementData;
                this.Cursor = this.CreateDragCursor(50, 50, Brushes.Gold, null, (Button)sender);
            }

            // The press state is cleared in every case so a later click does not reuse it.
            this.pressedButton = null;
            this.pendingElementData = null;
        }

        /// <summary>
        /// Releasing the mouse over the canvas places the element attached by an earlier button
        /// click.
        /// </summary>
        private async void ElementsCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.attachedElementData != null)
                await this.TryResourcesAddElements(null);
        }

        private async void ElementView_Drop(object sender, DragEventArgs e)
        {
            await this.TryResourcesAddElements(e);
        }

        /// <summary>
        /// No drag effect is offered; the drop is handled by applying an effect, applying a live
        /// animation set or adding an element.
        /// </summary>
        private async void ElementsCanvas_Drop(object data, DragEventArgs e)
        {
            IDataObject d = GetDropData(e);

            e.Effects = DragDropEffects.None;

            // Data without any format is ignored.
            if (d != null && d is DataObject && ((DataObject)d).GetFormats().Length > 0)
            {
                // Allgemeine Behandlung für alle DragControls

                if (d.GetDataPresent(typeof(EffectDescription).FullName))
                {
                    // EffectDescription
                    using (MonitoredUndo.UndoBatch undoBatch = new MonitoredUndo.UndoBatch(Model.MyUndoRoot.Instance, Properties.Resources.Effektanwenden, true))
                    {
                        EffectDescription effectDescription = (EffectDescription)d.GetData(typeof(EffectDescription));
                        // The effect is applied to the elements inside one undo batch, so it is
                        // undone as a single step.
                        this.ApplyEffectToElements(effectDescription);
                    }

                    e.Handled = true;
                }
                else if (d.GetDataPresent("Animator.Model.LiveAnimationSet"))
                {
                    // A live animation set dropped on the stage is applied to the selected elements.
                    LiveAnimationSet set = (LiveAnimationSet)d.GetData("Animator.Model.LiveAnimationSet");
                    using (MonitoredUndo.UndoBatch undoBatch = new MonitoredUndo.UndoBatch(Model.MyUndoRoot.Instance, Properties.Resources.LiveAnimationanwende, true))
                    {
                        // Only selected items that are element views receive the animation set;
                        // other selected items are skipped.
                        foreach (object item in this.designerCanvas.SelectionService.CurrentSelection)
                        {
                            if (item is ElementView)
                                DoApplyLiveAnimationSet(this.currentStoryboard, (ElementView)item, set);
                        }
                    }

                    e.Handled = true;
                }
                else if (((DataObject)d).GetFormats()[0].StartsWith("Animator.Model."))
                {
                    // Hinzufügen eines neuen Elements
                    await this.TryResourcesAddElements(e);
                }
                else if (((DataObject)d).GetFormats()[0].StartsWith("AddOn"))
                {   // Elemente aus einem Addon hinzufügen
                    await this.TryResourcesAddElements(e);
                }
            }
        }

        private async void ScenesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Scene sc = scenesList.SelectedItem as Scene;
            // A selection that is not a Scene, such as a cleared selection, does not switch
            // scenes.
            if (sc != null)
                await this.SwitchScenes(sc);
        }
    }
}
