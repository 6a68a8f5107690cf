/*
 * Builds an animator slideshow from the settings collected in a wizard window. Each slide becomes
 * one scene: a resized background image that scrolls back and forth behind a black foil, plus text
 * overlays that slide in and fade out one after another while the foil lightens. GetWindow creates
 * the window and its view model, and loads saved settings if any are given. The dialog or the
 * wizard-mode calls (DoNext, DoBack, DoOk) then drive the window. GetResult reads the view model
 * and the project set through Project, and chains the scenes so they loop. The Can*, Do*,
 * SetWizardMode and GetResult members dereference win, so GetWindow must run before them.
 */
namespace TemplateMovingBackground
{
    using A5Interfaces;
    using A5Model.Fenster;
    using Animator.Model;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.IO;
    using System.Windows.Media.Imaging; 
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Resources;
    using Animator.Classes;
    using System.Globalization;

    public class Template : ITemplate, ITemplate_2, ITemplate_3
    {
        Animator.Model.JavaScriptProject createdJavaScriptProject;
        Animator.Model.Project project;

        public string UniqueName
        {
            get
            {
                return "MovingBackground";
            }
        }

        /// <summary>
        /// Holds the same view model as win.ViewModel and is assigned in GetWindow. Save writes
        /// this reference, not win.ViewModel.
        /// </summary>
        WizardWindowViewModel viewModel;  // used if in normal templát mode


        /// <summary>
        /// Created on the first text measurement, then reused so later measurements load into the
        /// same view.
        /// </summary>
        Awesomium.Core.WebView webView;



        /// <summary>
        /// Measures rendered text by loading a small page with the text in a hidden, auto-sized
        /// div, then calling its script functions. Each function returns the div's client size plus
        /// 1 px. The width is then widened by 10 percent, for example a clientWidth of 199 gives
        /// 200 and then 220.
        /// </summary>
        private Size GetHtmlTextSize(string text, string fontName, double fontSize)
        {
            var html =
@"
<html>

<head>
<script type=""text/javascript"">
<!--
   function measureWidth(fontSize, fontName) {
		var test = document.getElementById(""Test"");
		test.style.fontSize = fontSize;
        test.style.fontFamily = fontName;
		var height = (test.clientHeight + 1) + ""px"";
		var width = (test.clientWidth + 1) + ""px"";
		return parseFloat(width);
   }
   function measureHeight(fontSize, fontName) {
		var test = document.getElementById(""Test"");
		test.style.fontSize = fontSize;
        test.style.fontFamily = fontName;
		var height = (test.clientHeight + 1) + ""px"";
		var width = (test.clientWidth + 1) + ""px"";
		return parseFloat(height);
   }
 // -->
</script>
</head>

<div id=""Test"" style=""position: absolute; visibility: hidden; height: auto; width: auto;"">LETEXT</div>

</html>";

            // The text goes into the markup unescaped, so any tags in it are parsed as HTML when
            // it is measured.
            html = html.Replace("LETEXT", text);


            if (webView == null)
                webView = Awesomium.Core.WebCore.CreateWebView(1000, 100);
           
            webView.LoadHTML(html);

            // Blocks the calling thread, pumping WebCore every 20 ms. The loop only ends once the
            // page has loaded and its DOM is ready, so the script functions exist before they are
            // called.
            while (webView.IsLoadingPage || !webView.IsDomReady)
            {
                Thread.Sleep(20);
                Awesomium.Core.WebCore.Update();
            }

            // Lets the font name sit inside a single-quoted script string, and a null name becomes
            // empty. Backslashes are doubled first; done later, this would also double the
            // backslashes added before quotes.
            var jsFontName = (fontName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            // Invariant culture keeps a dot as the decimal separator. A value like "12,5" would
            // otherwise become two script arguments.
            var widthValue = webView.ExecuteJavascriptWithResult("measureWidth(" + fontSize.ToString(CultureInfo.InvariantCulture) + ", '" + jsFontName + "')");
            var heightValue = webView.ExecuteJavascriptWithResult("measureHeight(" + fontSize.ToString(CultureInfo.InvariantCulture) + ", '" + jsFontName + "')");


            var retSize = new Size(widthValue.ToDouble() * 1.1, heightValue.ToDouble());
            return retSize;

        }

        /// <summary>
        /// Decodes an image from a pack URI and writes it as a PNG, overwriting any existing file.
        /// OnLoad caching decodes the whole image during EndInit, before it is encoded.
        /// </summary>
        private void SavePackImage(string packUri, string filename)
        {

            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = new Uri(packUri);
            img.EndInit();

            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(img));                        
            
            using (var fs = new FileStream(filename, FileMode.Create))           
                png.Save(fs);            
        }

