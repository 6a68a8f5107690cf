/*
 * Turns the wizard's input into an animator scene: a background image stretched to the stage, plus
 * overlays per slide, text or image, that slide in from the stage edges, hold, then fade out.
 * GetWindow creates the wizard window and its view model, optionally loading saved settings.
 * GetResult then reads that view model to build the scene. Layout measures text in an offscreen
 * web view, centres each slide's overlays as a row or column, and places each one off-stage on an
 * edge that rotates from one overlay to the next. Most public members forward to the window's view
 * model, so GetWindow must have run before them.
 */
namespace TemplateOverlays
{
    using A5Interfaces;
    using Animator;
    using Animator.Classes;
    using Animator.Model;
    using Awesomium.Core;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using Size = System.Windows.Size;

    /// <summary>
    /// One instance keeps a single wizard window and view model, which are reused across calls
    /// until DisposeWindow clears the window.
    /// </summary>
    public class Template : ITemplate, ITemplate_2, ITemplate_3
    {
        /// <summary>
        /// The declaration order matters: GetStartOverlayPositions moves to the next direction by
        /// incrementing the value and wraps from FromBottom back to FromLeft, so reordering changes
        /// the rotation.
        /// </summary>
        public enum SlideDirections
        {
            FromLeft,
            FromTop,
            FromRight,
            FromBottom
        }

        private class StripeInfo
        {
            public string FileName
            {
                get;
                set;
            }

            public Size Size
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Set through the Project property with an 'as' cast, so an object of another type leaves
        /// this null; GetResult writes StageRect into it.
        /// </summary>
        private Project project;
        /// <summary>
        /// Always the same instance as win.ViewModel, assigned in GetWindow; Save serializes it.
        /// </summary>
        private WizardWindowViewModel viewModel;
        /// <summary>
        /// Created lazily by GetResult at 1000x100 and used only by GetHtmlTextSize to measure
        /// rendered text.
        /// </summary>
        private WebView webView;
        private WizardWindow win;
        /// <summary>
        /// Replaced with a new list at the start of each GetResult call, so CleanUp sees only the
        /// files of the latest build.
        /// </summary>
        private List<string> tempFiles;
        private bool isWizardMode = false;

        public string UniqueName
        {
            get
            {
                return "Overlays";
            }
        }

        private void CreateOverlays(Scene scene, Storyboard sb, Slide slide, IEnumerable<Overlay> overlays, ref int zIndex, ref TimeSpan slideStart, WizardWindowViewModel viewModel)
        {
            double totalHeight = 0;
            double spaceBetween = 4;

            var elements = new List<Element>();

            var heights = new Dictionary<Element, double>();

            foreach (var overlay in overlays)
            {
                var size = this.GetHtmlTextSize(overlay.Text, overlay.Font, overlay.FontSize);

                var textbox = new ETextBox();
                textbox.Name = overlay.Text;
                textbox.ZIndex = zIndex++;
                textbox.InnerHtml = overlay.Text;
                textbox.FillStyle = FillStyles.None;
                textbox.TextColor = overlay.ForeColor;
                textbox.Width = size.Width + overlay.FontSize;
                textbox.TextAlign = "center";
                textbox.Height = size.Height + 2;
                textbox.FontFamily = overlay.Font;
                textbox.FontSize = overlay.FontSize;
                textbox.LineHeight = 1.5;

                totalHeight += spaceBetween + textbox.Height;
                heights.Add(textbox, overlay.AniDurationIn / 10.0);
                elements.Add(textbox);

            }
        }

        private string CreateSlideImage(Uri source, Size size)
        {
            System.Drawing.Image image = System.Drawing.Image.FromFile(source.OriginalString);
            Image bmp = new Bitmap((int)size.Width, (int)size.Height);

            using (var g = Graphics.FromImage(bmp))
            {
                g.DrawImage(image, 0, 0, bmp.Width, bmp.Height);
            }

            var fileName = Path.GetTempPath() + Guid.NewGuid().ToString();

            bmp.Save(fileName);

            return fileName;
        }

