using System;
using System.Collections.Generic;
using System.Linq;
using Animator.Model;
using Animator.Classes;
using System.Windows;
using System.IO;
using System.Windows.Media.Imaging;
using A5Model.Helper;
using System.Threading;
using TemplateTransText;

namespace TemplatePreviewSlider
{
    /// <summary>
    /// Plugs a slide-show template into the host: a wizard window collects the slides, and
    /// GetResult turns them into one scene with image elements, a row of preview spots, text
    /// overlays, one storyboard per slide, hover-preview storyboards and the JavaScript that steps
    /// through the timelines. The GIF export members later read that scene back through its
    /// timeable events.
    /// </summary>
    public class Template : A5Interfaces.ITemplate, A5Interfaces.ITemplate_2, A5Interfaces.ITemplate_3
    {
        /// <summary>
        /// Set only through SetWizardMode; the wizard event handlers check it before raising
        /// WizardFinish or WizardCancel.
        /// </summary>
        private bool isWizardMode = false;
        /// <summary>
        /// Filled by GetResult with the globals section, the timer-driven function and one click
        /// function per slide; exposed through CreatedJavaScriptProject.
        /// </summary>
        private JavaScriptProject createdJavaScriptProject;
        /// <summary>
        /// Assigned through the Project property with an 'as' cast, so a value of any other type
        /// leaves it null; GetResult writes its StageRect and adds the slide pictures as resources
        /// to it.
        /// </summary>
        private Project project;
        /// <summary>
        /// The same instance as win.ViewModel, set in GetWindow; Save serializes it, so it is null
        /// until a window has been created.
        /// </summary>
        private WizardWindowViewModel viewModel;
        /// <summary>
        /// Created on the first text measurement and reused for every later one.
        /// </summary>
        private Awesomium.Core.WebView webView;
        /// <summary>
        /// Created by GetWindow and cleared by DisposeWindow; most wizard members dereference it
        /// without a check, so GetWindow must run before them.
        /// </summary>
        private WizardWindow win;

        public string UniqueName
        {
            get
            {
                return "PreviewSlider";
            }
        }

        #region A5 UseCaseTemplate Members

        public object CreatedJavaScriptProject
        {
            get { return createdJavaScriptProject; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.DisplayName; }
        }