        public object CreatedJavaScriptProject
        {
            get { return createdJavaScriptProject; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.DisplayName; }
        }

        public object Dummy1
        {
            get 
            {
                // Copies the embedded video to a fixed temp file and returns that file's absolute
                // URI. The setter ignores its value.
                Uri resourceUri = new Uri("pack://application:,,,/TemplateMovingBackground;component/Resources/TemplateMovingBackground.wmv");
                StreamResourceInfo resInfo = Application.GetResourceStream(resourceUri);

                var tempFileName = Path.Combine(Path.GetTempPath(), "TemplateMovingBackground.wmv");
                // An existing temp file is returned as is, so the resource is only written when
                // the file is missing.
                if (File.Exists(tempFileName))
                    return new Uri(tempFileName, UriKind.Absolute);

                using (System.IO.UnmanagedMemoryStream s = (System.IO.UnmanagedMemoryStream)resInfo.Stream)
                {
                    var l = s.Length;
                    var byteArr = new byte[l];
                    s.Read(byteArr, 0, (int)l);


                    FileStream fs = new FileStream(tempFileName, FileMode.Create);
                    fs.Write(byteArr, 0, (int)l);
                    fs.Flush();
                    fs.Close();
                }
                return new Uri(tempFileName, UriKind.Absolute); 
            }
            set {  }
        }

        /// <summary>
        /// Both return null and discard any assigned value.
        /// </summary>
        public object Dummy2 { get { return null; } set { } }
        public object Dummy3 { get { return null; } set { } }

        public string GroupName
        {
            get { return Properties.Resources.GroupName; }
        }

        public int GroupSortNum
        {
            get { return 100; }
        }

        public bool IsGeneratingFunctions
        {
            get { return false; }
        }

        public bool IsGeneratingScenes
        {
			get { return true; }
        }

        public object Project
        {
            get { return project; }
            // The "as" cast stores null for anything that is not an Animator project.
            set { project = value as Animator.Model.Project; }
        }

        public int SortNum
        {
            get { return 700; }
        }

        public int Version
        {
            get { return 1; }
        }

        public void CleanUp()
        {

        }

        public void Save(string filename)
        {
            var model = new DiskModel();
            // Writes the current wizard settings; GetWindow feeds its settings string back through
            // DiskModel.Load.
            model.Save(filename, viewModel);
        }

        // Wird nicht verwendet wenn die IsWizardMode Eigenschaft gesetzt ist
        public IEnumerable ShowTemplateDialog(string templateSettingsJson)
        {
            // Opens the dialog modally. The window sets an OK result only in its DoOk handler
            // while chrome is shown, so this returns the scenes on OK and null on cancel or close.
            this.GetWindow(templateSettingsJson);
            win.ShowDialog();
            if (win.Result != MessageBoxResult.OK)
                return null;
            else
                return GetResult();
        }

        public int ProductNr
        {
            get
            {
                return 100; // product number
            }
        }

        #region WizardView
        
		/// <summary>
		/// Decides whether the window shows its chrome and whether the view model's OK and cancel
		/// raise WizardFinish and WizardCancel.
		/// </summary>
		private bool isWizardMode = false;