        /// <summary>
        /// Measures each overlay, then lays the slide's overlays out as one row in landscape format
        /// or one column otherwise, with the group centred on the stage. The list must not be empty
        /// because the gap uses overlays[0]; GetResult skips empty slides. Example, landscape
        /// 800x600 stage, overlays 100x30 and 200x40, Margin.Right 5: totalWidth = 300 + 1*5*2 =
        /// 310 and the row height is 40, so the group starts at X 245, Y 280. The first overlay
        /// goes to (245, 285) and the second to (355, 280).
        /// </summary>
        private Dictionary<Overlay, System.Windows.Rect> GetFinalOverlayPositions(ObservableCollection<Overlay> overlays, FormatChooserViewModel formatViewModel)
        {
            var overlayPositions = new Dictionary<Overlay, System.Windows.Rect>();

            foreach (var overlay in overlays)
            {
                Rect rc = new Rect();

                // Image overlays take the pixel size of their file. Text gets its measured size
                // plus one font size of width and 2 px of height, matching the box GetResult later
                // builds from these rects.
                if (overlay.IsImage)
                    rc.Size = A5Model.Helper.ImageHelper.GetImagePixelSize(overlay.ImageSource.OriginalString);
                else
                {
                    var size = GetHtmlTextSize(overlay.Text, overlay.Font, overlay.FontSize);
                    rc.Size = new Size(size.Width + overlay.FontSize, size.Height + 2);
                }

                overlayPositions.Add(overlay, rc);
            }

            Rect total;

            if (formatViewModel.IsLandscape)
            {
                // The cross-axis extent starts at 10, so the group is never thinner than 10 px
                // even if every overlay is smaller.
                double max = 10, totalWidth = 0;

                foreach (var overlay in overlays)
                {
                    if (overlayPositions[overlay].Height > max)
                        max = overlayPositions[overlay].Height;

                    totalWidth += overlayPositions[overlay].Width;
                }

                // There are Count - 1 gaps between n overlays, each twice the margin wide, so the
                // spacing sits symmetrically around each gap.
                totalWidth += (overlays.Count - 1) * overlays[0].Margin.Right * 2;

                total = new Rect(formatViewModel.SelectedFormat.Size.Width / 2 - totalWidth / 2, formatViewModel.SelectedFormat.Size.Height / 2 - max / 2, totalWidth, max);
            }
            else
            {
                var max = 10.0;
                var totalHeight = 0.0;

                foreach (var overlay in overlays)
                {
                    if (overlayPositions[overlay].Width > max)
                        max = overlayPositions[overlay].Width;

                    totalHeight += overlayPositions[overlay].Height;
                }

                totalHeight += (overlays.Count - 1) * overlays[0].Margin.Bottom * 2;

                total = new Rect(formatViewModel.SelectedFormat.Size.Width / 2 - max / 2, formatViewModel.SelectedFormat.Size.Height / 2 - totalHeight / 2, max, totalHeight);
            }

            // Rect is a value type, so each pos is a copy and has to be written back into the
            // dictionary for the change to stick.
            if (formatViewModel.IsLandscape)
            {
                var x = total.X;

                foreach (var overlay in overlays)
                {
                    var pos = overlayPositions[overlay];

                    pos.X = x;

                    x += pos.Width + overlay.Margin.Right * 2;

                    // Each overlay is centred on the row's midline, so shorter items line up
                    // vertically with the tallest.
                    pos.Y = total.Top + total.Height / 2 - pos.Height / 2;

                    overlayPositions[overlay] = pos;
                }
            }
            else
            {
                var y = total.Y;

                foreach (var overlay in overlays)
                {
                    var pos = overlayPositions[overlay];

                    pos.Y = y;

                    y += pos.Height + overlay.Margin.Bottom * 2;

                    // Each overlay is centred horizontally within the column width set by the
                    // widest item.
                    pos.X = total.Left + total.Width / 2 - pos.Width / 2;

                    overlayPositions[overlay] = pos;
                }
            }

            return overlayPositions;
        }