        /// <summary>
        /// Returns a file URI for the embedded video, copying the resource into the temp folder on
        /// first use; once that file exists it is returned as it is, without being rewritten.
        /// Assignments are ignored.
        /// </summary>
        public object Dummy1
        {
            get
            {
                Uri uri = new Uri("pack://application:,,,/TemplatePreviewSlider;component/Resources/TemplatePreviewSlider.wmv");
                System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(uri);

                string file = Path.Combine(Path.GetTempPath(), "TemplatePreviewSlider.wmv");
                if (System.IO.File.Exists(file) == true)
                {
                    return new Uri(file, UriKind.Absolute);
                }
                else
                {
                    // The cast needs the resource stream to be an UnmanagedMemoryStream; any other
                    // stream type makes the cast throw InvalidCastException.
                    using (UnmanagedMemoryStream stream = (UnmanagedMemoryStream)info.Stream)
                    {
                        long length = stream.Length;
                        byte[] buffer = new byte[length];
                        stream.Read(buffer, 0, (int)length);
                        FileStream fs = new FileStream(file, FileMode.Create);
                        fs.Write(buffer, 0, (int)length);
                        fs.Flush();
                        fs.Close();
                    }
                    return new Uri(file, UriKind.Absolute);
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Like Dummy3, this always returns null and ignores assignments.
        /// </summary>
        public object Dummy2
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public object Dummy3
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public string GroupName
        {
            get { return Properties.Resources.GroupName; }
        }

        public int GroupSortNum
        {
            get { return 200; }
        }

        public bool IsGeneratingFunctions
        {
            get { return true; }
        }

        public bool IsGeneratingScenes
        {
            get { return true; }
        }

        /// <summary>
        /// Only a Project instance is kept; any other object stores null.
        /// </summary>
        public object Project
        {
            get { return project; }
            set { project = value as Project; }
        }

        public int SortNum
        {
            get { return 400; }
        }

        public int Version
        {
            get { return 1; }
        }

        public void CleanUp()
        {
        }

        /// <summary>
        /// Writes the wizard's current settings to the file; viewModel is only set once GetWindow
        /// has run.
        /// </summary>
        public void Save(string filename)
        {
            DiskModel m = new DiskModel();
            m.Save(filename, viewModel);
        }

        /// <summary>
        /// Builds or reuses the window, showing the settings when the window is new, and shows it
        /// modally. Any result other than OK returns null; OK returns the one-scene list that
        /// GetResult builds.
        /// </summary>
        public System.Collections.IEnumerable ShowTemplateDialog(string templateSettingsJson)
        {
            GetWindow(templateSettingsJson);

            win.ShowDialog();
            if (win.Result != MessageBoxResult.OK)
                return null;
            return GetResult();
        }

        #endregion

        #region ITemplate_2 Members

        public int ProductNr
        {
            get { return 101; }
        }

        #endregion

        #region IWizardPlugin Member

        public event EventHandler WizardCancel;

        public event EventHandler WizardFinish;

        /// <summary>
        /// Preview is allowed when the view model would let the wizard move past the slides page.
        /// </summary>
        public bool CanPreview()
        {
            return win.ViewModel.CanGotoNext_FromSlides();
        }

        /// <summary>
        /// Only checks the view model, so win itself must already exist.
        /// </summary>
        public bool CanSave()
        {
            return win.ViewModel != null;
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
        /// Closing and clearing the window makes the next GetWindow build a fresh one and load its
        /// settings again.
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
        /// Builds the scene in passes over the same slide list: elements, one storyboard per slide,
        /// each slide's animations on every storyboard, hover-preview storyboards, the timer
        /// function with its timeable events, and the click functions. The later passes index
        /// scene.Storyboards by slide number, so the per-slide storyboards must be added first and
        /// in slide order.
        /// </summary>
        public System.Collections.IEnumerable GetResult()
        {
            // Scenes
            Scene scene = new Scene();
            // The scene takes the template's display name, starts automatically and has a white
            // background.
            scene.SceneName = DisplayName;
            scene.AutoStart = true;
            scene.BackgroundColor = "#ffffff";

            // The stage takes the size of the format chosen in the wizard; the zipper stripes
            // later read its Bottom.
            this.project.StageRect = new Rect(0, 0, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height);

            // Rect
            Rect r = new Rect(0, 0, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height);

            // The pack images are written out as PNG temp files so that elements can refer to them
            // by path; the "off" image's pixel size sets the size of every spot, on and off alike.
            string viewOffPath = Path.Combine(Path.GetTempPath(), "view_off.png");
            SavePackImage("pack://application:,,,/TemplatePreviewSlider;component/Images/view_off.png", viewOffPath);
            string viewOnPath = Path.Combine(Path.GetTempPath(), "view_on.png");
            SavePackImage("pack://application:,,,/TemplatePreviewSlider;component/Images/view_on.png", viewOnPath);
            Size viewSize = ImageHelper.GetImagePixelSize(viewOffPath);
            // Keyed by the Slide instance; adding the same instance twice throws
            // ArgumentException.
            Dictionary<Slide, SlideElements> slideElements = new Dictionary<Slide, SlideElements>();



            // Each spot takes its width plus 4 pixels of gap. Example: 5 slides with 16-pixel
            // spots give 5 * 20 = 100.
            double previewSpotsWidth = win.ViewModel.SlideShow.Slides.Count * (4 + viewSize.Width);
            // The spot row sits 12 pixels from the top and right edges. Example: an 800-wide stage
            // with a 100-wide row gives Left = 800 - 100 - 12 = 688.
            Rect previewRect = new Rect(win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width - previewSpotsWidth - 12, 12,
                previewSpotsWidth, 4 + viewSize.Height);

            // One counter shared by every element; it is passed by ref to the element builders, so
            // z-orders keep rising across slides.
            int zIndex = 1;

            // Preview box
            EBox previewBox = new EBox();
            previewBox.FillStyle = FillStyles.Image;
            previewBox.BackgroundImagePath = viewOnPath;
            previewBox.Name = "Preview";
            // The preview box is a quarter of the stage. Example: 800 x 600 gives 200 x 150.
            previewBox.Width = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width / 4;
            previewBox.Height = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height / 4;

            // The box starts left of the spot row and 4 pixels below it, fully transparent; the
            // show-preview storyboards move it and fade it in.
            previewBox.Left = previewRect.Left - previewBox.Width;
            previewBox.Top = previewRect.Bottom + 4;
            // Adding 100 lifts the preview box and spots above the image and overlay elements,
            // which take the raw counter value, while that counter stays below the gap.
            previewBox.ZIndex = 100 + zIndex++;
            previewBox.Opacity = 0;
            previewBox.BorderColorBottom = "#ffffff";
            previewBox.BorderColorLeft = "#ffffff";
            previewBox.BorderColorRight = "#ffffff";
            previewBox.BorderColorTop = "#ffffff";
            previewBox.BorderWidthBottom = 5;
            previewBox.BorderWidthLeft = 5;
            previewBox.BorderWidthRight = 5;
            previewBox.BorderWidthTop = 5;

            scene.Elements.Add(previewBox);

            // Counts slides in this pass so that each spot pair is placed one slot further right.
            int slideNumber = 0;

            foreach (Slide slide in win.ViewModel.SlideShow.Slides)
            {
                EImage previewSpotOff = new EImage();
                previewSpotOff.BackgroundImagePath = viewOffPath;
                previewSpotOff.Name = System.IO.Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString) + " off";

                // Example: slide index 2 with 16-pixel spots gives 688 + 2 * 20 = 728.
                previewSpotOff.Left = previewRect.Left + slideNumber * (viewSize.Width + 4);
                previewSpotOff.Top = previewRect.Top;
                previewSpotOff.Width = viewSize.Width;
                previewSpotOff.Height = viewSize.Height;
                previewSpotOff.ZIndex = 100 + zIndex++;
                // The off spot stays visible. The on spot above it starts hidden, and each picture
                // animation switches it on in its own slide's storyboard.
                previewSpotOff.Visible = true;
                scene.Elements.Add(previewSpotOff);

                EImage previewSpotOn = new EImage();
                previewSpotOn.BackgroundImagePath = viewOnPath;
                previewSpotOn.Name = System.IO.Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString) + " on";

                previewSpotOn.Left = previewRect.Left + slideNumber * (viewSize.Width + 4);
                previewSpotOn.Top = previewRect.Top;
                previewSpotOn.Width = viewSize.Width;
                previewSpotOn.Height = viewSize.Height;
                previewSpotOn.ZIndex = 100 + zIndex++; ;
                previewSpotOn.Visible = false;
                scene.Elements.Add(previewSpotOn);

                SlideElements slideElement = new SlideElements();
                slideElement.SpotOnElement = previewSpotOn;
                slideElement.SpotOffElement = previewSpotOff;
                // Records the spot pair for this slide; the image builders and the overlay step
                // then fill the same entry's lists.
                slideElements.Add(slide, slideElement);

                // The transition text picks how the picture is cut and placed; any other value
                // creates no image elements, and the animation pass then adds no picture
                // animations for that slide.
                if (slide.Transition == "Slide")
                    this.CreateElements_Slide(scene, r, slide, slideElements, ref zIndex);
                else if (slide.Transition == "Fade")
                    this.CreateElements_Fade(scene, r, slide, slideElements, ref zIndex);
                else if (slide.Transition == "Zipper")
                    this.CreateElements_Zipper(this.project, scene, r, slide, slideElements, ref zIndex);
                else if (slide.Transition == "Blocks")
                    this.CreateElements_Blocks(scene, r, slide, slideElements, ref zIndex);

                // Overlays stack upward from 5 pixels above the bottom of the stage, 5 pixels
                // apart and 10 pixels from the left edge.
                double bottomMargin = 5;
                double overlayGap = 5;
                double leftMargin = 10;
                double maxBottom = r.Height - bottomMargin;

                // Runs backwards so that the last overlay sits lowest; after each subtraction
                // maxBottom is that overlay's top. Example: stage height 600 gives 595; a 30-high
                // overlay gets top 595 - 35 = 560, and the next 30-high one gets 525.
                for (int i = slide.Overlays.Count - 1; i >= 0; i--)
                {
                    Overlay ov = slide.Overlays[i];
                    // The measured text height plus 10 pixels of padding becomes the box height.
                    Size textSize = GetHtmlTextSize(ov.Text, ov.Font, ov.FontSize);
                    double height = textSize.Height + 10;
                    maxBottom -= overlayGap + height;

                    ETextBox el = new ETextBox();
                    el.Name = ov.Text;
                    // The nested divs centre the overlay text vertically and horizontally inside
                    // the box.
                    el.InnerHtml = String.Format(@"
<div style=""width:100%; text-align:center; display: table; height: 100%; #position: relative; overflow: hidden;"">
    <div style=""#position: absolute; #top: 50%; display: table-cell; vertical-align: middle;"">
      <div style=""#position: relative; #top: -50%;"">
        {0}
      </div>
    </div>
  </div>", ov.Text);
                    // A back colour that starts with "#FF" is taken as 8-digit with full alpha,
                    // and only its last six digits are kept. Example: "#FF336699" becomes
                    // "#336699". Any other value gives a transparent background.
                    if (ov.BackColor.StartsWith("#FF", StringComparison.OrdinalIgnoreCase))
                        el.BackgroundColor = "#" + ov.BackColor.Substring(3);
                    else
                        el.BackgroundColor = "#00000000";
                    el.TextAlign = "center";
                    // The first three characters are always dropped, so ForeColor must hold at
                    // least three characters.
                    el.TextColor = "#" + ov.ForeColor.Substring(3);
                    el.FontFamily = ov.Font;
                    el.FontSize = ov.FontSize;
                    el.FillStyle = FillStyles.Color;
                    el.Left = leftMargin;
                    // Starts just above the stage; the appear animation moves it down to the top
                    // recorded in FinalRect.
                    el.Top = -height;
                    // Adds the font size to the measured width as horizontal padding.
                    el.Width = textSize.Width + ov.FontSize;
                    el.Height = height;
                    el.ZIndex = zIndex++;
                    el.BorderRadiusBottomLeft = 5;
                    el.BorderRadiusBottomRight = 5;
                    el.BorderRadiusTopLeft = 5;
                    el.BorderRadiusTopRight = 5;
                    el.Opacity = 0;
                    if (!string.IsNullOrEmpty(ov.KlickURL))
                    {
                        el.OnMouseClick = EventTypes.GoToUrl;
                        string url = ov.KlickURL;
                        if (!url.Contains("://"))
                            url = "http://" + url;
                        el.OnMouseClickParam = url;
                    }
                    scene.Elements.Add(el);
                    // FinalRect stores the resting position that CreateOverlayAnimations moves the
                    // overlay to; its height is also the distance used to move it out again.
                    slideElements[slide].OverlayElements.Add(new OverlayElements() { Overlay = ov, Element = el, FinalRect = new Rect(leftMargin, maxBottom, textSize.Width + ov.FontSize, height) });
                }

                slideNumber++;
            }

            // Storyboards
            TimeSpan t = TimeSpan.Zero;

            // One storyboard per slide: the first one is the main timeline and the others are
            // numbered from 2.
            slideNumber = 0;
            foreach (Slide slide in win.ViewModel.SlideShow.Slides)
            {
                Storyboard storyboard = new Storyboard();
                storyboard.Project = project;
                if (slideNumber == 0)
                {
                    storyboard.IsMainStoryboard = true;
                    storyboard.Name = Properties.Resources.Hauptzeitleiste;
                }
                else
                {
                    storyboard.IsMainStoryboard = false;
                    storyboard.Name = Properties.Resources.Timeline + " " + (slideNumber + 1);
                }
                storyboard.Scene = scene;
                // The storyboards' order in scene.Storyboards matches the slide order, which the
                // later lookups by slideNumber rely on.
                scene.Storyboards.Add(storyboard);
                slideNumber++;
            }

            slideNumber = 0;
            TimeSpan dur = TimeSpan.Zero;

            // The random five-digit value becomes part of the JavaScript counter's name, and every
            // generated function uses that same name.
            System.Random r1 = new Random(DateTime.Now.Millisecond);
            int rand = r1.Next(10000, 99999);

            createdJavaScriptProject = new JavaScriptProject();

            // Global
            JavaScriptFunction fGlobal = new JavaScriptFunction();
            fGlobal.IsGlobalsSection = true;
            fGlobal.Name = "Globals";
            // The counter holds the 1-based number of the timeline now playing, starting at the
            // first.
            fGlobal.Text = "currentTimeLine" + rand + " = 1;";
            createdJavaScriptProject.Functions.Add(fGlobal);

            // Every storyboard gets animations for every slide: in the slide's own storyboard its
            // picture and overlays appear, and in all the others they are hidden. Loading one
            // timeline therefore shows a single slide.
            foreach (Slide slide in win.ViewModel.SlideShow.Slides)
            {
                Element previewSpotOn = slideElements[slide].SpotOnElement;
                Element previewSpotOff = slideElements[slide].SpotOffElement;
                List<OverlayElements> overlayElements = slideElements[slide].OverlayElements;

                Storyboard thisStoryboard = scene.Storyboards[slideNumber];

                foreach (Storyboard sb in scene.Storyboards)
                {
                    // Slide animations
                    if (slide.Transition == "Slide")
                        CreatePictureAnimations_Slide(sb, slideElements[slide], previewSpotOn, sb == thisStoryboard);
                    else if (slide.Transition == "Fade")
                        CreatePictureAnimations_Fade(sb, slideElements[slide], previewSpotOn, sb == thisStoryboard);
                    else if (slide.Transition == "Zipper")
                        CreatePictureAnimations_Zipper(this.project, sb, slideElements[slide], previewSpotOn, sb == thisStoryboard, r);
                    else if (slide.Transition == "Blocks")
                        CreatePictureAnimations_Blocks(sb, slideElements[slide], previewSpotOn, sb == thisStoryboard, r);

                    // Overlay animations
                    CreateOverlayAnimations(overlayElements, sb, thisStoryboard == sb);
                }
                slideNumber++;
                // Adds up the display durations; the total ends up as the restart threshold in the
                // timer function.
                dur += TimeSpan.FromSeconds(slide.DisplayDuration);
            }


            // Preview
            Storyboard previewSb = new Storyboard();
            // Loaded on mouse-out from any spot, it fades the preview box to transparent in 0.1 s.
            previewSb.Project = project;
            previewSb.Name = "Hide preview";

            Animation previewBoxOpacityAn = AnimationHelper.GetOrCreateAnimation(previewSb, previewBox, "Opacity", true, 0.0);
            KeyFrame previewBoxOpacityKf = AnimationHelper.GetOrCreateKeyFrame(previewBoxOpacityAn, TimeSpan.Zero);
            KeyFrame previewBoxOpacityKf2 = AnimationHelper.GetOrCreateKeyFrame(previewBoxOpacityAn, TimeSpan.FromSeconds(0.1));
            previewBoxOpacityKf2.KeyValue = 0.0;
            previewSb.Scene = scene;
            scene.Storyboards.Add(previewSb);

            slideNumber = 0;
            // One "Show preview" storyboard per slide: within 0.2 s the box fades in and slides so
            // that its right edge meets the spot's left edge, and at 0.1 s its picture switches to
            // the slide's image.
            foreach (Slide slide in win.ViewModel.SlideShow.Slides)
            {
                EImage previewSpotOff = slideElements[slide].SpotOffElement;
                EImage previewSpotOn = slideElements[slide].SpotOnElement;
                Storyboard sbPreview = new Storyboard();
                sbPreview.Project = project;
                sbPreview.Name = "Show preview " + (slideNumber + 1);

                Animation previewBoxOpacity = AnimationHelper.GetOrCreateAnimation(sbPreview, previewBox, "Opacity", true, 0.0);
                KeyFrame previewBoxOpacityKf3 = AnimationHelper.GetOrCreateKeyFrame(previewBoxOpacity, TimeSpan.Zero);
                KeyFrame previewBoxOpacityKf4 = AnimationHelper.GetOrCreateKeyFrame(previewBoxOpacity, TimeSpan.FromSeconds(0.2));
                previewBoxOpacityKf4.KeyValue = 1.0;

                Animation previewBoxLeft = AnimationHelper.GetOrCreateAnimation(sbPreview, previewBox, "Left", true, 0.0);
                KeyFrame previewBoxLeftKf3 = AnimationHelper.GetOrCreateKeyFrame(previewBoxLeft, TimeSpan.Zero);
                KeyFrame previewBoxLeftKf4 = AnimationHelper.GetOrCreateKeyFrame(previewBoxLeft, TimeSpan.FromSeconds(0.2));
                // Example: a spot at 728 and a box 200 wide give a target Left of 528.
                previewBoxLeftKf4.KeyValue = previewSpotOff.Left - previewBox.Width;

                Animation previewBoxBackgroundImagePathAn = AnimationHelper.GetOrCreateAnimation(sbPreview, previewBox, "BackgroundImagePath", true, 0.0);
                KeyFrame previewBoxBackgroundImagePathKey = AnimationHelper.GetOrCreateKeyFrame(previewBoxBackgroundImagePathAn, TimeSpan.Zero);
                KeyFrame previewBoxBackgroundImagePathKey2 = AnimationHelper.GetOrCreateKeyFrame(previewBoxBackgroundImagePathAn, TimeSpan.FromSeconds(0.1));
                // The keyframe refers to the picture by the file name that adding it as a project
                // resource gives back.
                previewBoxBackgroundImagePathKey2.KeyValue = project.AddResource(ProjectResource.Resourcetypes.Image, slide.SourceFileName.OriginalString);

                sbPreview.Scene = scene;
                scene.Storyboards.Add(sbPreview);

                // Hovering over either spot of a slide loads that slide's preview, and leaving it
                // loads the shared hide storyboard.
                previewSpotOff.OnMouseOver = EventTypes.LoadTimeLine;
                previewSpotOff.OnMouseOverParam = sbPreview.IdExt;
                previewSpotOff.OnMouseOut = EventTypes.LoadTimeLine;
                previewSpotOff.OnMouseOutParam = previewSb.IdExt;

                previewSpotOn.OnMouseOver = EventTypes.LoadTimeLine;
                previewSpotOn.OnMouseOverParam = sbPreview.IdExt;
                previewSpotOn.OnMouseOut = EventTypes.LoadTimeLine;
                previewSpotOn.OnMouseOutParam = previewSb.IdExt;

                slideNumber++;
            }

            // General JavaScript
            JavaScriptFunction fun = new JavaScriptFunction();
            fun.Name = "GotoNextTimeline";
            // Square brackets stand where the script needs braces, because String.Format would
            // read braces as format items; they are swapped after the chain is built. The first
            // test restarts the scene once the timer reaches the total duration. Example: 3, 4 and
            // 5 second slides give 12000.
            string funText = String.Format(@"
	if ({0}.sceneTimer >= {1})
	[
			{0}.switchScenes('{2}', 'instant', '', 0);
			currentTimeLine{3} = 1;
			return;
	]
", Constants.ScriptClassName, (int)dur.TotalMilliseconds, scene.IdExt, rand);

            TimeSpan timelineEvent = TimeSpan.Zero;
            slideNumber = 0;
            // Adds one branch per slide to an if/else-if chain keyed on the counter. The first
            // slide switches to timeline 2, middle slides to the next one, and the last restarts
            // the scene and resets the counter to 1. With a single slide, only the last-slide
            // branch is added, and its "else if" follows the timer test.
            foreach (Slide slide in win.ViewModel.SlideShow.Slides)
            {
                Storyboard thisStoryboard = scene.Storyboards[slideNumber];

                if (win.ViewModel.SlideShow.Slides.Count > 1 && slideNumber == 0)
                {
                    funText += String.Format(@"
	if (currentTimeLine{0} == {1})
	[
		{2}.switchTimelines('{3}');
		currentTimeLine{0} = {4};
	]
", rand, slideNumber + 1, Constants.ScriptClassName, scene.Storyboards[slideNumber + 1].IdExt, slideNumber + 2);
                }
                else if (slideNumber == win.ViewModel.SlideShow.Slides.Count - 1)
                {
                    funText += String.Format(@"
	else if (currentTimeLine{0} == {1})
	[
		{2}.switchScenes('{3}', 'instant', '', 0);
		currentTimeLine{0} = {4};
	]
", rand, slideNumber + 1, Constants.ScriptClassName, scene.IdExt, 1);
                }
                else if (win.ViewModel.SlideShow.Slides.Count > 1)
                {
                    funText += String.Format(@"
	else if (currentTimeLine{0} == {1})
	[
		{2}.switchTimelines('{3}');
		currentTimeLine{0} = {4};
	]
", rand, slideNumber + 1, Constants.ScriptClassName, scene.Storyboards[slideNumber + 1].IdExt, slideNumber + 2);
                }

                // Each slide adds a timeable event at its cumulative end time, and all of them
                // call the same function. Example: durations 3, 4 and 5 give events at 3 s, 7 s
                // and 12 s.
                timelineEvent += TimeSpan.FromSeconds(slide.DisplayDuration);
                scene.TimeableEvents.Add(new TimeableEvent() { Time = timelineEvent, Function = fun });
                slideNumber++;
            }
            // Turns the brackets into the braces the script needs.
            funText = funText.Replace("[", "{").Replace("]", "}");

            fun.Text = funText;
            createdJavaScriptProject.Functions.Add(fun);

            slideNumber = 0;
            // One click function per slide switches to that slide's timeline and sets the counter,
            // so the timed chain carries on from the slide that was clicked.
            foreach (Slide slide in win.ViewModel.SlideShow.Slides)
            {
                EImage previewSpotOn = slideElements[slide].SpotOnElement;
                EImage previewSpotOff = slideElements[slide].SpotOffElement;

                Storyboard storyboard = scene.Storyboards[slideNumber];

                // Preview Button Klicks
                JavaScriptFunction s = new JavaScriptFunction();
                s.Name = "GotoTimeline_" + (slideNumber + 1);
                s.Text = Constants.ScriptClassName + ".switchTimelines('" + storyboard.IdExt + "');\r\n    currentTimeLine" + rand + " = " + (slideNumber + 1) + ";";
                createdJavaScriptProject.Functions.Add(s);

                previewSpotOn.OnMouseClick = EventTypes.ExecCustomFunction;
                previewSpotOn.OnMouseClickParam = s.Name;
                previewSpotOff.OnMouseClick = EventTypes.ExecCustomFunction;
                previewSpotOff.OnMouseClickParam = s.Name;

                slideNumber++;
            }
            List<Scene> result = new List<Scene>();
            result.Add(scene);
            return result;
        }

        /// <summary>
        /// When appear is true, the overlays start 0.3 s apart from 0.2 s. Each drops to 10 pixels
        /// below its final top by +0.4 s, settles there at +0.6 s and fades to 0.7 opacity by +0.4
        /// s. Example: the second overlay starts at 0.5 s and settles at 1.1 s. Otherwise, each
        /// overlay goes back above the stage and to transparent within 0.1 s.
        /// </summary>
        private static void CreateOverlayAnimations(List<OverlayElements> ovEls, Storyboard sb, bool appear)
        {
            TimeSpan t = TimeSpan.FromSeconds(0.2);
            foreach (OverlayElements el in ovEls)
            {
                // The animation's start value is the element's current Top, which is above the
                // stage as set when it was created.
                Animation topAn = AnimationHelper.GetOrCreateAnimation(sb, el.Element, "Top", true, el.Element.Top);
                Animation opacityAn = AnimationHelper.GetOrCreateAnimation(sb, el.Element, "Opacity", true, 0.0);
                if (appear)
                {
                    KeyFrame topKf = AnimationHelper.GetOrCreateKeyFrame(topAn, t);
                    KeyFrame topKf2 = AnimationHelper.GetOrCreateKeyFrame(topAn, t + TimeSpan.FromSeconds(0.4));
                    topKf2.KeyValue = el.FinalRect.Top + 10;
                    KeyFrame topKf3 = AnimationHelper.GetOrCreateKeyFrame(topAn, t + TimeSpan.FromSeconds(0.6));
                    topKf3.KeyValue = el.FinalRect.Top;
                    KeyFrame opacityKf = AnimationHelper.GetOrCreateKeyFrame(opacityAn, t);
                    KeyFrame opacityKf2 = AnimationHelper.GetOrCreateKeyFrame(opacityAn, t + TimeSpan.FromSeconds(0.4));
                    opacityKf2.KeyValue = 0.7;
                }
                else
                {
                    KeyFrame topKf = AnimationHelper.GetOrCreateKeyFrame(topAn, TimeSpan.Zero);
                    KeyFrame topKf2 = AnimationHelper.GetOrCreateKeyFrame(topAn, TimeSpan.FromSeconds(0.1));
                    topKf2.KeyValue = -el.FinalRect.Height;
                    KeyFrame opacityKf = AnimationHelper.GetOrCreateKeyFrame(opacityAn, TimeSpan.Zero);
                    KeyFrame opacityKf2 = AnimationHelper.GetOrCreateKeyFrame(opacityAn, TimeSpan.FromSeconds(0.1));
                    opacityKf2.KeyValue = 0.0;
                }
                t += TimeSpan.FromSeconds(0.3);
            }
        }

        /// <summary>
        /// Lays the block tiles out row by row, in the same row-major order in which
        /// CreateImageBlocks returns them. Every tile in a row has the same height, so the last
        /// tile's height moves y down to the next row. The same column and row counts must be used
        /// later when the tiles are animated.
        /// </summary>
        private void CreateElements_Blocks(Scene scene, Rect imgRect, Slide slide, Dictionary<Slide, SlideElements> slideElements, ref int zIndex)
        {
            int colCount = GetBlockColCount(imgRect);
            int rowCount = GetBlockRowCount(imgRect);
            List<StripeInfo> stripes = CreateImageBlocks(colCount, rowCount, slide.SourceFileName, imgRect.Size);
            int nr = 0;
            double x = 0;
            double y = 0;
            for (int i = 0; i < rowCount; i++)
            {
                double maxH = 0;
                x = 0;
                for (int j = 0; j < colCount; j++)
                {
                    StripeInfo st = stripes[nr];
                    EImage el = new EImage();
                    el.BackgroundImagePath = st.FileName;
                    el.Name = System.IO.Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString);
                    el.Left = x;
                    el.Top = y;
                    el.Width = st.Size.Width;
                    el.Height = st.Size.Height;
                    el.Opacity = 0.0;
                    el.ZIndex = zIndex++; ;
                    scene.Elements.Add(el);
                    slideElements[slide].ImageElements.Add(el);
                    nr++;
                    if (!string.IsNullOrEmpty(slide.KlickURL))
                    {
                        el.OnMouseClick = EventTypes.GoToUrl;
                        string url = slide.KlickURL;
                        if (!url.Contains(":"))
                            url = "http://" + url;
                        el.OnMouseClickParam = url;
                    }
                    x += st.Size.Width;
                    maxH = st.Size.Height;
                }
                y += maxH;
            }
        }

        /// <summary>
        /// One full-stage image that starts transparent; its animations fade it in or out.
        /// </summary>
        private void CreateElements_Fade(Scene scene, Rect imgRect, Slide slide, Dictionary<Slide, SlideElements> slideElements, ref int zIndex)
        {
            EImage el = new EImage();
            el.BackgroundImagePath = slide.SourceFileName.OriginalString;
            el.Name = System.IO.Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString);
            el.Left = 0;
            el.Top = 0;
            el.Width = imgRect.Width;
            el.Height = imgRect.Height;
            el.Opacity = 0.0;
            el.ZIndex = zIndex++; ;
            if (!string.IsNullOrEmpty(slide.KlickURL))
            {
                el.OnMouseClick = EventTypes.GoToUrl;
                string url = slide.KlickURL;
                if (!url.Contains(":"))
                    url = "http://" + url;
                el.OnMouseClickParam = url;
            }
            scene.Elements.Add(el);
            slideElements[slide].ImageElements.Add(el);
        }

        /// <summary>
        /// One full-stage image that waits just off the left edge; its animations slide it to Left
        /// 0 or back.
        /// </summary>
        private void CreateElements_Slide(Scene scene, Rect imgRect, Slide slide, Dictionary<Slide, SlideElements> slideElements, ref int zIndex)
        {
            EImage el = new EImage();
            el.BackgroundImagePath = slide.SourceFileName.OriginalString;
            el.Name = System.IO.Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString);
            el.Width = imgRect.Width;
            el.Height = imgRect.Height;
            el.Left = -el.Width;
            el.Top = 0;
            el.ZIndex = zIndex++; ;
            scene.Elements.Add(el);
            if (!string.IsNullOrEmpty(slide.KlickURL))
            {
                el.OnMouseClick = EventTypes.GoToUrl;
                string url = slide.KlickURL;
                if (!url.Contains(":"))
                    url = "http://" + url;
                el.OnMouseClickParam = url;
            }
            slideElements[slide].ImageElements.Add(el);
        }

        /// <summary>
        /// Cuts the picture into 10 vertical stripes. Even stripes wait above the stage and odd
        /// ones below it, each 40 pixels further out per index. Example: stripe index 2 with a
        /// 600-high stripe starts at -600 - 80 = -680, and index 3 starts at the stage bottom +
        /// 120.
        /// </summary>
        private void CreateElements_Zipper(Project project, Scene scene, Rect imgRect, Slide slide, Dictionary<Slide, SlideElements> slideElements, ref int zIndex)
        {
            List<StripeInfo> stripes = CreateVerticalImageStripes(10, slide.SourceFileName, imgRect.Size);
            int nr = 0;
            double x = 0;
            foreach (StripeInfo st in stripes)
            {
                EImage el = new EImage();
                el.BackgroundImagePath = st.FileName;
                el.Name = System.IO.Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString) + (nr + 1).ToString("00");

                el.Left = x;
                if (nr % 2 == 0)
                    el.Top = -st.Size.Height - nr * 40;
                else
                    el.Top = project.StageRect.Bottom + nr * 40;
                el.Width = st.Size.Width;
                el.Height = st.Size.Height;
                el.ZIndex = zIndex++;
                if (!string.IsNullOrEmpty(slide.KlickURL))
                {
                    el.OnMouseClick = EventTypes.GoToUrl;
                    string url = slide.KlickURL;
                    if (!url.Contains(":"))
                        url = "http://" + url;
                    el.OnMouseClickParam = url;
                }

                scene.Elements.Add(el);
                slideElements[slide].ImageElements.Add(el);

                x += st.Size.Width;
                nr++;
            }
        }

        /// <summary>
        /// Each tile reloads the source, scales it to the stage size and crops its own cell. The
        /// last column and row take the rounding remainder. Example: 805 pixels over 10 columns
        /// gives 80-pixel tiles and a last tile of 805 - 720 = 85. Each tile is saved to a temp
        /// file with a new GUID name and the source's extension.
        /// </summary>
        private List<StripeInfo> CreateImageBlocks(int colCount, int rowCount, Uri source, Size size)
        {
            List<StripeInfo> result = new List<StripeInfo>();

            for (int rowNr = 0; rowNr < rowCount; rowNr++)
            {
                for (int i = 0; i < colCount; i++)
                {
                    System.Drawing.Image img = System.Drawing.Image.FromFile(source.OriginalString);

                    System.Drawing.Image drawnImg = new System.Drawing.Bitmap((int)size.Width, (int)size.Height);
                    using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(drawnImg))
                    {
                        gr.DrawImage(img, 0, 0, drawnImg.Width, drawnImg.Height);
                    }

                    int colWidth = drawnImg.Width / colCount;
                    int width = colWidth;
                    if (i == colCount - 1)
                        width = drawnImg.Width - (colCount - 1) * width;

                    int blockHeight = drawnImg.Height / rowCount;
                    int height = blockHeight;
                    if (rowNr == rowCount - 1)
                        height = drawnImg.Height - (rowCount - 1) * height;

                    System.Drawing.Bitmap newImg = new System.Drawing.Bitmap(width, height);
                    using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(newImg))
                    {
                        // The negative offset shifts the scaled picture so that this cell's
                        // top-left corner lands at the bitmap's origin, and everything outside the
                        // cell is clipped.
                        gr.DrawImageUnscaled(drawnImg, -i * colWidth, -rowNr * blockHeight, drawnImg.Width, drawnImg.Height);
                    }

                    string tmpName = System.IO.Path.GetTempPath() + Guid.NewGuid() + Path.GetExtension(source.OriginalString);
                    newImg.Save(tmpName);

                    result.Add(new StripeInfo() { FileName = tmpName, Size = new Size(newImg.Width, newImg.Height) });
                }
            }
            return result;
        }