        public event EventHandler WizardCancel;
        public event EventHandler WizardFinish;
        
        /// <summary>
        /// Previewing and saving are both allowed as soon as the slides step would let the wizard
        /// move on.
        /// </summary>
        public bool CanPreview()
        {
            return win.ViewModel.CanGotoNext_FromSlides();
        }

        public bool CanSave()
        {
            return win.ViewModel.CanGotoNext_FromSlides();
        }

        public bool CanBack()
        {
            return win.ViewModel.CanPrev;
        }

        public bool CanCancel()
        {
            return win.ViewModel.CanCancel;
        }

        public bool CanNext()
        {
            return win.ViewModel.CanNext;
        }

        /// <summary>
        /// Clears win, so the next GetWindow builds a new window and view model. It only loads
        /// settings again if a settings string is passed.
        /// </summary>
        public void DisposeWindow()
        {
            if (win != null)
            {
                win.Close();
                win = null;
            }
        }

        public void DoBack()
        {
            win.ViewModel.DoPrev();
        }

        public void DoCancel()
        {
            win.ViewModel.DoCancel();
        }

        public void DoNext()
        {
            win.ViewModel.DoNext();
        }

        /// <summary>
        /// Builds one scene per slide, in slide order, sized to the selected format. Overlay
        /// display durations set the scene's length and the speed of the background scroll. Needs
        /// Project to be set.
        /// </summary>
        public IEnumerable GetResult()
        {
            this.project.StageRect = new Rect(0, 0, this.win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width,
                                                    this.win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height);

            // zindex is not reset per slide. It keeps rising across scenes, so within a scene the
            // image is below the foil and the texts stack in creation order.
            var zindex = 1;
            var loops = 0;
            var retScenes = new List<Scene>();
            // ROOT TIMELINE
            foreach (var slide in this.win.ViewModel.SlideShow.Slides)
            {
                var scene = new Animator.Model.Scene();
                scene.Project = project;
                scene.SceneName = this.DisplayName + " " + loops;
                scene.AutoStart = true;
                scene.BackgroundColor = "#ffffff";

                var mainStoryboard = new Animator.Model.Storyboard();
                mainStoryboard.Project = project;
                mainStoryboard.IsMainStoryboard = true;
                mainStoryboard.Name = Properties.Resources.Hauptzeitleiste;
                mainStoryboard.Scene = scene;
                scene.Storyboards.Add(mainStoryboard);

                var size = A5Model.Helper.ImageHelper.GetImagePixelSize(slide.SourceFileName.OriginalString);
                // The resized copy goes to a unique temp name that keeps the original extension,
                // so slides never overwrite each other's copies.
                var sourceFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(slide.SourceFileName.OriginalString));


                // In landscape the width is bounded by the stage width and the height by 10000; in
                // portrait it is the reverse. The element still shows the original file; only the
                // copy's pixel size is used below.
                if (this.win.ViewModel.FormatChooserViewModel.IsLandscape)
                    A5Model.Helper.ImageHelper.CreateResizedImage_KeepFileFormat(slide.SourceFileName.OriginalString, sourceFilename, project.StageRect.Width, 10000, true);
                else
                    A5Model.Helper.ImageHelper.CreateResizedImage_KeepFileFormat(slide.SourceFileName.OriginalString, sourceFilename, 10000, project.StageRect.Height, true);

                var sizeResized = A5Model.Helper.ImageHelper.GetImagePixelSize(sourceFilename);


                var imgElement = new EImage();
                imgElement.BackgroundImagePath = slide.SourceFileName.OriginalString;
                imgElement.Name = Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString);
                imgElement.Left = 0;
                imgElement.Top = 0;

                imgElement.Width = sizeResized.Width;
                imgElement.Height = sizeResized.Height;
                imgElement.ZIndex = zindex++;
                scene.Elements.Add(imgElement);