        /// <summary>
        /// Measures how large the text renders in the given font. The HTML is loaded into the
        /// shared web view, the message loop is pumped until the DOM is ready, and then two script
        /// calls read the hidden div's client width and height, each plus 1. The width is widened
        /// by 10 percent, so a measured 100 becomes 110.
        /// </summary>
        private Size GetHtmlTextSize(string text, string fontName, double fontSize)
        {
            var html = @"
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

            // The text goes in as raw HTML, the same way GetResult uses it as InnerHtml, so markup
            // in an overlay affects both the measurement and the display.
            html = html.Replace("LETEXT", text);

            this.webView.LoadHTML(html);

            // Blocks the calling thread, polling every 20 ms. WebCore.Update lets the page load
            // progress, and the loop continues while loading is still under way or the DOM is not
            // ready.
            while (this.webView.IsLoadingPage || !this.webView.IsDomReady)
            {
                Thread.Sleep(20);
                WebCore.Update();
            }

            // The invariant culture keeps the decimal point as '.', so 12.5 reaches the script as
            // one number and not as the two arguments "12,5" would produce.
            var value = this.webView.ExecuteJavascriptWithResult("measureWidth(" + fontSize.ToString(CultureInfo.InvariantCulture) + ", '" + fontName + "')");
            var value2 = this.webView.ExecuteJavascriptWithResult("measureHeight(" + fontSize.ToString(CultureInfo.InvariantCulture) + ", '" + fontName + "')");

            var size = new Size(value.ToDouble() * 1.1, value2.ToDouble());

            return size;
        }

        /// <summary>
        /// For each overlay, builds a rectangle just outside one stage edge, with the same size and
        /// the same cross coordinate as its final rectangle. FromLeft puts the right edge at 0, and
        /// FromRight starts at the stage width. slideDir is passed by ref and advanced after every
        /// overlay, so the rotation continues across slides. Three overlays starting at FromLeft
        /// enter from the left, top and right, and the next slide begins with FromBottom.
        /// </summary>
        private Dictionary<Overlay, System.Windows.Rect> GetStartOverlayPositions(ObservableCollection<Overlay> overlays, FormatChooserViewModel formatChooserViewModel, ref SlideDirections slideDir, Dictionary<Overlay, System.Windows.Rect> finalPositions)
        {
            var startPositions = new Dictionary<Overlay, System.Windows.Rect>();

            foreach (var overlay in overlays)
            {
                var finalPos = finalPositions[overlay];
                var startPos = new System.Windows.Rect();

                switch (slideDir)
                {
                    case SlideDirections.FromLeft:
                        startPos = new System.Windows.Rect(-finalPos.Width, finalPos.Top, finalPos.Width, finalPos.Height);
                        break;
                    case SlideDirections.FromTop:
                        startPos = new System.Windows.Rect(finalPos.Left, -finalPos.Height, finalPos.Width, finalPos.Height);
                        break;
                    case SlideDirections.FromRight:
                        startPos = new System.Windows.Rect(formatChooserViewModel.SelectedFormat.Size.Width, finalPos.Top, finalPos.Width, finalPos.Height);
                        break;
                    case SlideDirections.FromBottom:
                        startPos = new System.Windows.Rect(finalPos.Left, formatChooserViewModel.SelectedFormat.Size.Height, finalPos.Width, finalPos.Height);
                        break;
                    default:
                        break;
                }

                startPositions.Add(overlay, startPos);

                if (slideDir == SlideDirections.FromBottom)
                    slideDir = SlideDirections.FromLeft;
                else
                    slideDir++;
            }

            return startPositions;
        }

        public object CreatedJavaScriptProject
        {
            get { return null; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.DisplayName; }
        }

        /// <summary>
        /// Copies the embedded video resource into the temp folder and returns its absolute file
        /// URI. If the file already exists, it is reused without being read again. The setter
        /// ignores its value.
        /// </summary>
        public object Dummy1
        {
            get
            {
                var uri = new Uri("pack://application:,,,/TemplateOverlays;component/Resources/TemplateOverlays.wmv");
                var streamResources = System.Windows.Application.GetResourceStream(uri);

                var file = System.IO.Path.Combine(Path.GetTempPath(), "TemplateOverlays.wmv");

                if (File.Exists(file))
                    return new Uri(file, UriKind.Absolute);

                // The whole resource is read in one call into a buffer sized from the stream
                // length and written to the temp file, which is created or overwritten.
                using (var fromStream = (System.IO.UnmanagedMemoryStream)streamResources.Stream)
                {
                    var length = fromStream.Length;
                    var bytes = new byte[length];

                    fromStream.Read(bytes, 0, (int)length);

                    FileStream toStream = new FileStream(file, System.IO.FileMode.Create);

                    toStream.Write(bytes, 0, (int)length);
                    toStream.Flush();
                    toStream.Close();
                }

                return new Uri(file, UriKind.Absolute);
            }
            set { }
        }