        /// <summary>
        /// Orders the tiles in a snake: even rows left to right, odd rows right to left. Example:
        /// with 3 columns, row 1 gives indices 5, 4, 3. This needs the element list to hold exactly
        /// rows * columns tiles in row-major order.
        /// </summary>
        private void CreatePictureAnimations_Blocks(Storyboard sb, SlideElements sl, Element spotOn, bool appearSb, Rect imgRect)
        {
            List<EImage> seq = new List<EImage>();
            int colLength = GetBlockColCount(imgRect);
            int rowNbr = GetBlockRowCount(imgRect);
            for (int i = 0; i < rowNbr; i++)
            {
                if (i % 2 == 0)
                {
                    int lineBase = i * colLength;
                    for (int j = lineBase; j < lineBase + colLength; j++)
                    {
                        seq.Add(sl.ImageElements[j]);
                    }
                }
                else
                {
                    int lineBase = (i + 1) * colLength - 1;
                    for (int j = lineBase; j > lineBase - colLength; j--)
                    {
                        seq.Add(sl.ImageElements[j]);
                    }
                }
            }

            int pos = 0;
            foreach (EImage st in seq)
            {
                Animation opacityAn = AnimationHelper.GetOrCreateAnimation(sb, st, "Opacity", true, 0.0);
                Animation spotVisibleAn = AnimationHelper.GetOrCreateAnimation(sb, spotOn, "Visible", true, false);
                // The integer cast pairs up the tiles: positions 0 and 1 start at 0.1 s, positions
                // 2 and 3 at 0.2 s, and so on; each fade then lasts 0.2 s.
                int timeout = (int)(pos * 0.5) + 1;
                KeyFrame opacityKf = AnimationHelper.GetOrCreateKeyFrame(opacityAn, TimeSpan.FromSeconds(timeout / (double)10));
                KeyFrame spotVisibleKf = AnimationHelper.GetOrCreateKeyFrame(spotVisibleAn, TimeSpan.Zero);

                KeyFrame opacityKf2 = AnimationHelper.GetOrCreateKeyFrame(opacityAn, TimeSpan.FromSeconds(0.2) + TimeSpan.FromSeconds(timeout / (double)10));
                // As in the other transitions, the slide's "on" spot turns visible at 0.1 s in its
                // own storyboard and hidden in all the others.
                KeyFrame spotVisibleKf2 = AnimationHelper.GetOrCreateKeyFrame(spotVisibleAn, TimeSpan.FromSeconds(0.1));
                if (appearSb)
                {
                    opacityKf2.KeyValue = 1.0;
                    spotVisibleKf2.KeyValue = true;
                }
                else
                {
                    opacityKf2.KeyValue = 0.0;
                    spotVisibleKf2.KeyValue = false;
                }
                pos++;
            }
        }