                // The foil covers the whole stage in black at 0.9 opacity. Each overlay animates
                // it down to 0.3 while its text is shown.
                var foilElement = new EBox();
                foilElement.Name = "Foil";
                foilElement.Width = this.win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width;
                foilElement.Height = this.win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height;

                foilElement.Left = 0;
                foilElement.Top = 0;
                foilElement.BackgroundColor = "#000000";
                foilElement.FillStyle = FillStyles.Color;
                foilElement.Opacity = 0.9;
                foilElement.ZIndex = zindex++;

                if (!String.IsNullOrEmpty(slide.KlickURL))
                {
                    foilElement.OnMouseClick = EventTypes.GoToUrl;
                    var url = slide.KlickURL;
                    if (!url.Contains(":"))
                        url = "http://" + url;
                    foilElement.OnMouseClickParam = url;
                }

                scene.Elements.Add(foilElement);

                // A single opacity animation is shared by every overlay of this slide, so their
                // key frames add up on one timeline.
                var foilAnimation = AnimationHelper.GetOrCreateAnimation(mainStoryboard, foilElement, "Opacity");

                // Overlays run back to back: each starts where the previous one ended, so
                // durations of 3 s and 4 s give spans of 0–3 s and 3–7 s.
                var currentSlideTime = TimeSpan.Zero;
                foreach (var overlay in slide.Overlays)
                {

                    var measuredSize = GetHtmlTextSize(overlay.Text, overlay.Font, overlay.FontSize);
                    // The box gets twice the measured size, centred on the stage, so the centred
                    // inner markup has room to spare.
                    var estimatedSize = new Size(measuredSize.Width * 2, measuredSize.Height * 2);

                    var textElement = new ETextBox();
                    textElement.Name = overlay.Text;
                    textElement.InnerHtml = String.Format(@"
<div style=""width:100%; text-align:center; display: table; height: 100%; #position: relative; overflow: hidden;"">
    <div style=""#position: absolute; #top: 50%; display: table-cell; vertical-align: middle;"">
      <div style=""#position: relative; #top: -50%;"">
        {0}
      </div>
    </div>
  </div>", overlay.Text);

                    textElement.TextAlign = "center";

                    // Keeps everything after the first three characters, so a value such as
                    // "#FF112233" becomes "#112233".
                    textElement.TextColor = "#" + overlay.ForeColor.Substring(3);
                    textElement.FontFamily = overlay.Font;
                    textElement.FontSize = overlay.FontSize;
                    textElement.FillStyle = FillStyles.None;

                    textElement.Left = (project.StageRect.Width / 2) - (estimatedSize.Width / 2);
                    textElement.Top = (project.StageRect.Height / 2) - (estimatedSize.Height / 2);

                    textElement.Width = estimatedSize.Width;
                    textElement.Height = estimatedSize.Height;
                    textElement.ZIndex = zindex++;
                    textElement.Opacity = 0;


                    if (!String.IsNullOrEmpty(overlay.KlickURL))
                    {
                        textElement.OnMouseClick = EventTypes.GoToUrl;
                        var url = overlay.KlickURL;
                        if (!url.Contains("://"))
                            url = "http://" + url;
                        textElement.OnMouseClickParam = url;
                    }

                    scene.Elements.Add(textElement);


                    var textEnd = currentSlideTime + TimeSpan.FromSeconds(overlay.DisplayDuration);


                    var opacityAni = AnimationHelper.GetOrCreateAnimation(mainStoryboard, textElement, "Opacity");

                    // Opacity reaches 1 at 0.7 s into the span, holds, and drops to 0 at its end.
                    // For a 3 s span it fades in by 0.7 s and fades out from 2.3 s to 3 s.
                    var startkeyframe = AnimationHelper.GetOrCreateKeyFrame(opacityAni, currentSlideTime);
                    var smallopacitykeyframe = AnimationHelper.GetOrCreateKeyFrame(opacityAni, currentSlideTime + TimeSpan.FromSeconds(.7));
                    smallopacitykeyframe.KeyValue = 1.0;

                    var smallopacitykeyframe_end = AnimationHelper.GetOrCreateKeyFrame(opacityAni, textEnd - TimeSpan.FromSeconds(.7));
                    var endkeyframe = AnimationHelper.GetOrCreateKeyFrame(opacityAni, textEnd);
                    endkeyframe.KeyValue = 0.0;


                    if (this.win.ViewModel.FormatChooserViewModel.IsLandscape)
                    {

                        // Starts one box width off the left edge, overshoots the centred position
                        // by 30 px at 0.6 s, and settles on it at 0.7 s.
                        textElement.Left = -textElement.Width;
                        var leftAni = AnimationHelper.GetOrCreateAnimation(mainStoryboard, textElement, "Left");

                        var leftStartkeyframe = AnimationHelper.GetOrCreateKeyFrame(leftAni, currentSlideTime);
                        var leftOvershootkeyframe = AnimationHelper.GetOrCreateKeyFrame(leftAni, currentSlideTime + TimeSpan.FromSeconds(.6));
                        leftOvershootkeyframe.KeyValue = (project.StageRect.Width / 2) - (estimatedSize.Width / 2) + 30;

                        var leftEndkeyframe = AnimationHelper.GetOrCreateKeyFrame(leftAni, currentSlideTime + TimeSpan.FromSeconds(.7));
                        leftEndkeyframe.KeyValue = (project.StageRect.Width / 2) - (estimatedSize.Width / 2);
                    }
                    else
                    {


                        // The box is turned 90 degrees, so it is moved up by its width to start
                        // above the stage. It then overshoots downward by 30 px at 0.6 s and
                        // settles centred at 0.7 s.
                        textElement.Top = -textElement.Width;
                        textElement.DrehungZ = 90;
                        var topAni = AnimationHelper.GetOrCreateAnimation(mainStoryboard, textElement, "Top");
                        var topStartkeyframe = AnimationHelper.GetOrCreateKeyFrame(topAni, currentSlideTime);
                        var topOvershootkeyframe = AnimationHelper.GetOrCreateKeyFrame(topAni, currentSlideTime + TimeSpan.FromSeconds(.6));
                        topOvershootkeyframe.KeyValue = (project.StageRect.Height / 2) - (estimatedSize.Height / 2) + 30;
                        var topEndkeyframe = AnimationHelper.GetOrCreateKeyFrame(topAni, currentSlideTime + TimeSpan.FromSeconds(.7));
                        topEndkeyframe.KeyValue = (project.StageRect.Height / 2) - (estimatedSize.Height / 2);
                    }



                    // Mirrors the text fade: the foil lightens to 0.3 while the text fades in and
                    // returns to 0.9 as the text fades out.
                    var foilStartkeyframe = AnimationHelper.GetOrCreateKeyFrame(foilAnimation, currentSlideTime);
                    var foilsmallopacitykeyframe = AnimationHelper.GetOrCreateKeyFrame(foilAnimation, currentSlideTime + TimeSpan.FromSeconds(.7));
                    foilsmallopacitykeyframe.KeyValue = 0.3;

                    var foilsmallopacitykeyframe_end = AnimationHelper.GetOrCreateKeyFrame(foilAnimation, textEnd - TimeSpan.FromSeconds(.7));
                    var foilendkeyframe = AnimationHelper.GetOrCreateKeyFrame(foilAnimation, textEnd);
                    foilendkeyframe.KeyValue = 0.9;

                    currentSlideTime = textEnd;
                }


                // Background scroll speed in pixels per second, used only to choose how many
                // back-and-forth legs fit into the scene.
                var speed = 70.0;


                // The scene lasts as long as its overlays together, so a slide without overlays
                // has 0 s and gets no scroll animation.
                TimeSpan duration = currentSlideTime;

                var seconds = duration.TotalSeconds;
                var estimatedPixelsMove = seconds * speed;

                // By default the image scrolls horizontally, across its width beyond the stage.
                var scrollDistance = imgElement.Width - project.StageRect.Width;

                if (this.win.ViewModel.FormatChooserViewModel.IsLandscape)  // scroll vertical
                    scrollDistance = imgElement.Height - project.StageRect.Height;

                if (scrollDistance > 0 && seconds > 0)
                {
                    Animation keyframeAni;
                    if (this.win.ViewModel.FormatChooserViewModel.IsLandscape)  // scroll vertical
                        keyframeAni = AnimationHelper.GetOrCreateAnimation(mainStoryboard, imgElement, "Top");
                    else
                        keyframeAni = AnimationHelper.GetOrCreateAnimation(mainStoryboard, imgElement, "Left");

                    var frame0 = AnimationHelper.GetOrCreateKeyFrame(keyframeAni, TimeSpan.Zero);
                    // There is one key frame per leg, at least one, spaced evenly and rounded to
                    // 0.1 s. For 7 s and a 200 px distance, 490 / 200 rounds to 2, giving key
                    // frames at 3.5 s and 7 s.
                    var keyframesCount = Math.Max(1, (int)Math.Round(estimatedPixelsMove / scrollDistance));
                    var keyframeDist = Math.Round(seconds / keyframesCount, 1);
                    var mini = false;
                    for (var x = 1; x < keyframesCount + 1; x++)
                    {
                        var keyframe = AnimationHelper.GetOrCreateKeyFrame(keyframeAni, TimeSpan.FromSeconds(x * keyframeDist));
                        // Odd key frames move the image to its far end so its opposite edge lines
                        // up with the stage; even ones bring it back to 0.
                        if (mini)
                            keyframe.KeyValue = 0.0;
                        else
                        {
                            if (!this.win.ViewModel.FormatChooserViewModel.IsLandscape)
                                keyframe.KeyValue = -imgElement.Width + project.StageRect.Width;
                            else
                                keyframe.KeyValue = -imgElement.Height + project.StageRect.Height;
                        }
                        mini = !mini;
                    }
                }                

                retScenes.Add(scene);
                loops++;
            }