        public object Dummy2
        {
            get
            {
                return null;
            }
            set { }
        }

        public object Dummy3
        {
            get
            {
                return null;
            }
            set { }
        }

        public string GroupName
        {
            get { return Properties.Resources.GroupName; }
        }

        /// <summary>
        /// GroupSortNum and SortNum are fixed ordering values that this template reports to its
        /// host.
        /// </summary>
        public int GroupSortNum
        {
            get { return 200; }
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
            get
            {
                return this.project;
            }
            set
            {
                this.project = value as Project;
            }
        }

        public int SortNum
        {
            get { return 200; }
        }

        public int Version
        {
            get { return 1; }
        }

        /// <summary>
        /// Deletes the temp files recorded by the most recent GetResult and skips any that no
        /// longer exist.
        /// </summary>
        public void CleanUp()
        {
            foreach (var item in this.tempFiles)
            {
                if (File.Exists(item))
                    File.Delete(item);
            }
        }

        /// <summary>
        /// Persists the current wizard settings held in viewModel through DiskModel.
        /// </summary>
        public void Save(string filename)
        {
            var diskModel = new DiskModel();

            diskModel.Save(filename, this.viewModel);
        }

        /// <summary>
        /// Shows the wizard modally. It returns null unless the window's result is OK; otherwise it
        /// builds the scenes with GetResult.
        /// </summary>
        public IEnumerable ShowTemplateDialog(string templateSettingsJson)
        {
            this.GetWindow(templateSettingsJson);

            this.win.ShowDialog();

            if (win.Result != System.Windows.MessageBoxResult.OK)
                return null;

            return GetResult();
        }

        public int ProductNr
        {
            get { return 101; }
        }

        public event EventHandler WizardCancel;
        public event EventHandler WizardFinish;

        /// <summary>
        /// Preview and save share the same check that the slides page allows moving on.
        /// </summary>
        public bool CanPreview()
        {
            return win.ViewModel.CanGotoNext_FromSlides();
        }

        public bool CanSave()
        {
            return this.win.ViewModel.CanGotoNext_FromSlides();
        }

        public bool CanBack()
        {
            return this.win.ViewModel.CanPrev;
        }

        public bool CanCancel()
        {
            return this.win.ViewModel.CanCancel;
        }

        public bool CanNext()
        {
            return this.win.ViewModel.CanNext;
        }

        /// <summary>
        /// Clearing win means the next GetWindow builds a fresh window and view model, and that
        /// call's settings JSON is loaded again.
        /// </summary>
        public void DisposeWindow()
        {
            if (this.win != null)
            {
                this.win.Close();
                this.win = null;
            }
        }

        public void DoBack()
        {
            this.win.ViewModel.DoPrev();
        }

        public void DoCancel()
        {
            this.win.ViewModel.DoCancel();
        }

        public void DoNext()
        {
            this.win.ViewModel.DoNext();
        }