        /// <summary>
        /// Fades the single picture to full or zero opacity over 0.4 s.
        /// </summary>
        private void CreatePictureAnimations_Fade(Storyboard sb, SlideElements sl, Element spotOn, bool appearSb)
        {
            Element el = sl.ImageElements[0];

            Animation opacityAn = AnimationHelper.GetOrCreateAnimation(sb, el, "Opacity", true, 0.0);
            Animation spotVisibleAn = AnimationHelper.GetOrCreateAnimation(sb, spotOn, "Visible", true, false);

            KeyFrame opacityKf = AnimationHelper.GetOrCreateKeyFrame(opacityAn, TimeSpan.Zero);
            KeyFrame spotVisibleKf = AnimationHelper.GetOrCreateKeyFrame(spotVisibleAn, TimeSpan.Zero);
            KeyFrame opacityKf2 = AnimationHelper.GetOrCreateKeyFrame(opacityAn, TimeSpan.FromSeconds(0.4));
            KeyFrame spotVisibleKf2 = AnimationHelper.GetOrCreateKeyFrame(spotVisibleAn, TimeSpan.FromSeconds(0.1));
            if (appearSb)
            {
                opacityKf2.KeyValue = 1.0;
                spotVisibleKf2.KeyValue = true;
            }
            else
            {
                opacityKf2.KeyValue = 0.0;
                spotVisibleKf2.KeyValue = false;
            }
        }