            // Each scene's end loads the next scene, and the last one loads the first, so the show
            // loops; a single scene reloads itself.
            for (var i = 0; i < retScenes.Count; i++)
            {
                if (i == retScenes.Count - 1)
                {
                    retScenes[i].OnAnimationFinished = EventTypes.LoadScene;
                    retScenes[i].OnAnimationFinishedParam = retScenes[0].IdExt;
                }
                else
                {
                    retScenes[i].OnAnimationFinished = EventTypes.LoadScene;
                    retScenes[i].OnAnimationFinishedParam = retScenes[i + 1].IdExt;
                }
            }
            return retScenes;

        }

        /// <summary>
        /// The window and view model are created only once. A settings string passed on later calls
        /// is ignored until DisposeWindow clears win.
        /// </summary>
        public Window GetWindow(string templateSettingsJson)
        {
            if (this.win == null)
            {
                this.win = new WizardWindow();
                this.viewModel = this.win.ViewModel = new WizardWindowViewModel();
                if (!string.IsNullOrEmpty(templateSettingsJson))
                {
                    var model = new DiskModel();
                    model.Load(templateSettingsJson, this.win.ViewModel);
                }
            }
            return win;
        }

        public bool GetWizardMode()
        {
            return isWizardMode;
		}

        /// <summary>
        /// Hides the chrome in wizard mode; in the window, OK then leaves the window open, so
        /// finishing is reported through WizardFinish. Leaving wizard mode keeps the handlers, but
        /// they check the flag.
        /// </summary>
        public void SetWizardMode(bool wizardMode)
        {
            this.isWizardMode = wizardMode;
            if (isWizardMode)
            {
                this.win.ViewModel.ShowChrome = false;
				// Removed first, so repeated calls keep a single handler.
				this.win.ViewModel.DoOk -= ViewModel_DoOk;
				this.win.ViewModel.DoOk += ViewModel_DoOk;
				this.win.ViewModel.DoCancelEvent -= ViewModel_DoCancel;
				this.win.ViewModel.DoCancelEvent += ViewModel_DoCancel;
            }
            else
            {
                this.win.ViewModel.ShowChrome = true;
            }
        }
        

