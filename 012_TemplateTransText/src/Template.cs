/*
 * Turns the slides and text overlays a user sets up in a wizard window into one animation scene.
 * The window and its view model are created once by GetWindow, which also loads saved settings,
 * and are kept in fields. The navigation, query and wizard-mode methods all read that window, so
 * GetWindow or ShowTemplateDialog must run first. GetResult needs the Project property set before
 * it runs, because it writes the stage size onto the project. It then walks the slides in order
 * and passes a running time cursor and z-index by ref through CreateSlide and CreateOverlays, so
 * every element lands on a single main storyboard in time order. The GIF methods read back the
 * first scene and storyboard of a project.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Media;
using System.Drawing;
using Animator.Model;
using System.Timers;
using Awesomium;
using Awesomium.Core;
using System.Globalization;
using Animator.Classes;
using Size = System.Windows.Size;

namespace TemplateTransText
{
    /// <summary>
    /// Implements three template interfaces. State lives in the project, the view model, the wizard
    /// window and a web view that is created lazily.
    /// </summary>
    public class Template : A5Interfaces.ITemplate, A5Interfaces.ITemplate_2, A5Interfaces.ITemplate_3
    {
        /// <summary>
        /// Both wizard events are raised with a null sender and null arguments, and only while
        /// wizard mode is on.
        /// </summary>
        public event EventHandler WizardCancel;
        public event EventHandler WizardFinish;

        /// <summary>
        /// Assigned through the Project property. GetResult writes StageRect here and the element
        /// builders read it back.
        /// </summary>
        Project project;
        /// <summary>
        /// Refers to the same instance as win.ViewModel once GetWindow has run. Save writes it to
        /// disk.
        /// </summary>
        WizardWindowViewModel viewModel;
        /// <summary>
        /// Created on the first CreateOverlays call and then reused for every text measurement in
        /// GetHtmlTextSize.
        /// </summary>
        WebView webView;
        /// <summary>
        /// Created once by GetWindow and cleared by DisposeWindow. Most public members dereference
        /// it without a null check.
        /// </summary>
        WizardWindow win;


        public object CreatedJavaScriptProject
        {
            // Always null, whatever has been built.
            get { return null; }
        }
        public string DisplayName { get { return Properties.Resources.DisplayName; } }
        public object Dummy1
        {
            // Copies the embedded video resource into the temp folder and returns an absolute file
            // URI to it. If a file with that name already exists, it is returned as is and the
            // resource is not read.
            get
            {
                Uri uri = new Uri("pack://application:,,,/TemplateTransText;component/Resources/TemplateTransText.wmv");
                System.Windows.Resources.StreamResourceInfo sri = Application.GetResourceStream(uri);
                string filename = Path.Combine(Path.GetTempPath(), "TemplateTransText.wmv");
                if (File.Exists(filename))
                    return new Uri(filename, UriKind.Absolute);
                else
                {
                    // The cast assumes the resource stream is an UnmanagedMemoryStream. A stream
                    // of any other type makes the getter throw InvalidCastException.
                    using (UnmanagedMemoryStream stream = (UnmanagedMemoryStream)sri.Stream)
                    {
                        // The whole resource is buffered in one byte array sized from the stream
                        // length. The int casts limit it to int.MaxValue bytes.
                        long length = stream.Length;
                        byte[] content = new byte[length];
                        stream.Read(content, 0, (int)length);
                        // FileMode.Create creates the file, or truncates it if it exists. The
                        // stream is flushed and closed by hand rather than through a using block.
                        FileStream fs = new FileStream(filename, FileMode.Create);
                        fs.Write(content, 0, (int)length);
                        fs.Flush();
                        fs.Close();
                    }
                    return new Uri(filename, UriKind.Absolute);
                }
            }
            // Assignments are discarded, so the getter always rebuilds or reuses the temp file.
            set
            {
                // ignore   
            }
        }
        public object Dummy2
        {
            get { return null; }
            set { }
        }
        public object Dummy3
        {
            get { return null; }
            set { }
        }
        public string UniqueName { get { return "TransText"; } }
        public string GroupName { get { return Properties.Resources.GroupName; } }
        public int GroupSortNum { get { return 200; } }
        public bool IsGeneratingFunctions { get { return false; } }
        public bool IsGeneratingScenes { get { return true; } }
        public object Project
        {
            get
            {
                return project;
            }
            set
            {
                // The as cast turns any value that is not a Project into null. GetResult would
                // then fail when it sets StageRect.
                project = value as Project;
            }
        }
        public int SortNum { get { return 100; } }
        public int Version { get { return 1; } }
        public void CleanUp()
        {
        }
        public void Save(string filename)
        {
            // Persists the current view model. viewModel is null until GetWindow has created the
            // window.
            DiskModel model = new DiskModel();
            model.Save(filename, viewModel);
        }
        /// <summary>
        /// Builds or reuses the window and shows it modally. Any result other than OK returns null;
        /// OK returns the GetResult list with its single scene.
        /// </summary>
        public IEnumerable ShowTemplateDialog(string templateSettingsJson)
        {
            // If the window already exists, the settings JSON is ignored and the current state is
            // kept.
            GetWindow(templateSettingsJson);
            win.ShowDialog();
            if (win.Result != MessageBoxResult.OK)
                return null;
            return GetResult();
        }
        public int ProductNr { get { return 101; } }



        /// <summary>
        /// False by default. The two private handlers check it, so WizardCancel and WizardFinish
        /// can only fire while it is true.
        /// </summary>
        bool isWizardMode = false;

        /// <summary>
        /// Preview and save share one condition: the view model must accept moving on from the
        /// slides step.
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
        public void DisposeWindow()
        {
            // Closing the window and clearing the field makes the next GetWindow call build a new
            // window and view model and reload settings.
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
        public IEnumerable GetResult()
        {
            // The scene starts automatically. When its animation ends, LoadScene receives the
            // scene's own IdExt, so the same scene is loaded again.
            Scene scene = new Scene();
            scene.SceneName = DisplayName;
            scene.AutoStart = true;
            scene.OnAnimationFinished = EventTypes.LoadScene;
            scene.OnAnimationFinishedParam = scene.IdExt;
            scene.BackgroundColor = "#ffffff";
            // The stage takes the chosen output format's size. This must happen before the loop,
            // because CreateSlide and CreateOverlays read StageRect for positions and animation
            // targets.
            project.StageRect = new Rect(0, 0, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height);

            // All slide and overlay animations go on this one main storyboard, so its Duration
            // covers the whole show.
            Storyboard sb = new Storyboard();
            sb.Project = project;
            sb.IsMainStoryboard = true;
            sb.Name = Properties.Resources.Hauptzeitleiste;
            sb.Scene = scene;
            scene.Storyboards.Add(sb);

            // The z-index starts at 1 and each new element takes the next number. Later slides and
            // their overlays therefore draw above earlier ones.
            int zIndex = 1;
            TimeSpan slideStart = TimeSpan.Zero;
            foreach (Slide slide in win.ViewModel.SlideShow.Slides)
            {
                // The slide image is built before its overlays, so overlays get higher z-indexes.
                // CreateOverlays also advances slideStart by each overlay's entrance time.
                CreateSlide(win, scene, sb, ref zIndex, ref slideStart, slide);
                CreateOverlays(win.ViewModel, scene, sb, ref zIndex, ref slideStart, slide);
                // Each slide adds its display time plus 0.4 s for the entrance. Example: a slide
                // starting at 0 with DisplayDuration 3 and two overlays of AniDurationIn 5 reaches
                // 1.0 after its overlays and 4.4 here.
                slideStart = slideStart.Add(TimeSpan.FromSeconds(slide.DisplayDuration + 0.4));
            }
            List<Scene> scenes = new List<Scene>();
            scenes.Add(scene);
            return scenes;
        }

        public Window GetWindow(string templateSettingsJson)
        {
            // The window and view model are built only on the first call. Later calls return the
            // same window with its state unchanged.
            if (win == null)
            {
                win = new WizardWindow();
                viewModel = win.ViewModel = new WizardWindowViewModel();
                // With a null or empty settings string, the view model keeps its defaults.
                if (!string.IsNullOrEmpty(templateSettingsJson))
                {
                    DiskModel model = new DiskModel();
                    model.Load(templateSettingsJson, win.ViewModel);
                }
            }
            return win;
        }

        public bool GetWizardMode()
        {
            return isWizardMode;
        }

        /// <summary>
        /// Needs the window to exist. Wizard mode hides the window chrome and routes the view
        /// model's OK and cancel events to WizardFinish and WizardCancel.
        /// </summary>
        public void SetWizardMode(bool wizardMode)
        {
            isWizardMode = wizardMode;
            win.ViewModel.ShowChrome = !isWizardMode;
            if (isWizardMode)
            {
                // Removing each handler before adding it keeps a single subscription when this is
                // called repeatedly. Turning wizard mode off leaves the handlers attached, but
                // they check isWizardMode.
                win.ViewModel.DoOk -= ViewModel_DoOk;
                win.ViewModel.DoOk += ViewModel_DoOk;
                win.ViewModel.DoCancelEvent -= ViewModel_DoCancel;
                win.ViewModel.DoCancelEvent += ViewModel_DoCancel;
            }
        }

        private void ViewModel_DoCancel(object sender, EventArgs e)
        {
            if (isWizardMode && WizardCancel != null)
                WizardCancel(null, null);
        }

        private void ViewModel_DoOk(object sender, EventArgs e)
        {
            if (isWizardMode)
            {
                if (WizardFinish != null)
                    WizardFinish(null, null);
            }
        }

        private void AddClickUrl(EImage el, Slide slide)
        {
            if (!string.IsNullOrEmpty(slide.KlickURL))
            {
                el.OnMouseClick = EventTypes.GoToUrl;
                string url = slide.KlickURL;
                if (!url.Contains(":"))
                    url = "http://" + url;
                el.OnMouseClickParam = url;
            }
        }

        /// <summary>
        /// Holds one cut piece of a slide image: the temp file it was saved to and its pixel size.
        /// </summary>
        class StripeInfo
        {
            public string FileName { get; set; }
            public Size Size { get; set; }
        }
        /// <summary>
        /// Cuts the source image, scaled to the given size, into count horizontal bands and saves
        /// each band as a temp file. Each band is count-th of the height, and the last band takes
        /// the remainder. A 601-pixel-high image cut three ways gives 200, 200 and 201.
        /// </summary>
        private List<StripeInfo> CreateHorizontalImageStripes(int count, Uri source, Size size)
        {
            List<StripeInfo> res = new List<StripeInfo>();
            for (int i = 0; i < count; i++)
            {
                // The source is loaded and scaled again on every pass, so each band starts from a
                // fresh full-size copy.
                Image sourceImage = Image.FromFile(source.OriginalString);
                Image img = new Bitmap((int)size.Width, (int)size.Height);
                using (Graphics g = Graphics.FromImage(img))
                {
                    g.DrawImage(sourceImage, 0, 0, img.Width, img.Height);
                }

                // Integer division. A count larger than the height makes h zero and gives
                // zero-height bitmaps.
                int h = img.Height / count;
                int yScaled = h;
                if (i == count - 1)
                    yScaled = img.Height - (count - 1) * yScaled;

                Bitmap teil = new Bitmap(img.Width, yScaled);
                using (Graphics gO = Graphics.FromImage(teil))
                {
                    // Drawing the full image shifted up by i*h puts band i at the origin of the
                    // smaller bitmap, and everything else falls outside it.
                    gO.DrawImageUnscaled(img, 0, -i * h, img.Width, img.Height);
                }

                // A GUID name with the source extension keeps band files from colliding between
                // slides and calls.
                string filename = Path.GetTempPath() + Guid.NewGuid() + Path.GetExtension(source.OriginalString);
                teil.Save(filename);
                res.Add(new StripeInfo() { FileName = filename, Size = new Size(teil.Width, teil.Height) });
            }
            return res;
        }
        /// <summary>
        /// Lays out a slide's overlays in nine alignment groups, in a fixed order. The order
        /// matters because slideStart advances with each overlay, so groups that come earlier enter
        /// earlier. Overlays whose Alignment matches none of the nine strings are not shown.
        /// </summary>
        private void CreateOverlays(WizardWindowViewModel viewModel, Scene scene, Storyboard sb, ref int zIndex, ref TimeSpan slideStart, Slide slide)
        {
            if (webView == null)
            {
                // The web view is only used to measure text, which is why it is created here
                // before the first GetHtmlTextSize call.
                webView = WebCore.CreateWebView(1000, 100);
            }

            string align = "LeftTop";
            // The lambda captures align. The deferred Where is enumerated inside the call, before
            // align is reassigned, so each group is filtered with its own value.
            IEnumerable<Overlay> overlays = slide.Overlays.Where(ov => ov.Alignment == align);
            CreateOverlays(scene, sb, slide, overlays, align, ref zIndex, ref slideStart, viewModel);

            align = "LeftMiddle";
            overlays = slide.Overlays.Where(ov => ov.Alignment == align);
            CreateOverlays(scene, sb, slide, overlays, align, ref zIndex, ref slideStart, viewModel);

            align = "LeftBottom";
            overlays = slide.Overlays.Where(ov => ov.Alignment == align);
            CreateOverlays(scene, sb, slide, overlays, align, ref zIndex, ref slideStart, viewModel);

            align = "CenterTop";
            overlays = slide.Overlays.Where(ov => ov.Alignment == align);
            CreateOverlays(scene, sb, slide, overlays, align, ref zIndex, ref slideStart, viewModel);

            align = "CenterMiddle";
            overlays = slide.Overlays.Where(ov => ov.Alignment == align);
            CreateOverlays(scene, sb, slide, overlays, align, ref zIndex, ref slideStart, viewModel);

            align = "CenterBottom";
            overlays = slide.Overlays.Where(ov => ov.Alignment == align);
            CreateOverlays(scene, sb, slide, overlays, align, ref zIndex, ref slideStart, viewModel);

            align = "RightTop";
            overlays = slide.Overlays.Where(ov => ov.Alignment == align);
            CreateOverlays(scene, sb, slide, overlays, align, ref zIndex, ref slideStart, viewModel);

            align = "RightMiddle";
            overlays = slide.Overlays.Where(ov => ov.Alignment == align);
            CreateOverlays(scene, sb, slide, overlays, align, ref zIndex, ref slideStart, viewModel);

            align = "RightBottom";
            overlays = slide.Overlays.Where(ov => ov.Alignment == align);
            CreateOverlays(scene, sb, slide, overlays, align, ref zIndex, ref slideStart, viewModel);
        }

        /// <summary>
        /// Builds one text box per overlay in the group, places the group as a vertical stack for
        /// its alignment, and gives each box a Left animation from off-stage to its target.
        /// </summary>
        private void CreateOverlays(Scene scene, Storyboard sb, Slide slide, IEnumerable<Overlay> overlays, string align, ref int zIndex, ref TimeSpan slideStart, WizardWindowViewModel viewModel)
        {
            // totalHeight adds up height plus spacer for every overlay in the group. It is used
            // below to centre or bottom-align the whole stack.
            double totalHeight = 0;
            double spacer = 4;
            List<Element> elements = new List<Element>();
            Dictionary<Element, double> durations = new Dictionary<Element, double>();
            foreach (Overlay ov in overlays)
            {
                #region TextSize
                // Text size is measured in the shared web view with the overlay's font and size,
                // so it follows HTML layout.
                Size size = GetHtmlTextSize(ov.Text, ov.Font, ov.FontSize);
                #endregion

                ETextBox em = new ETextBox();
                em.Name = ov.Text;
                // zIndex is shared by ref, so the overlay boxes continue the numbering after the
                // slide images.
                em.ZIndex = zIndex++;
                // The overlay text goes into the nested table-cell markup as HTML, as written, to
                // centre it vertically inside the box.
                em.InnerHtml = string.Format(@"
<div style=""width:100%; text-align:center; display: table; height: 100%; #position: relative; overflow: hidden;"">
    <div style=""#position: absolute; #top: 50%; display: table-cell; vertical-align: middle;"">
      <div style=""#position: relative; #top: -50%;"">
        {0}
      </div>
    </div>
  </div>", ov.Text);
                // Substring(3) drops the first three characters of the stored colour. For example,
                // "#FF112233" becomes "#112233", so the alpha part is dropped.
                em.BackgroundColor = "#" + ov.BackColor.Substring(3);
                em.FillStyle = FillStyles.Color;
                em.TextColor = "#" + ov.ForeColor.Substring(3);

                // The measured width is padded by one font size and the height by 2 pixels. A
                // 100×20 measurement at font size 16 gives a 116×22 box.
                em.Width = size.Width + ov.FontSize;
                em.TextAlign = "center";
                em.Height = size.Height + 2;
                em.FontFamily = ov.Font;
                em.FontSize = ov.FontSize;

                totalHeight = totalHeight + spacer + em.Height;
                // Boxes aligned Left or Center start just past the left edge at -Width. Boxes
                // aligned Right start just past the right edge, at the stage width.
                if (align.StartsWith("Left"))
                    em.Left = -em.Width;
                else if (align.StartsWith("Right"))
                    em.Left = project.StageRect.Width;
                else if (align.StartsWith("Center"))
                    em.Left = -em.Width;

                // AniDurationIn is in tenths of a second, so 5 becomes a 0.5 s entrance.
                durations.Add(em, ov.AniDurationIn / 10d);

                if (!string.IsNullOrEmpty(ov.KlickURL))
                {
                    em.OnMouseClick = EventTypes.GoToUrl;
                    string url = ov.KlickURL;
                    if (!url.Contains("://"))
                        url = "http://" + url;
                    em.OnMouseClickParam = url;
                }

                elements.Add(em);
            }
            // Top alignment starts the stack at 0. Middle and Bottom use totalHeight as the
            // comments below show.
            double top = 0;
            if (align.EndsWith("Top"))
            {
                top = 0;
            }
            else if (align.EndsWith("Middle"))
            {
                // The stack is centred as a block. For example, on a 400-high stage with two
                // 30-high boxes, totalHeight is 68 and the first box sits at 166.
                top = project.StageRect.Height / 2 - totalHeight / 2;
            }
            else if (align.EndsWith("Bottom"))
            {
                // The stack ends flush with the bottom, including the trailing spacer. With
                // totalHeight 68 on a 400 stage, the first box's top is 332.
                top = project.StageRect.Height - totalHeight;
            }
            // Elements are placed in the order their overlays were enumerated, each one spacer
            // below the previous box.
            foreach (Element em in elements)
            {
                em.Top = top;
                top += spacer + em.Height;
                scene.Elements.Add(em);

                // Animations
                #region Left
                Animation animation = new Animation();
                animation.Element = em;
                animation.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
                animation.Storyboard = sb;
                sb.Animations.Add(animation);

                KeyFrame kf = new KeyFrame();
                // The first key uses a null value at slideStart + 0.4 s, the end of the slide
                // entrance. The box then moves over its own duration.
                kf.KeyTime = TimeSpan.FromSeconds(0.4) + slideStart;
                kf.IsHiddenSbStart = false;
                kf.Animation = animation;
                kf.KeyValue = null;
                kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                animation.KeyFrames.Add(kf);
                AnimationHelper.AdjustPrevNextKeys(kf, animation);

                kf = new KeyFrame();
                kf.KeyTime = TimeSpan.FromSeconds(0.4 + durations[em]) + slideStart;
                kf.IsHiddenSbStart = false;
                kf.Animation = animation;
                // Left ends at 0. Center ends at (stage width - box width) / 2, so a 200-wide box
                // on an 800 stage stops at 300. Right ends flush with the right edge.
                if (align.StartsWith("Left"))
                    kf.KeyValue = 0d;
                else if (align.StartsWith("Center"))
                    kf.KeyValue = project.StageRect.Width / 2 - em.Width / 2;
                else
                    kf.KeyValue = project.StageRect.Width - em.Width;
                kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                animation.KeyFrames.Add(kf);
                AnimationHelper.AdjustPrevNextKeys(kf, animation);

                // Only elements of the last slide get a third, null-valued key one DisplayDuration
                // after arrival. Earlier slides get just two keys.
                if (slide == viewModel.SlideShow.Slides[viewModel.SlideShow.Slides.Count - 1])
                {
                    KeyFrame kfEnd = new KeyFrame();
                    kfEnd.KeyTime = kf.KeyTime + TimeSpan.FromSeconds(slide.DisplayDuration);
                    kfEnd.IsHiddenSbStart = false;
                    kfEnd.Animation = animation;
                    kfEnd.KeyValue = null;
                    kfEnd.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                    animation.KeyFrames.Add(kfEnd);
                    AnimationHelper.AdjustPrevNextKeys(kfEnd, animation);
                }
                #endregion
                // Each overlay shifts the shared cursor by its own duration, so the next overlay
                // starts moving when this one arrives. The shift carries into GetResult and later
                // slides.
                slideStart = slideStart.Add(TimeSpan.FromSeconds(durations[em]));
            }
        }

        /// <summary>
        /// Chooses the element layout by the slide's Transition string. A value that matches no
        /// branch adds no image, but GetResult still advances time for the slide.
        /// </summary>
        private void CreateSlide(WizardWindow win, Scene scene, Storyboard sb, ref int zIndex, ref TimeSpan slideStart, Slide slide)
        {
            if (slide.Transition == "Slide")
            {
                // The "Slide" transition uses a single image scaled to the output format. It
                // starts one stage width to the left and slides to Left 0.
                string filename = CreateSlideImage(slide.SourceFileName, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size);
                EImage img = new EImage();
                img.BackgroundImagePath = filename;
                img.Name = Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString);
                img.Left = -project.StageRect.Width;
                img.Top = 0;
                img.Width = project.StageRect.Width;
                img.Height = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height;
                img.ZIndex = zIndex++;
                AddClickUrl(img, slide);
                scene.Elements.Add(img);

                // Animations
                #region Left
                Animation animation = new Animation();
                animation.Element = img;
                animation.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
                animation.Storyboard = sb;
                sb.Animations.Add(animation);

                KeyFrame kf = new KeyFrame();
                // A null key at slideStart and a 0 key 0.4 s later make the 0.4 s entrance that
                // GetResult adds per slide.
                kf.KeyTime = TimeSpan.Zero + slideStart;
                kf.IsHiddenSbStart = false;
                kf.Animation = animation;
                kf.KeyValue = null;
                kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                animation.KeyFrames.Add(kf);
                AnimationHelper.AdjustPrevNextKeys(kf, animation);

                kf = new KeyFrame();
                kf.KeyTime = TimeSpan.FromSeconds(0.4) + slideStart;
                kf.IsHiddenSbStart = false;
                kf.Animation = animation;
                kf.KeyValue = 0d;
                kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                animation.KeyFrames.Add(kf);
                AnimationHelper.AdjustPrevNextKeys(kf, animation);

                if (slide == win.ViewModel.SlideShow.Slides[win.ViewModel.SlideShow.Slides.Count - 1])
                {
                    KeyFrame kfEnd = new KeyFrame();
                    kfEnd.KeyTime = kf.KeyTime + TimeSpan.FromSeconds(slide.DisplayDuration);
                    kfEnd.IsHiddenSbStart = false;
                    kfEnd.Animation = animation;
                    kfEnd.KeyValue = null;
                    kfEnd.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                    animation.KeyFrames.Add(kfEnd);
                    AnimationHelper.AdjustPrevNextKeys(kfEnd, animation);
                }
                #endregion

                #region Top
                // A Top animation is registered for the image, but no key frames are added to it
                // here.
                Animation animation2 = new Animation();
                animation2.Element = img;
                animation2.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
                animation2.Storyboard = sb;
                sb.Animations.Add(animation2);
                #endregion
            }
            else if (slide.Transition == "StripesHorz")
            {
                // "StripesHorz" cuts the image into three horizontal bands. Even-indexed bands
                // enter from the left, odd-indexed bands from the right, and all reach Left 0
                // after 0.4 s.
                List<StripeInfo> stripes = CreateHorizontalImageStripes(3, slide.SourceFileName, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size);
                int i = 0;
                double top = 0;
                foreach (StripeInfo stripe in stripes)
                {
                    EImage img = new EImage();
                    img.BackgroundImagePath = stripe.FileName;
                    img.Name = Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString) + " " + i;
                    if (i % 2 == 0)
                        img.Left = -project.StageRect.Width;
                    else
                        img.Left = project.StageRect.Width;
                    img.Top = top;
                    // Adding up stripe heights puts each band at its original vertical place. For
                    // a 600-high format, the tops are 0, 200 and 400.
                    top = top + stripe.Size.Height;
                    img.Width = project.StageRect.Width;
                    img.Height = stripe.Size.Height;
                    img.ZIndex = zIndex++;
                    i++;
                    AddClickUrl(img, slide);
                    scene.Elements.Add(img);

                    // Animations
                    #region Left
                    Animation animation = new Animation();
                    animation.Element = img;
                    animation.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
                    animation.Storyboard = sb;
                    sb.Animations.Add(animation);

                    KeyFrame kf = new KeyFrame();
                    kf.KeyTime = TimeSpan.Zero + slideStart;
                    kf.IsHiddenSbStart = false;
                    kf.Animation = animation;
                    kf.KeyValue = null;
                    kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                    animation.KeyFrames.Add(kf);
                    AnimationHelper.AdjustPrevNextKeys(kf, animation);

                    kf = new KeyFrame();
                    kf.KeyTime = TimeSpan.FromSeconds(0.4) + slideStart;
                    kf.IsHiddenSbStart = false;
                    kf.Animation = animation;
                    kf.KeyValue = 0d;
                    kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                    animation.KeyFrames.Add(kf);
                    AnimationHelper.AdjustPrevNextKeys(kf, animation);

                    if (slide == win.ViewModel.SlideShow.Slides[win.ViewModel.SlideShow.Slides.Count - 1])
                    {
                        KeyFrame kfEnd = new KeyFrame();
                        kfEnd.KeyTime = kf.KeyTime + TimeSpan.FromSeconds(slide.DisplayDuration);
                        kfEnd.IsHiddenSbStart = false;
                        kfEnd.Animation = animation;
                        kfEnd.KeyValue = null;
                        kfEnd.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                        animation.KeyFrames.Add(kfEnd);
                        AnimationHelper.AdjustPrevNextKeys(kfEnd, animation);
                    }
                    #endregion

                    #region Top
                    Animation animation2 = new Animation();
                    animation2.Element = img;
                    animation2.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
                    animation2.Storyboard = sb;
                    sb.Animations.Add(animation2);
                    #endregion
                }
            }
            else if (slide.Transition == "StackSlide")
            {
                // "StackSlide" cuts three vertical columns. All start left of the stage at minus
                // their own width, and column i arrives at i times the first column's width after
                // (4+i)/10 s, that is 0.4, 0.5 and 0.6 s.
                List<StripeInfo> stripes = CreateVerticalImageStripes(3, slide.SourceFileName, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size);
                int i = 0;
                foreach (StripeInfo stripe in stripes)
                {
                    EImage img = new EImage();
                    img.BackgroundImagePath = stripe.FileName;
                    img.Name = Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString) + " " + i;
                    img.Left = -stripe.Size.Width;
                    img.Top = 0;
                    img.Width = stripe.Size.Width;
                    img.Height = stripe.Size.Height;
                    img.ZIndex = zIndex++;
                    AddClickUrl(img, slide);
                    scene.Elements.Add(img);

                    // Animations
                    #region Left
                    Animation animation = new Animation();
                    animation.Element = img;
                    animation.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
                    animation.Storyboard = sb;
                    sb.Animations.Add(animation);

                    KeyFrame kf = new KeyFrame();
                    kf.KeyTime = TimeSpan.Zero + slideStart;
                    kf.IsHiddenSbStart = false;
                    kf.Animation = animation;
                    kf.KeyValue = null;
                    kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                    animation.KeyFrames.Add(kf);
                    AnimationHelper.AdjustPrevNextKeys(kf, animation);

                    kf = new KeyFrame();
                    kf.KeyTime = TimeSpan.FromSeconds((4d + i) / 10d) + slideStart;
                    kf.IsHiddenSbStart = false;
                    kf.Animation = animation;
                    // Targets use the first column's width. On a 1000-wide format the columns are
                    // 333, 333 and 334 wide and land at 0, 333 and 666, so the wider last column
                    // still reaches the right edge.
                    kf.KeyValue = i * stripes[0].Size.Width;
                    kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                    animation.KeyFrames.Add(kf);
                    AnimationHelper.AdjustPrevNextKeys(kf, animation);

                    if (slide == win.ViewModel.SlideShow.Slides[win.ViewModel.SlideShow.Slides.Count - 1])
                    {
                        KeyFrame kfEnd = new KeyFrame();
                        kfEnd.KeyTime = kf.KeyTime + TimeSpan.FromSeconds(slide.DisplayDuration);
                        kfEnd.IsHiddenSbStart = false;
                        kfEnd.Animation = animation;
                        kfEnd.KeyValue = null;
                        kfEnd.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                        animation.KeyFrames.Add(kfEnd);
                        AnimationHelper.AdjustPrevNextKeys(kfEnd, animation);
                    }
                    #endregion

                    #region Top
                    Animation animation2 = new Animation();
                    animation2.Element = img;
                    animation2.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
                    animation2.Storyboard = sb;
                    sb.Animations.Add(animation2);
                    #endregion
                    i++;
                }
            }
            else if (slide.Transition == "Slats")
            {
                // "Slats" cuts ten vertical columns and places each one at its final position,
                // hidden and turned 90 degrees by DrehungY. Each column appears at +0.1 s and
                // turns to 0 by +0.4 s.
                List<StripeInfo> stripes = CreateVerticalImageStripes(10, slide.SourceFileName, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size);
                int i = 0;
                foreach (StripeInfo stripe in stripes)
                {
                    EImage img = new EImage();
                    img.BackgroundImagePath = stripe.FileName;
                    img.Name = Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString) + " " + i;
                    // Positions use the first column's width. On a 1000-wide format each column is
                    // 100 wide and column i sits at i*100.
                    img.Left = i * stripes[0].Size.Width;
                    img.Top = 0;
                    img.Width = stripe.Size.Width;
                    img.Height = stripe.Size.Height;
                    img.DrehungY = 90;
                    img.Visible = false;
                    img.ZIndex = zIndex++;
                    AddClickUrl(img, slide);
                    scene.Elements.Add(img);

                    #region Visible
                    Animation animation3 = new Animation();
                    animation3.Element = img;
                    animation3.Property = AnimatableProperties.Instance.GetPropertyByName("Visible");
                    animation3.Storyboard = sb;
                    sb.Animations.Add(animation3);

                    KeyFrame kf = new KeyFrame();
                    // The Visible keys go from null at slideStart to true at +0.1 s, so each
                    // column shows up just as its rotation begins.
                    kf.KeyTime = TimeSpan.FromSeconds(0) + slideStart;
                    kf.IsHiddenSbStart = false;
                    kf.Animation = animation3;
                    kf.KeyValue = null;
                    kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                    animation3.KeyFrames.Add(kf);
                    AnimationHelper.AdjustPrevNextKeys(kf, animation3);

                    kf = new KeyFrame();
                    kf.KeyTime = TimeSpan.FromSeconds(0.1) + slideStart;
                    kf.IsHiddenSbStart = false;
                    kf.Animation = animation3;
                    kf.KeyValue = true;
                    kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                    animation3.KeyFrames.Add(kf);
                    AnimationHelper.AdjustPrevNextKeys(kf, animation3);
                    #endregion

                    #region DrehungY
                    Animation animation2 = new Animation();
                    animation2.Element = img;
                    animation2.Property = AnimatableProperties.Instance.GetPropertyByName("DrehungY");
                    animation2.Storyboard = sb;
                    sb.Animations.Add(animation2);

                    // The rotation runs from +0.1 s to +0.4 s, so it ends at the same moment as
                    // the other transitions' 0.4 s entrance.
                    kf = new KeyFrame();
                    kf.KeyTime = TimeSpan.FromSeconds(0.1) + slideStart;
                    kf.IsHiddenSbStart = false;
                    kf.Animation = animation2;
                    kf.KeyValue = null;
                    kf.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                    animation2.KeyFrames.Add(kf);
                    AnimationHelper.AdjustPrevNextKeys(kf, animation2);

                    KeyFrame kf2 = new KeyFrame();
                    kf2.KeyTime = TimeSpan.FromSeconds(0.4) + slideStart;
                    kf2.IsHiddenSbStart = false;
                    kf2.Animation = animation2;
                    kf2.KeyValue = 0d;
                    kf2.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                    animation2.KeyFrames.Add(kf2);
                    AnimationHelper.AdjustPrevNextKeys(kf2, animation2);

                    if (slide == win.ViewModel.SlideShow.Slides[win.ViewModel.SlideShow.Slides.Count - 1])
                    {
                        KeyFrame kf3 = new KeyFrame();
                        kf3.KeyTime = kf2.KeyTime + TimeSpan.FromSeconds(slide.DisplayDuration);
                        kf3.IsHiddenSbStart = false;
                        kf3.Animation = animation2;
                        kf3.KeyValue = null;
                        kf3.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                        animation2.KeyFrames.Add(kf3);
                        AnimationHelper.AdjustPrevNextKeys(kf3, animation2);
                    }
                    #endregion

                    #region Left
                    // Left and Top animations are registered for each column without key frames.
                    Animation animationLeft = new Animation();
                    animationLeft.Element = img;
                    animationLeft.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
                    animationLeft.Storyboard = sb;
                    sb.Animations.Add(animationLeft);
                    #endregion

                    #region Top
                    Animation animationTop = new Animation();
                    animationTop.Element = img;
                    animationTop.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
                    animationTop.Storyboard = sb;
                    sb.Animations.Add(animationTop);
                    #endregion
                    i++;
                }
            }
        }

        /// <summary>
        /// Scales the source to the format size and saves the result as a temp file named by a GUID
        /// with no extension. The slide image element uses that path.
        /// </summary>
        private string CreateSlideImage(Uri source, Size size)
        {
            Image sourceImage = Image.FromFile(source.OriginalString);
            Image img = new Bitmap((int)size.Width, (int)size.Height);
            using (Graphics g = Graphics.FromImage(img))
            {
                g.DrawImage(sourceImage, 0, 0, img.Width, img.Height);
            }
            string filename = Path.GetTempPath() + Guid.NewGuid();
            img.Save(filename);
            return filename;
        }

        /// <summary>
        /// Works like the horizontal version but by width. Column i is copied by drawing the full
        /// image shifted left by i*w, and the last column takes the remainder. A 1000-wide image
        /// cut 3 ways gives 333, 333 and 334.
        /// </summary>
        private List<StripeInfo> CreateVerticalImageStripes(int count, Uri source, Size size)
        {
            List<StripeInfo> res = new List<StripeInfo>();
            for (int i = 0; i < count; i++)
            {
                Image sourceImage = Image.FromFile(source.OriginalString);
                Image img = new Bitmap((int)size.Width, (int)size.Height);
                using (Graphics g = Graphics.FromImage(img))
                {
                    g.DrawImage(sourceImage, 0, 0, img.Width, img.Height);
                }

                int w = img.Width / count;
                int xScaled = w;
                if (i == count - 1)
                    xScaled = img.Width - (count - 1) * xScaled;
                
                Bitmap teil = new Bitmap(xScaled, img.Height);
                using (Graphics gO = Graphics.FromImage(teil))
                {
                    gO.DrawImageUnscaled(img, -i * w, 0, img.Width, img.Height);
                }

                string filename = Path.GetTempPath() + Guid.NewGuid() + Path.GetExtension(source.OriginalString);
                teil.Save(filename);
                res.Add(new StripeInfo() { FileName = filename, Size = new Size(teil.Width, teil.Height) });
            }
            return res;
        }

        /// <summary>
        /// Measures rendered text by loading a hidden div into the shared web view and reading its
        /// client size through JavaScript. It needs webView to exist already, which CreateOverlays
        /// ensures, and it blocks the calling thread while the page loads.
        /// </summary>
        private Size GetHtmlTextSize(string text, string fontName, double fontSize)
        {
            #region HTML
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
            #endregion
            // The text replaces the LETEXT placeholder as raw HTML, so markup in overlay text is
            // laid out as markup when measured.
            html = html.Replace("LETEXT", text);
            webView.LoadHTML(html);
            // The view is driven by calling WebCore.Update every 20 ms on this thread until the
            // page has finished loading and the DOM is ready.
            while (webView.IsLoadingPage || !webView.IsDomReady)
            {
                System.Threading.Thread.Sleep(20);
                WebCore.Update();
            }
            // The font size is formatted with the invariant culture, so 12.5 goes to JavaScript as
            // "12.5" rather than "12,5", which would split into two arguments. The font name is
            // passed in single quotes.
            JSValue resw = webView.ExecuteJavascriptWithResult("measureWidth(" + fontSize.ToString(CultureInfo.InvariantCulture) + ", '" + fontName + "')");
            JSValue resh = webView.ExecuteJavascriptWithResult("measureHeight(" + fontSize.ToString(CultureInfo.InvariantCulture) + ", '" + fontName + "')");
            // Each script returns the client size plus 1. Only the width is then scaled by 1.1, so
            // a 99-pixel client width becomes (99+1)*1.1 = 110.
            Size textSize = new Size(resw.ToDouble() * 1.1, resh.ToDouble());
            return textSize;
        }

        public bool GIFExportEnabled
        {
            get
            {
                // GIF export is reported as available for every project.
                return true;
            }
        }
        public void GIFExportDoPrepare(object projectObj)
        {
            // Only casts the argument. An object that is not a Project throws
            // InvalidCastException, and nothing else is prepared.
            Project hlpProject = (Project)projectObj;
        }
        /// <summary>
        /// Returns the first scene and its first storyboard whatever gifTime is. That matches
        /// GetResult, which builds one scene whose only storyboard is the main one.
        /// </summary>
        public void GetStoryboardFor(object projectObj, TimeSpan gifTime, out object sceneObj, out object storyboardObj)
        {
            Project hlpProject = (Project)projectObj;
            sceneObj = hlpProject.Scenes[0];
            storyboardObj = hlpProject.Scenes[0].Storyboards[0];
        }
        /// <summary>
        /// The GIF length is the Duration of that same first storyboard, so it follows the last key
        /// frame placed by the slide and overlay builders.
        /// </summary>
        public TimeSpan GetGIFDuration(object projectObj)
        {
            Project hlpProject = (Project)projectObj;
            return hlpProject.Scenes[0].Storyboards[0].Duration;
        }
        public void ReActivateAfterCompleted()
        {

        }
    }
}