        /// <summary>
        /// Builds one scene with one main storyboard from the wizard state. Each non-empty slide
        /// adds its overlays one after another, each sliding from its start to its final position.
        /// Then comes a hold, and then the overlays fade out one by one. Example with two overlays
        /// of AniDurationIn 10 and 20, DisplayDuration 30, starting at 0: A slides 0–1 s, B 1–3 s,
        /// hold until 6 s, A fades 6–7 s, B fades 7–9 s, and the next slide starts at 9 s. Requires
        /// win and project to be set.
        /// </summary>
        public IEnumerable GetResult()
        {
            if (this.webView == null)
            {
                this.webView = WebCore.CreateWebView(1000, 100);
            }

            this.tempFiles = new List<string>();

            #region Build animator model

            var scene = new Scene();
            scene.SceneName = DisplayName;
            scene.AutoStart = true;
            // When the animation finishes, the scene loads the scene identified by its own IdExt,
            // so playback starts again.
            scene.OnAnimationFinished = EventTypes.LoadScene;
            scene.OnAnimationFinishedParam = scene.IdExt;
            scene.BackgroundColor = "#ffffff";

            // The stage takes the selected format's size. StageRect width is read below for the
            // background image, so it must be set first.
            this.project.StageRect = new System.Windows.Rect(0, 0, this.win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width, this.win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height);

            var sb = new Storyboard();
            sb.Project = project;
            sb.IsMainStoryboard = true;
            sb.Name = Properties.Resources.Hauptzeitleiste;
            sb.Scene = scene;
            scene.Storyboards.Add(sb);

            var zIndex = 1;
            var slideStart = TimeSpan.Zero;

            var image = new EImage();
            // The temp file name uses the new element's id plus the source extension, so repeated
            // builds do not overwrite each other's files.
            var mediaFile = Path.Combine(Path.GetTempPath(), image.Id + Path.GetExtension(this.win.ViewModel.SlideShow.SourceFileName.OriginalString));

            var size = A5Model.Helper.ImageHelper.CreateResizedImagStretch_KeepFileFormat(this.win.ViewModel.SlideShow.SourceFileName.OriginalString, mediaFile, project.StageRect.Width, this.win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height, true);

            this.tempFiles.Add(mediaFile);

            image.BackgroundImagePath = mediaFile;
            image.Name = Path.GetFileNameWithoutExtension(this.win.ViewModel.SlideShow.SourceFileName.OriginalString);
            image.Left = 0;
            image.Top = 0;
            image.Width = project.StageRect.Width;
            image.Height = this.win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height;
            image.ZIndex = zIndex++;

            if (!string.IsNullOrEmpty(this.win.ViewModel.SlideShow.KlickURL))
            {
                image.OnMouseClick = EventTypes.GoToUrl;
                var url = this.win.ViewModel.SlideShow.KlickURL;
                if (!url.Contains(":"))
                    url = "http://" + url;
                image.OnMouseClickParam = url;
            }

            scene.Elements.Add(image);

            // Declared outside the slide loop, so the edge rotation continues from where the
            // previous slide stopped.
            var slideDir = SlideDirections.FromLeft;

            foreach (var slide in this.win.ViewModel.SlideShow.Slides)
            {
                // Slides without overlays add no time, and skipping them also keeps the layout
                // code from reading overlays[0] of an empty list.
                if (slide.Overlays.Count == 0)
                    continue;

                var finalPositions = GetFinalOverlayPositions(slide.Overlays, this.win.ViewModel.FormatChooserViewModel);
                var startPositions = GetStartOverlayPositions(slide.Overlays, this.win.ViewModel.FormatChooserViewModel, ref slideDir, finalPositions);

                // Each slide's timeline begins where the previous slide's last fade-out ended.
                var time = slideStart;

                var elements = new Dictionary<Overlay, Element>();

                foreach (var overlay in slide.Overlays)
                {
                    var start = startPositions[overlay];
                    var final = finalPositions[overlay];

                    Element element;

                    if (overlay.IsText)
                    {
                        element = new ETextBox();
                        element.Name = overlay.Text;
                        element.InnerHtml = overlay.Text;
                        element.FillStyle = FillStyles.None;
                    }
                    else
                    {
                        element = new EImage();
                        element.Name = Path.GetFileNameWithoutExtension(overlay.ImageSource.OriginalString);
                        element.FillStyle = FillStyles.Image;
                        element.BackgroundImagePath = overlay.ImageSource.OriginalString;
                    }

                    element.ZIndex = zIndex++;
                    // Start and final rects share the same size, so the element's size is fixed
                    // and only Left and Top are animated.
                    element.Width = start.Width;
                    element.TextAlign = "center";
                    // Drops the first three characters of ForeColor and prefixes '#', so
                    // "#FF112233" becomes "#112233". Image overlays pass through here too, so
                    // their ForeColor must also hold at least three characters.
                    element.TextColor = "#" + overlay.ForeColor.Substring(3);
                    element.Height = start.Height;
                    element.Left = start.Left;
                    element.Top = start.Top;
                    element.FontFamily = overlay.Font;
                    element.FontSize = overlay.FontSize;
                    element.LineHeight = 1.5;

                    if (!string.IsNullOrEmpty(overlay.KlickURL))
                    {
                        element.OnMouseClick = EventTypes.GoToUrl;
                        var url = overlay.KlickURL;
                        if (!url.Contains("://"))
                            url = "http://" + url;
                        element.OnMouseClickParam = url;
                    }

                    scene.Elements.Add(element);

                    // Each overlay gets two animations, one for Left and one for Top, both on the
                    // main storyboard.
                    var xAni = new Animation();
                    xAni.Element = element;
                    xAni.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
                    xAni.Storyboard = sb;

                    sb.Animations.Add(xAni);

                    var yAni = new Animation();
                    yAni.Element = element;
                    yAni.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
                    yAni.Storyboard = sb;

                    sb.Animations.Add(yAni);

                    // The first key frames sit at the overlay's entry time with a null value,
                    // while the element's Left and Top already hold the off-stage start position.
                    var kfx = new KeyFrame();
                    kfx.KeyTime = time;
                    kfx.Animation = xAni;
                    kfx.KeyValue = null;
                    kfx.TimingFunction = new EasingItem("Ease In/Out", Animator.Model.Easing.EasingType.EaseInOut);
                    xAni.KeyFrames.Add(kfx);
                    AnimationHelper.AdjustPrevNextKeys(kfx, xAni);

                    var kfy = new KeyFrame();
                    kfy.KeyTime = time;
                    kfy.Animation = yAni;
                    kfy.KeyValue = null;
                    kfy.TimingFunction = new EasingItem("Ease In/Out", Animator.Model.Easing.EasingType.EaseInOut);
                    yAni.KeyFrames.Add(kfy);
                    AnimationHelper.AdjustPrevNextKeys(kfy, yAni);

                    // AniDurationIn is in tenths of a second, so 15 means 1.5 s. Since time keeps
                    // advancing, each overlay starts moving only when the previous one has
                    // arrived.
                    time += TimeSpan.FromSeconds(overlay.AniDurationIn / 10.0);

                    var kfdx = new KeyFrame();
                    kfdx.KeyTime = time;
                    kfdx.Animation = xAni;
                    kfdx.KeyValue = final.Left;
                    kfdx.TimingFunction = new EasingItem("Ease In/Out", Animator.Model.Easing.EasingType.EaseInOut);
                    xAni.KeyFrames.Add(kfdx);
                    AnimationHelper.AdjustPrevNextKeys(kfdx, xAni);

                    var kfdy = new KeyFrame();
                    kfdy.KeyTime = time;
                    kfdy.Animation = yAni;
                    kfdy.KeyValue = final.Top;
                    kfdy.TimingFunction = new EasingItem("Ease In/Out", Animator.Model.Easing.EasingType.EaseInOut);
                    yAni.KeyFrames.Add(kfdy);
                    AnimationHelper.AdjustPrevNextKeys(kfdy, yAni);

                    elements.Add(overlay, element);
                }

                // DisplayDuration is also in tenths; after the last overlay arrives, all of them
                // stay visible for that long.
                time += TimeSpan.FromSeconds(slide.DisplayDuration / 10.0);

                // The fade-outs are sequential as well, and each lasts that overlay's
                // AniDurationIn, going from opacity 1 to 0.
                foreach (var overlay in slide.Overlays)
                {
                    var element = elements[overlay];

                    var opacityAni = new Animation();
                    opacityAni.Element = element;
                    opacityAni.Property = AnimatableProperties.Instance.GetPropertyByName("Opacity");
                    opacityAni.Storyboard = sb;

                    sb.Animations.Add(opacityAni);

                    var kfoin = new KeyFrame();
                    kfoin.KeyTime = time;
                    kfoin.Animation = opacityAni;
                    kfoin.KeyValue = 1.0;
                    kfoin.TimingFunction = new EasingItem("Ease In/Out", Animator.Model.Easing.EasingType.EaseInOut);
                    opacityAni.KeyFrames.Add(kfoin);
                    AnimationHelper.AdjustPrevNextKeys(kfoin, opacityAni);

                    time += TimeSpan.FromSeconds(overlay.AniDurationIn / 10.0);

                    var kfoout = new KeyFrame();
                    kfoout.KeyTime = time;
                    kfoout.Animation = opacityAni;
                    kfoout.KeyValue = 0.0;
                    kfoout.TimingFunction = new EasingItem("Ease In/Out", Animator.Model.Easing.EasingType.EaseInOut);
                    opacityAni.KeyFrames.Add(kfoout);
                    AnimationHelper.AdjustPrevNextKeys(kfoout, opacityAni);
                }

                // Passes the end of this slide's last fade-out on as the start of the next slide.
                slideStart = time;
            }

            var scenes = new List<Scene>();
            scenes.Add(scene);

            return scenes;

            #endregion
        }