        /// <summary>
        /// Moves the single picture to Left 0 over 0.4 s, or back to one picture width off the left
        /// edge.
        /// </summary>
        private void CreatePictureAnimations_Slide(Storyboard sb, SlideElements sl, Element spotOn, bool appearSb)
        {
            Element el = sl.ImageElements[0];

            Animation leftAn = AnimationHelper.GetOrCreateAnimation(sb, el, "Left", true, -el.Width);
            Animation spotVisibleAn = AnimationHelper.GetOrCreateAnimation(sb, spotOn, "Visible", true, false);

            KeyFrame leftKf = AnimationHelper.GetOrCreateKeyFrame(leftAn, TimeSpan.Zero);
            KeyFrame spotVisibleKf = AnimationHelper.GetOrCreateKeyFrame(spotVisibleAn, TimeSpan.Zero);
            KeyFrame leftKf2 = AnimationHelper.GetOrCreateKeyFrame(leftAn, TimeSpan.FromSeconds(0.4));
            KeyFrame spotVisibleKf2 = AnimationHelper.GetOrCreateKeyFrame(spotVisibleAn, TimeSpan.FromSeconds(0.1));
            if (appearSb)
            {
                leftKf2.KeyValue = 0.0;
                spotVisibleKf2.KeyValue = true;
            }
            else
            {
                leftKf2.KeyValue = -el.Width;
                spotVisibleKf2.KeyValue = false;
            }
        }