        void ViewModel_DoOk(object sender, EventArgs e)
        {
            // Raised with a null sender and null arguments. Without this flag check, a handler
            // left attached after leaving wizard mode would still fire.
            if (isWizardMode)
            {                
                if (WizardFinish != null)
                    WizardFinish(null, null);
			}
		}

        void ViewModel_DoCancel(object sender, EventArgs e)
        {
            if (isWizardMode && WizardCancel != null)
                WizardCancel(null, null);
        }

        /// <summary>
        /// Groups a text box element with its final rectangle and the overlay it came from.
        /// </summary>
        public class OverlayElements
        {
            public ETextBox Element { get; set; }
            public Rect FinalRect { get; set; }
            public Overlay Overlay { get; set; }
        }

        /// <summary>
        /// Groups a slide's image elements with its overlay entries. The constructor starts the
        /// overlay list empty instead of null.
        /// </summary>
        class SlideElements
        {
            public EImage ImageElement;
            public EImage SpotOffElement;
            public EImage SpotOnElement;
            public SlideElements()
            {
                OverlayElements = new List<OverlayElements>();
            }
            public List<OverlayElements> OverlayElements { get; set; }
        }

        #endregion

        #region Animator Template

        WizardWindow win;
        public bool GIFExportEnabled { get { return true; } }