        /// <summary>
        /// Creates the window and its view model only on the first call, or the first call after
        /// DisposeWindow. The settings JSON is applied only then, and later calls ignore the
        /// argument.
        /// </summary>
        public Window GetWindow(string templateSettingsJson)
        {
            if (this.win == null)
            {
                this.win = new WizardWindow();
                this.viewModel = this.win.ViewModel = new WizardWindowViewModel();

                if (!string.IsNullOrEmpty(templateSettingsJson))
                {
                    var diskModel = new DiskModel();

                    diskModel.Load(templateSettingsJson, this.win.ViewModel);
                }
            }

            return this.win;
        }

        public bool GetWizardMode()
        {
            return this.isWizardMode;
        }

        /// <summary>
        /// Requires the window to exist. The window chrome is hidden in wizard mode. Unsubscribing
        /// before subscribing keeps exactly one handler attached even if this is called repeatedly.
        /// Turning the mode off leaves the handlers attached, but they check isWizardMode before
        /// raising anything.
        /// </summary>
        public void SetWizardMode(bool wizardMode)
        {
            this.isWizardMode = wizardMode;
            this.win.ViewModel.ShowChrome = !this.isWizardMode;

            if (this.isWizardMode)
            {
                this.win.ViewModel.DoOk -= ViewModel_DoOk;
                this.win.ViewModel.DoOk += ViewModel_DoOk;
                this.win.ViewModel.DoCancelEvent -= ViewModel_DoCancel;
                this.win.ViewModel.DoCancelEvent += ViewModel_DoCancel;
            }
        }