        /// <summary>
        /// Recomputes the same start positions that CreateElements_Zipper used, so the hiding
        /// storyboards send each stripe back to where it waited. The appearing one brings every
        /// stripe to Top 0 within 0.4 s.
        /// </summary>
        private void CreatePictureAnimations_Zipper(Project project, Storyboard sb, SlideElements sl, Element spotOn, bool appearSb, Rect imgRect)
        {
            int nr = 0;
            foreach (EImage el in sl.ImageElements)
            {
                double top = -el.Height - nr * 40;
                if (nr % 2 != 0)
                    top = project.StageRect.Bottom + nr * 40;

                Animation topAn = AnimationHelper.GetOrCreateAnimation(sb, el, "Top", true, top);
                Animation spotVisibleAn = AnimationHelper.GetOrCreateAnimation(sb, spotOn, "Visible", true, false);

                KeyFrame topKf = AnimationHelper.GetOrCreateKeyFrame(topAn, TimeSpan.Zero);
                KeyFrame spotVisibleKf = AnimationHelper.GetOrCreateKeyFrame(spotVisibleAn, TimeSpan.Zero);
                KeyFrame topKf2 = AnimationHelper.GetOrCreateKeyFrame(topAn, TimeSpan.FromSeconds(0.4));
                KeyFrame spotVisibleKf2 = AnimationHelper.GetOrCreateKeyFrame(spotVisibleAn, TimeSpan.FromSeconds(0.1));
                if (appearSb)
                {
                    topKf2.KeyValue = 0.0;
                    spotVisibleKf2.KeyValue = true;
                }
                else
                {
                    topKf2.KeyValue = top;
                    spotVisibleKf2.KeyValue = false;
                }
                nr++;
            }
        }