        /// <summary>
        /// Only casts the argument; an object that is not an Animator project throws
        /// InvalidCastException.
        /// </summary>
        public void GIFExportDoPrepare(object projectObj)
        {
            var project = (Animator.Model.Project)projectObj;


        }

        /// <summary>
        /// Picks the scene playing at a GIF time and that scene's first storyboard, using the same
        /// running durations GetGIFDuration adds up.
        /// </summary>
        public void GetStoryboardFor(object projectObj, TimeSpan gifTime, out object sceneObj, out object storyboardObj)
        {
            var project = (Animator.Model.Project)projectObj;
            sceneObj = null;
            storyboardObj = null;

            // The running bound adds scene i's duration before testing it. With 4 s and 6 s
            // scenes, times up to 4 s pick scene 0 and times up to 10 s pick scene 1; later times
            // fall through to the last scene. Needs at least one scene with a storyboard.
            var time_scene = TimeSpan.Zero;
            for (int i = 0; i < project.Scenes.Count; i++)
            {
                time_scene += project.Scenes[i].Storyboards[0].Duration;
                if (gifTime <= time_scene)
                {
                    sceneObj = project.Scenes[i];
                    storyboardObj = project.Scenes[i].Storyboards[0];
                    break;
                }
            }

            if (sceneObj == null)
            {
                sceneObj = project.Scenes[project.Scenes.Count - 1];
                storyboardObj = project.Scenes[project.Scenes.Count - 1].Storyboards[0];
            }
        }

        /// <summary>
        /// Adds up the first storyboard of each scene, matching the scene chain from GetResult; a
        /// project with no scenes gives zero.
        /// </summary>
        public TimeSpan GetGIFDuration(object projectObj)
        {
            var project = (Animator.Model.Project)projectObj;
            
            var ret = TimeSpan.Zero;
            for (int i = 0; i < project.Scenes.Count; i++)
            {
                ret += project.Scenes[i].Storyboards[0].Duration;
            }
            return ret;
        }

        public void ReActivateAfterCompleted()
        {
            
        }
        #endregion

    }
}