        /// <summary>
        /// Forwards the view model's cancel to WizardCancel only in wizard mode, with a null sender
        /// and null args.
        /// </summary>
        private void ViewModel_DoCancel(object sender, EventArgs e)
        {
            if (this.isWizardMode && WizardCancel != null)
                WizardCancel(null, null);
        }

        /// <summary>
        /// Forwards the view model's OK to WizardFinish only in wizard mode, with a null sender and
        /// null args.
        /// </summary>
        private void ViewModel_DoOk(object sender, EventArgs e)
        {
            if (this.isWizardMode)
            {
                if (WizardFinish != null)
                    WizardFinish(null, null);
            }
        }

        public bool GIFExportEnabled
        {
            get
            {
                return true;
            }
        }

        public void GIFExportDoPrepare(object projectObj)
        {
            Project project = (Project)projectObj;
        }


        /// <summary>
        /// gifTime is not used: the result is always the first scene and its first storyboard,
        /// which matches the single scene and single main storyboard that GetResult builds.
        /// </summary>
        public void GetStoryboardFor(object projectObj, TimeSpan gifTime, out object sceneObj, out object storyboardObj)
        {
            Project project = (Project)projectObj;

            sceneObj = project.Scenes[0];
            storyboardObj = project.Scenes[0].Storyboards[0];
        }

        /// <summary>
        /// The GIF length is the duration of that same first storyboard of the first scene.
        /// </summary>
        public TimeSpan GetGIFDuration(object projectObj)
        {
            Project project = (Project)projectObj;

            var scene = project.Scenes[0];
            var storyboard = scene.Storyboards[0];

            return storyboard.Duration;
        }

        public void ReActivateAfterCompleted()
        {
        }
    }
}