        /// <summary>
        /// Works like CreateImageBlocks with a single row: every stripe is full height, and the
        /// last one takes the remainder of the width.
        /// </summary>
        private List<StripeInfo> CreateVerticalImageStripes(int count, Uri source, Size size)
        {
            List<StripeInfo> result = new List<StripeInfo>();

            for (int i = 0; i < count; i++)
            {
                System.Drawing.Image img = System.Drawing.Image.FromFile(source.OriginalString);

                System.Drawing.Image drawnImg = new System.Drawing.Bitmap((int)size.Width, (int)size.Height);
                using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(drawnImg))
                {
                    gr.DrawImage(img, 0, 0, drawnImg.Width, drawnImg.Height);
                }

                int colWidth = drawnImg.Width / count;
                int width = colWidth;
                if (i == count - 1)
                    width = drawnImg.Width - (count - 1) * width;

                System.Drawing.Bitmap newImg = new System.Drawing.Bitmap(width, drawnImg.Height);
                using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(newImg))
                {
                    gr.DrawImageUnscaled(drawnImg, -i * colWidth, 0, drawnImg.Width, drawnImg.Height);
                }
                string tmpName = System.IO.Path.GetTempPath() + Guid.NewGuid() + Path.GetExtension(source.OriginalString);
                newImg.Save(tmpName);

                result.Add(new StripeInfo() { FileName = tmpName, Size = new Size(newImg.Width, newImg.Height) });
            }
            return result;
        }

        /// <summary>
        /// One column per 80 pixels, rounded down, with at least one. Example: 850 gives 10, and 50
        /// gives 1.
        /// </summary>
        private int GetBlockColCount(Rect imgRect)
        {
            return (int)Math.Max(imgRect.Width / 80.0, 1);
        }

        private int GetBlockRowCount(Rect imgRect)
        {
            return (int)Math.Max(imgRect.Height / 80.0, 1);
        }

        /// <summary>
        /// Puts the text into a hidden div in a small page and calls the page's script functions to
        /// read the div's client width and height, each plus 1. The text is inserted as raw HTML,
        /// and the font name is inserted inside single quotes in the script call.
        /// </summary>
        private Size GetHtmlTextSize(string text, string fontName, double fontSize)
        {
            string html = @"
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
            html = html.Replace("LETEXT", text);

            // A single 1000 x 100 view is created on first use and reused for later measurements.
            if (webView == null)
                webView = Awesomium.Core.WebCore.CreateWebView(1000, 100);
            webView.LoadHTML(html);

            // Blocks the calling thread, polling every 20 ms and calling WebCore.Update so the
            // page can finish loading and its DOM becomes ready.
            while (webView.IsLoadingPage || !webView.IsDomReady)
            {
                Thread.Sleep(20);
                Awesomium.Core.WebCore.Update();
            }
            // Invariant culture makes the font size reach the script with a '.' decimal separator
            // whatever the system locale.
            Awesomium.Core.JSValue width = webView.ExecuteJavascriptWithResult("measureWidth(" + fontSize.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", '" + fontName + "')");
            Awesomium.Core.JSValue height = webView.ExecuteJavascriptWithResult("measureHeight(" + fontSize.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", '" + fontName + "')");
            // Widens the width by 10 percent. Example: 200 becomes 220.
            Size result = new Size(width.ToDouble() * 1.1, height.ToDouble());
            return result;
        }

        /// <summary>
        /// The OnLoad cache option reads the whole image during EndInit; it is then written as PNG,
        /// replacing any file already at that path.
        /// </summary>
        private void SavePackImage(string packUri, string filename)
        {
            BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.UriSource = new Uri(packUri);
            bi.EndInit();

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bi));
            using (FileStream f = new FileStream(filename, FileMode.Create))
            {
                encoder.Save(f);
            }
        }

        /// <summary>
        /// Holds the elements created for one slide, so that the animation passes can reach them
        /// from the Slide key.
        /// </summary>
        private class SlideElements
        {
            public List<OverlayElements> OverlayElements { get; set; }

            /// <summary>
            /// Block tiles are stored in row-major order and zipper stripes left to right; the fade
            /// and slide transitions store a single picture at index 0.
            /// </summary>
            public List<EImage> ImageElements;
            public EImage SpotOffElement;
            public EImage SpotOnElement;

            public SlideElements()
            {
                this.ImageElements = new List<EImage>();
                OverlayElements = new List<OverlayElements>();
            }
        }

        /// <summary>
        /// A cut-out image file and its pixel size.
        /// </summary>
        private class StripeInfo
        {
            public string FileName { get; set; }

            public Size Size { get; set; }
        }

        /// <summary>
        /// An overlay together with its text element and the rectangle it rests in once shown.
        /// </summary>
        public class OverlayElements
        {
            public ETextBox Element { get; set; }

            public Rect FinalRect { get; set; }

            public Overlay Overlay { get; set; }
        }

        /// <summary>
        /// The window and its view model are created only once. The settings JSON is loaded only on
        /// that first call, and later calls return the same window whatever argument they get.
        /// </summary>
        public Window GetWindow(string templateSettingsJson)
        {
            if (win == null)
            {
                win = new WizardWindow();
                viewModel = win.ViewModel = new WizardWindowViewModel();
                if (!string.IsNullOrEmpty(templateSettingsJson))
                {
                    DiskModel m = new DiskModel();
                    m.Load(templateSettingsJson, win.ViewModel);
                }
            }
            return win;
        }

        public bool GetWizardMode()
        {
            return isWizardMode;
        }

        /// <summary>
        /// Wizard mode hides the window chrome. Removing each handler before adding it keeps
        /// repeated calls from attaching it twice. Turning the mode off leaves the handlers
        /// attached, but they check the flag before raising anything.
        /// </summary>
        public void SetWizardMode(bool wizardMode)
        {
            isWizardMode = wizardMode;
            win.ViewModel.ShowChrome = !isWizardMode;
            if (isWizardMode)
            {
                win.ViewModel.DoOk -= ViewModel_DoOk;
                win.ViewModel.DoOk += ViewModel_DoOk;
                win.ViewModel.DoCancelEvent -= ViewModel_DoCancel;
                win.ViewModel.DoCancelEvent += ViewModel_DoCancel;
            }
        }

        /// <summary>
        /// Raises WizardCancel with a null sender and null arguments.
        /// </summary>
        private void ViewModel_DoCancel(object sender, EventArgs e)
        {
            if (isWizardMode && WizardCancel != null)
                WizardCancel(null, null);
        }

        /// <summary>
        /// Raises WizardFinish with a null sender and null arguments.
        /// </summary>
        private void ViewModel_DoOk(object sender, EventArgs e)
        {
            if (isWizardMode)
            {
                if (WizardFinish != null)
                    WizardFinish(null, null);
            }
        }

        #endregion

        #region GIF Export Methods

        public bool GIFExportEnabled { get { return true; } }
        public void GIFExportDoPrepare(object projectObj)
        {
            Project project = (Project)projectObj;
        }
        /// <summary>
        /// Finds the first timeable event at or after gifTime and uses the storyboard with the same
        /// index. This works because GetResult adds one event per slide and puts the slide
        /// storyboards first. Example: events at 3, 7 and 12 s and gifTime 5 s give the second
        /// storyboard. Times past the last event fall back to the first storyboard.
        /// </summary>
        public void GetStoryboardFor(object projectObj, TimeSpan gifTime, out object sceneObj, out object storyboardObj)
        {
            Project project = (Project)projectObj;

            Scene scene = project.Scenes[0];

            sceneObj = scene;
            storyboardObj = null;

            for (int i = 0; i < scene.TimeableEvents.Count; i++)
            {
                TimeableEvent te = scene.TimeableEvents[i];

                if (gifTime <= te.Time)
                {
                    storyboardObj = scene.Storyboards[i];
                    break;
                }
            }
            if (storyboardObj == null)
                storyboardObj = scene.Storyboards[0];
        }
        /// <summary>
        /// The last timeable event's time equals the total of all display durations. Example: 3, 4
        /// and 5 seconds give 12 s.
        /// </summary>
        public TimeSpan GetGIFDuration(object projectObj)
        {
            Project project = (Project)projectObj;

            Scene scene = project.Scenes[0];
            
            return scene.TimeableEvents[scene.TimeableEvents.Count - 1].Time;
        }
        #endregion


        public void ReActivateAfterCompleted()
        {
         
        }
    }
}
