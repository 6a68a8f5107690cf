/*
 * Turns a set of wizard-edited slides into animator scenes, one per slide, and plugs that into a
 * host through three template interfaces. GetWindow must run first: it creates the wizard window,
 * its SlideShow view model and the temp-file list, and most other members dereference the window
 * without checking it. GetResult walks the slides in SortNum order and builds a scene for each.
 * Each scene holds a centred image, previous/next button images that fade on hover, and an
 * optional title bar that slides in. After all scenes exist, the buttons are linked into a ring.
 * The GIF export members assume a fixed five seconds per scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Animator.Model;
using A5Interfaces;
using System.IO;
using System.Collections;
using System.Windows.Media.Imaging;
using Animator.Classes;
using System.Windows.Resources;

namespace TemplateSlideShow
{
    /// <summary>
    /// State is shared across calls through win, project and tempFiles, so the host is expected to
    /// set Project and call GetWindow before the dialog, wizard or result members.
    /// </summary>
    public class Template : ITemplate, ITemplate_2, ITemplate_3
    {
        /// <summary>
        /// Changed only by SetWizardMode; the DoOk and DoCancel handlers check it before raising
        /// WizardFinish or WizardCancel.
        /// </summary>
        private bool isWizardMode = false;
        /// <summary>
        /// Built once by GetWindow and reused until DisposeWindow sets it back to null; Save,
        /// GetResult, SetWizardMode and all Can/Do members except CanNext use it without a null
        /// check.
        /// </summary>
        private WizardWindow win;
        /// <summary>
        /// Assigned through the Project property, so it is null until the host sets it; GetWindow
        /// and GetResult read its StageRect for sizing and layout.
        /// </summary>
        private Project project;
        /// <summary>
        /// Null until GetWindow first builds the window, and replaced with a fresh list whenever
        /// the window is rebuilt; GetResult appends to it and CleanUp deletes its entries.
        /// </summary>
        private List<String> tempFiles;

        #region ITemplate Members

        public string UniqueName
        {
            get { return "SlideShow"; }
        }

        public object CreatedJavaScriptProject
        {
            get { return null; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.Diashow; }
        }

        public object Dummy1
        {
            get {
                // Pack URI into this assembly's embedded resources; the getter copies that
                // resource to the temp folder and returns the copy's path.
                Uri uri = new Uri("pack://application:,,,/TemplateSlideShow;component/Resources/TemplateSlideShow.wmv");
                StreamResourceInfo info = Application.GetResourceStream(uri);
                string file = Path.Combine(Path.GetTempPath(), "TemplateSlideShow.wmv");
                // When a file of this name is already in the temp folder, its URI is returned as
                // is and the resource is not copied again.
                if (File.Exists(file))
                    return new Uri(file, UriKind.Absolute);

                // The cast requires the resource stream to be an UnmanagedMemoryStream; any other
                // stream type makes it throw InvalidCastException.
                using (UnmanagedMemoryStream myStream = (UnmanagedMemoryStream)info.Stream)
                {
                    // covert stream to byte
                    long len = myStream.Length;
                    byte[] data = new byte[len];
                    // The whole resource is read with a single Read call, and the length is cast
                    // to int, so the resource size must fit in an int.
                    myStream.Read(data, 0, (int)len);

                    // FileMode.Create creates the file or truncates an existing one before
                    // writing.
                    FileStream writer = new FileStream(file, FileMode.Create);
                    writer.Write(data, 0, (int)len);
                    writer.Flush();
                    writer.Close();
                }
                return new Uri(file, UriKind.Absolute);
            } 
            // Assignments are ignored, as they are for Dummy2 and Dummy3.
            set { }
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
            // The `as` cast stores null when the host passes anything that is not a Project.
            set { project = value as Project; }
        }

        public int SortNum
        {
            get { return 100; }
        }

        public int Version
        {
            get { return 1; }
        }

        /// <summary>
        /// Only files that still exist are deleted, and the list is not cleared, so repeated calls
        /// check the same paths again. tempFiles must already exist, so GetWindow has to have run.
        /// </summary>
        public void CleanUp()
        {
            foreach (string file in tempFiles)
                if (File.Exists(file))
                    File.Delete(file);
        }

        /// <summary>
        /// Writes the wizard view model together with the current stage rectangle through
        /// DiskModel; both win and project must be set.
        /// </summary>
        public void Save(string filename)
        {
            DiskModel diskModel = new DiskModel();
            diskModel.Save(filename, win.ViewModel, project.StageRect);
        }

        /// <summary>
        /// Opens the window modally. It returns null unless the window's Result is OK, and
        /// otherwise returns the scene list from GetResult. Because GetWindow reuses an existing
        /// window, the settings JSON only takes effect when the window is first built.
        /// </summary>
        public IEnumerable ShowTemplateDialog(string templateSettingsJson)
        {
            GetWindow(templateSettingsJson);
            win.ShowDialog();
            if (win.Result != MessageBoxResult.OK)
                return null;
            else
                return GetResult();
            
        }

        #endregion

        #region ITemplate_2 Members

        public int ProductNr
        {
            get { return 100; }
        }

        /// <summary>
        /// Makes one pass over the slides to build all scenes, collecting each scene's prev and
        /// next buttons at the same index. A second pass then fills in the click targets, which
        /// needs every scene's IdExt to exist first. Each call adds the slide files to tempFiles
        /// again.
        /// </summary>
        public IEnumerable GetResult()
        {
            List<Scene> Scenes = new List<Scene>();
            List<EImage> btnNext = new List<EImage>();
            List<EImage> btnPrev = new List<EImage>();

            // LINQ OrderBy is stable, so slides with equal SortNum keep their view-model order.
            foreach (Slide slide in win.ViewModel.Slides.OrderBy((slide) => slide.SortNum))
            {
                // Restarts for every scene, so the stacking is image 1, prev 2, next 3 and title 4
                // when there is a title.
                int zIndex = 1;
                // Both of the slide's files are queued for deletion by CleanUp, although the scene
                // image refers to slide.FileName.
                tempFiles.Add(slide.ThumbName);
                tempFiles.Add(slide.FileName);

                Scene s = new Scene();
                // The scene takes the source file name without its extension, so two slides from
                // files with the same name get the same scene and image names.
                s.SceneName = Path.GetFileNameWithoutExtension(slide.SourceFileName);
                s.AutoStart = true;
                s.BackgroundColor = "#000000";

                Storyboard Main = new Storyboard();
                Main.Project = project;
                Main.IsMainStoryboard = true;
                Main.Name = Properties.Resources.Hauptzeitleiste;
                Main.Scene = s;
                s.Storyboards.Add(Main);

                EImage image = new EImage();
                image.BackgroundImagePath = slide.FileName;
                image.Name = Path.GetFileNameWithoutExtension(slide.SourceFileName);
                // Centres the slide on the stage. For example, an 800x600 stage and a 400x300
                // ResultingSize give Left = 400 - 200 = 200 and Top = 300 - 150 = 150.
                image.Left = (project.StageRect.Width / 2d) - (slide.ResultingSize.Width / 2d);
                image.Top = (project.StageRect.Height / 2d) - (slide.ResultingSize.Height / 2d);
                image.Width = slide.ResultingSize.Width;
                image.Height = slide.ResultingSize.Height;
                image.ZIndex = zIndex++;
                s.Elements.Add(image);
                // Left and Top animations are registered on the main storyboard without any key
                // frames, here and for both buttons and the title.
                Animation Left4 = new Animation();
                Left4.Element = image;
                Left4.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
                Left4.Storyboard = Main;
                Main.Animations.Add(Left4);
                Animation Top4 = new Animation();
                Top4.Element = image;
                Top4.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
                Top4.Storyboard = Main;
                Main.Animations.Add(Top4);

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes the image completely at EndInit, so Width and Height can be read
                // right away and the encoder gets fully loaded pixels.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;

                // Take Template Item Image and convert it to temp *.png file!
                bitmap.UriSource = new Uri("pack://application:,,,/TemplateSlideShow;component/Images/btn_prev.png");
                bitmap.EndInit();
                PngBitmapEncoder png = new PngBitmapEncoder();
                // This is one fixed temp path for every scene, so each loop iteration rewrites the
                // same file; the Contains check keeps the path in tempFiles only once.
                string pngFile = Path.Combine(Path.GetTempPath(), "bt_prev.png");
                if (!tempFiles.Contains(pngFile))
                    tempFiles.Add(pngFile);
                png.Frames.Add(BitmapFrame.Create(bitmap));
                using (var stream = new FileStream(pngFile, FileMode.Create))
                {
                    png.Save(stream);
                }

                EImage Prev = new EImage();
                Prev.BackgroundImagePath = pngFile;
                Prev.Name = "bt_prev";
                Prev.Left = 0;
                // Pinned to the left edge and centred vertically using the bitmap's size. For
                // example, a 600-high stage and a 64-high bitmap give Top = 300 - 32 = 268.
                Prev.Top = (project.StageRect.Height / 2d) - (bitmap.Height / 2d);
                Prev.Width = bitmap.Width;
                Prev.Height = bitmap.Height;
                // The resting opacity of 0.2 matches the first key of the hover-over storyboard
                // and the last key of the hover-out storyboard.
                Prev.Opacity = 0.2;
                Prev.ZIndex = zIndex++;
                // A click loads a scene; the target in OnMouseClickParam is filled in only by the
                // linking loop after this one.
                Prev.OnMouseClick = EventTypes.LoadScene;
                Prev.OnMouseClickTransDuration = 1000;
                // The transition is found by its localized display name, so it is whatever
                // TransitionCollection registers under TransLeft's string.
                Prev.OnMouseClickTransition = Animator.Model.TransitionCollection.Instance.GetTransitionByDisplayName(A5Model.Properties.Strings.TransLeft);
                btnPrev.Add(Prev);
                s.Elements.Add(Prev);
                Animation Left3 = new Animation();
                Left3.Element = Prev;
                Left3.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
                Left3.Storyboard = Main;
                Main.Animations.Add(Left3);
                Animation Top3 = new Animation();
                Top3.Element = Prev;
                Top3.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
                Top3.Storyboard = Main;
                Main.Animations.Add(Top3);
                Storyboard OnOver1 = new Storyboard();
                OnOver1.Project = project;
                OnOver1.IsMainStoryboard = false;
                OnOver1.Name = "bt_prev_over";
                OnOver1.Scene = s;
                s.Storyboards.Add(OnOver1);
                Animation Opacity = new Animation();
                Opacity.Element = Prev;
                Opacity.Property = AnimatableProperties.Instance.GetPropertyByName("Opacity");
                Opacity.Storyboard = OnOver1;
                OnOver1.Animations.Add(Opacity);
                // The hover-over keys are: a hidden start key at 0 with 0.2, a key at 0 with a
                // null value, and a key at 200 ms with 1.0. Opacity therefore ends at full
                // strength 200 ms in.
                KeyFrame og1k1 = new KeyFrame();
                og1k1.KeyTime = new TimeSpan(0, 0, 0);
                og1k1.IsHiddenSbStart = true;
                og1k1.Animation = Opacity;
                og1k1.KeyValue = 0.2;
                og1k1.TimingFunction = new EasingItem("Linear", Easing.EasingType.Linear);
                Opacity.KeyFrames.Add(og1k1);
                // AdjustPrevNextKeys is called after every key is added, and AdjustDuration once
                // after the last key; every opacity storyboard here follows that same order.
                AnimationHelper.AdjustPrevNextKeys(og1k1, Opacity);

                KeyFrame og1k2 = new KeyFrame();
                og1k2.KeyTime = new TimeSpan(0, 0, 0);
                og1k2.IsHiddenSbStart = false;
                og1k2.Animation = Opacity;
                og1k2.KeyValue = null;
                og1k2.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                Opacity.KeyFrames.Add(og1k2);
                AnimationHelper.AdjustPrevNextKeys(og1k2, Opacity);

                KeyFrame og1k3 = new KeyFrame();
                og1k3.KeyTime = new TimeSpan(0, 0, 0, 0, 200);
                og1k3.IsHiddenSbStart = false;
                og1k3.Animation = Opacity;
                og1k3.KeyValue = 1.0;
                og1k3.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                Opacity.KeyFrames.Add(og1k3);
                AnimationHelper.AdjustPrevNextKeys(og1k3, Opacity);
                AnimationHelper.AdjustDuration(Opacity);

                Prev.OnMouseOver = EventTypes.LoadTimeLine;
                // Hovering runs the timeline whose IdExt is stored as a string parameter.
                Prev.OnMouseOverParam = OnOver1.IdExt.ToString();
                Storyboard OnOut1 = new Storyboard();
                OnOut1.Project = project;
                OnOut1.IsMainStoryboard = false;
                OnOut1.Name = "bt_prev_out";
                OnOut1.Scene = s;
                s.Storyboards.Add(OnOut1);
                // The variable is reused for a fresh animation; the earlier one stays registered
                // in OnOver1.
                Opacity = new Animation();
                Opacity.Element = Prev;
                Opacity.Property = AnimatableProperties.Instance.GetPropertyByName("Opacity");
                Opacity.Storyboard = OnOut1;
                OnOut1.Animations.Add(Opacity);
                // The hover-out keys run the other way: a hidden start at 1.0, 1.0 at 0, and 0.2
                // at 200 ms, which returns the button to its resting opacity.
                KeyFrame og2k1 = new KeyFrame();
                og2k1.KeyTime = new TimeSpan(0, 0, 0);
                og2k1.IsHiddenSbStart = true;
                og2k1.Animation = Opacity;
                og2k1.KeyValue = 1.0;
                og2k1.TimingFunction = new EasingItem("Linear", Easing.EasingType.Linear);
                Opacity.KeyFrames.Add(og2k1);
                AnimationHelper.AdjustPrevNextKeys(og2k1, Opacity);

                KeyFrame og2k2 = new KeyFrame();
                og2k2.KeyTime = new TimeSpan(0, 0, 0);
                og2k2.IsHiddenSbStart = false;
                og2k2.Animation = Opacity;
                og2k2.KeyValue = 1.0;
                og2k2.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                Opacity.KeyFrames.Add(og2k2);
                AnimationHelper.AdjustPrevNextKeys(og2k2, Opacity);

                KeyFrame og2k3 = new KeyFrame();
                og2k3.KeyTime = new TimeSpan(0, 0, 0, 0, 200);
                og2k3.IsHiddenSbStart = false;
                og2k3.Animation = Opacity;
                og2k3.KeyValue = 0.2;
                og2k3.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                Opacity.KeyFrames.Add(og2k3);
                AnimationHelper.AdjustPrevNextKeys(og2k3, Opacity);
                AnimationHelper.AdjustDuration(Opacity);

                Prev.OnMouseOut = EventTypes.LoadTimeLine;
                Prev.OnMouseOutParam = OnOut1.IdExt.ToString();

                // Repeats the prev-button steps for the next button: export the PNG to temp, then
                // build the element, its position animations and its over and out storyboards.
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                // Take Template Item Image and convert it to temp *.png file!
                bitmap.UriSource = new Uri("pack://application:,,,/TemplateSlideShow;component/Images/btn_next.png");
                bitmap.EndInit();
                png = new PngBitmapEncoder();
                pngFile = Path.Combine(Path.GetTempPath(), "bt_next.png");
                if (!tempFiles.Contains(pngFile))
                    tempFiles.Add(pngFile);
                png.Frames.Add(BitmapFrame.Create(bitmap));
                using (var stream = new FileStream(pngFile, FileMode.Create))
                {
                    png.Save(stream);
                }

                EImage Next = new EImage();
                Next.BackgroundImagePath = pngFile;
                Next.Name = "bt_next";
                // Right-aligned against the stage. For example, an 800-wide stage and a 64-wide
                // bitmap give Left = 736.
                Next.Left = project.StageRect.Width - bitmap.Width;
                Next.Top = (project.StageRect.Height / 2d) - (bitmap.Height / 2d);
                Next.Width = bitmap.Width;
                Next.Height = bitmap.Height;
                Next.Opacity = 0.2;
                Next.ZIndex = zIndex++;
                Next.OnMouseClick = EventTypes.LoadScene;
                Next.OnMouseClickTransDuration = 1000;
                Next.OnMouseClickTransition = Animator.Model.TransitionCollection.Instance.GetTransitionByDisplayName(A5Model.Properties.Strings.TransRight);
                s.Elements.Add(Next);
                btnNext.Add(Next);
                Animation Left2 = new Animation();
                Left2.Element = Next;
                Left2.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
                Left2.Storyboard = Main;
                Main.Animations.Add(Left2);
                Animation Top2 = new Animation();
                Top2.Element = Next;
                Top2.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
                Top2.Storyboard = Main;
                Main.Animations.Add(Top2);                

                // This storyboard and the OnOut storyboard below use the same key values and
                // timings as bt_prev_over and bt_prev_out, but target Next.
                Storyboard OnOver = new Storyboard();
                OnOver.Project = project;
                OnOver.IsMainStoryboard = false;
                OnOver.Name = "bt_next_over";
                OnOver.Scene = s;
                s.Storyboards.Add(OnOver);
                Opacity = new Animation();
                Opacity.Element = Next;
                Opacity.Property = AnimatableProperties.Instance.GetPropertyByName("Opacity");
                Opacity.Storyboard = OnOver;
                OnOver.Animations.Add(Opacity);
                KeyFrame k1 = new KeyFrame();
                k1.KeyTime = new TimeSpan(0, 0, 0);
                k1.IsHiddenSbStart = true;
                k1.Animation = Opacity;
                k1.KeyValue = 0.2;
                k1.TimingFunction = new EasingItem("Linear", Easing.EasingType.Linear);
                Opacity.KeyFrames.Add(k1);
                AnimationHelper.AdjustPrevNextKeys(k1, Opacity);

                KeyFrame k2 = new KeyFrame();
                k2.KeyTime = new TimeSpan(0, 0, 0);
                k2.IsHiddenSbStart = false;
                k2.Animation = Opacity;
                k2.KeyValue = null;
                k2.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                Opacity.KeyFrames.Add(k2);
                AnimationHelper.AdjustPrevNextKeys(k2, Opacity);

                KeyFrame k3 = new KeyFrame();
                k3.KeyTime = new TimeSpan(0, 0, 0, 0, 200);
                k3.IsHiddenSbStart = false;
                k3.Animation = Opacity;
                k3.KeyValue = 1.0;
                k3.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                Opacity.KeyFrames.Add(k3);
                AnimationHelper.AdjustPrevNextKeys(k3, Opacity);
                AnimationHelper.AdjustDuration(Opacity);

                
                Next.OnMouseOver = EventTypes.LoadTimeLine;
                Next.OnMouseOverParam = OnOver.IdExt.ToString();
                Storyboard OnOut = new Storyboard();
                OnOut.Project = project;
                OnOut.IsMainStoryboard = false;
                OnOut.Name = "bt_next_out";
                OnOut.Scene = s;
                s.Storyboards.Add(OnOut);
                Opacity = new Animation();
                Opacity.Element = Next;
                Opacity.Property = AnimatableProperties.Instance.GetPropertyByName("Opacity");
                Opacity.Storyboard = OnOut;
                OnOut.Animations.Add(Opacity);
                KeyFrame k2_1 = new KeyFrame();
                k2_1.KeyTime = new TimeSpan(0, 0, 0);
                k2_1.IsHiddenSbStart = true;
                k2_1.Animation = Opacity;
                k2_1.KeyValue = 1.0;
                k2_1.TimingFunction = new EasingItem("Linear", Easing.EasingType.Linear);
                Opacity.KeyFrames.Add(k2_1);
                AnimationHelper.AdjustPrevNextKeys(k2_1, Opacity);

                KeyFrame k2_2 = new KeyFrame();
                k2_2.KeyTime = new TimeSpan(0, 0, 0);
                k2_2.IsHiddenSbStart = false;
                k2_2.Animation = Opacity;
                k2_2.KeyValue = 1.0;
                k2_2.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                Opacity.KeyFrames.Add(k2_2);
                AnimationHelper.AdjustPrevNextKeys(k2_2, Opacity);

                KeyFrame k2_3 = new KeyFrame();
                k2_3.KeyTime = new TimeSpan(0, 0, 0, 0, 200);
                k2_3.IsHiddenSbStart = false;
                k2_3.Animation = Opacity;
                k2_3.KeyValue = 0.2;
                k2_3.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);
                Opacity.KeyFrames.Add(k2_3);
                AnimationHelper.AdjustPrevNextKeys(k2_3, Opacity);
                AnimationHelper.AdjustDuration(Opacity);

                Next.OnMouseOut = EventTypes.LoadTimeLine;
                Next.OnMouseOutParam = OnOut.IdExt.ToString();

                // A title bar is added only when the slide has a non-empty title; otherwise the
                // scene has three elements.
                if (!String.IsNullOrEmpty(slide.Title))
                {
                    ETextBox title = new ETextBox();
                    title.Name = Properties.Resources.Titel;
                    title.Width = project.StageRect.Width;
                    title.Height = 30;
                    title.Left = 0;
                    title.BackgroundColor = "#000000";
                    title.FillStyle = FillStyles.Color;
                    title.Opacity = 0.7;
                    title.TextColor = "#ffffff";
                    title.LineHeight = 1.8;
                    title.FontSize = 16;
                    // The bar starts with its top at the stage height, that is, just below the
                    // visible stage.
                    title.Top = project.StageRect.Height;
                    // The title text is wrapped in a div with a 10px left margin.
                    title.InnerHtml = "<div style=\"margin-left:10px\">" + slide.Title + "</div>";
                    title.ZIndex = zIndex++;
                    s.Elements.Add(title);
                    Animation Left1 = new Animation();
                    Left1.Element = title;
                    Left1.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
                    Left1.Storyboard = Main;
                    Main.Animations.Add(Left1);
                    Animation Top1 = new Animation();
                    Top1.Element = title;
                    Top1.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
                    Top1.Storyboard = Main;
                    Main.Animations.Add(Top1);
                    // Top keys sit at 0.7 s (null value) and 1 s. The 1 s value puts the bar's
                    // bottom on the image's bottom: with image Top 150 and Height 300 it is 150 +
                    // 300 - 30 = 420.
                    KeyFrame k04 = new KeyFrame();
                    k04.KeyTime = TimeSpan.FromSeconds(0.7);
                    k04.KeyValue = null;
                    k04.Animation = Top1;
                    k04.TimingFunction = new EasingItem("Linear", Easing.EasingType.Linear);
                    Top1.KeyFrames.Add(k04);
                    AnimationHelper.AdjustPrevNextKeys(k04, Top1);

                    KeyFrame k14 = new KeyFrame();
                    k14.KeyTime = TimeSpan.FromSeconds(1);
                    k14.KeyValue = image.Top + image.Height - title.Height;
                    k14.Animation = Top1;
                    k14.TimingFunction = new EasingItem("Linear", Easing.EasingType.Linear);
                    Top1.KeyFrames.Add(k14);
                    AnimationHelper.AdjustPrevNextKeys(k14, Top1);
                }

                Scenes.Add(s);
            }

            // btnPrev and btnNext have one entry per scene, in scene order, so index n matches
            // Scenes[n]. With three scenes, prev goes 0→2, 1→0, 2→1 and next goes 0→1, 1→2, 2→0. A
            // single scene links both buttons to itself. With no slides the loop never runs and an
            // empty list is returned.
            int n = 0;
            foreach (EImage prev in btnPrev)
            {
                EImage next = btnNext[n];

                if (n == 0) {
                    prev.OnMouseClickParam = Scenes.Last().IdExt.ToString();
                }
                else {
                    prev.OnMouseClickParam = Scenes[n - 1].IdExt.ToString();
                }

                if (n == btnNext.Count - 1) {
                    next.OnMouseClickParam = Scenes.First().IdExt.ToString();
                }
                else {
                    next.OnMouseClickParam = Scenes[n + 1].IdExt.ToString();
                }
                n++;
            }

            return Scenes;
        }

        #endregion

        #region ITemplate_3 Members

        /// <summary>
        /// Builds the window only when none exists. When the settings JSON is non-empty, DiskModel
        /// fills the new view model and a stage rectangle, and that rectangle replaces
        /// project.StageRect. Project must be set beforehand, because its StageRect is read first.
        /// </summary>
        public Window GetWindow(string templateSettingsJson)
        {
            if (win == null)
            {
                // Used as the window size when there is no JSON to load.
                Rect r = project.StageRect;
                SlideShow viewModel = new SlideShow();
                if (!String.IsNullOrEmpty(templateSettingsJson))
                {
                    DiskModel diskModel = new DiskModel();
                    diskModel.Load(templateSettingsJson, viewModel, out r);
                    project.StageRect = r;
                }
                tempFiles = new List<string>();
                win = new WizardWindow(r.Width, r.Height, viewModel);
            }
            return win;
        }

        public void ReActivateAfterCompleted()
        {
            // do nothing
        }

        public bool GetWizardMode()
        {
            return isWizardMode;
        }

        /// <summary>
        /// Needs an existing window. The handlers are removed before being added, so repeated calls
        /// leave exactly one subscription each. Turning wizard mode off leaves them attached, but
        /// both handlers then do nothing because they check isWizardMode.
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
        /// The event is raised with a null sender and null event args, as WizardFinish is below.
        /// </summary>
        void ViewModel_DoCancel(object sender, EventArgs e)
        {
            if (isWizardMode && WizardCancel != null)
                WizardCancel(null, null);
        }

        void ViewModel_DoOk(object sender, EventArgs e)
        {
            if (isWizardMode)
            {
                // user pressed OK button
                if (WizardFinish != null)
                    WizardFinish(null, null);
            }
        }

        public event EventHandler WizardFinish;

        public event EventHandler WizardCancel;

        /// <summary>
        /// CanPreview and CanSave both rely on the view model's CanGotoOk.
        /// </summary>
        public bool CanPreview()
        {
            return win.ViewModel.CanGotoOk();
        }

        public bool CanSave()
        {
            return win.ViewModel.CanGotoOk();
        }

        public bool CanBack()
        {
            return win.ViewModel.CanPrev;
        }

        public bool CanCancel()
        {
            return win.ViewModel.CanCancel;
        }

        /// <summary>
        /// This is the only Can member that tolerates a missing window or view model; it returns
        /// false in that case.
        /// </summary>
        public bool CanNext()
        {
            return (win != null && win.ViewModel != null && win.ViewModel.CanNext);
        }

        /// <summary>
        /// After this, the next GetWindow builds a new window, a new view model and a new tempFiles
        /// list.
        /// </summary>
        public void DisposeWindow()
        {
            if (win != null)
            {
                win.Close();
                win = null;
            }
        }

        /// <summary>
        /// DoBack, DoCancel and DoNext forward to the view model and require an existing window.
        /// </summary>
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

        #endregion

        #region for GIF Export:
        /// <summary>
        /// Returns true, if GIF export is enabled for this template
        /// </summary>
        public bool GIFExportEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Static, so it is shared by every instance. It is the per-scene length used by all three
        /// GIF export members.
        /// </summary>
        static TimeSpan minDurationInScene = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Is called from GIFExporter before starting simulation. The templates can do some stuff here (such as adding chat-messages, adding key frames to simulate animations)
        /// </summary>
        /// <param name="projectObj"></param>
        public void GIFExportDoPrepare(object projectObj)
        {
            // Any scene whose main storyboard is shorter than five seconds is extended by a key at
            // five seconds on the first element's Left animation. Then each scene without an end
            // action is chained to the next scene, and the last scene back to the first, with an
            // instant transition.
            Project project = (Project)projectObj;
            int i = 0;
            foreach (Scene scene in project.Scenes)
            {
                Storyboard MainStoryboard = scene.FindMainStoryboard();
                if (MainStoryboard.Duration < minDurationInScene)
                {
                    // For scenes built by GetResult, the first element is the slide image, whose
                    // Left animation was added to the main storyboard without keys.
                    Animation animationDone = AnimationHelper.GetExistingAnimation(MainStoryboard, scene.Elements.FirstOrDefault(), "Left");
                    // When no such animation exists, continue also skips the scene chaining below
                    // for this scene; the scene index still moves on.
                    if (animationDone == null)
                    {
                        i++;
                        continue;
                    }
                    AnimationHelper.GetOrCreateKeyFrame(animationDone, minDurationInScene, true);
                }
                if (scene.OnAnimationFinished == EventTypes.None)
                {
                    // i tracks the scene's index. With three scenes, 0 goes to 1, 1 goes to 2, and
                    // 2 wraps to First.
                    Scene nextScene = project.Scenes.First();
                    if (project.Scenes.Count > (i + 1))
                        nextScene = project.Scenes[i + 1];
                    scene.OnAnimationFinished = EventTypes.LoadScene;
                    scene.OnAnimationFinishedParam = nextScene.IdExt;
                    scene.OnAnimationFinishedTransDuration = 0;
                    scene.OnAnimationFinishedTransition = TransitionCollection.Instance.InstantTransition;
                }
                i++;
            }
        }

        /// <summary>
        /// Is used from GIFExporter to find actual scene/storyboard at certain point in time in gif
        /// </summary>
        /// <param name="projectObj"></param>
        /// <param name="gifTime"></param>
        /// <param name="sceneObj"></param>
        /// <param name="storyboardObj"></param>
        public void GetStoryboardFor(object projectObj, TimeSpan gifTime, out object sceneObj, out object storyboardObj)
        {
            Project project = (Project)projectObj;
            sceneObj = null;
            storyboardObj = null;

            // Boundaries are 5, 10, 15 s and so on. A gifTime of 7 s first fits under 10 s and
            // maps to the second scene; exactly 5 s stays on the first scene because of the <=
            // test.
            TimeSpan timeRatio = minDurationInScene;
            foreach (Scene scene in project.Scenes)
            {
                if (gifTime <= timeRatio)
                {
                    sceneObj = scene;
                    // For scenes built by GetResult, index 0 is the main storyboard, since it is
                    // added to the scene first.
                    storyboardObj = scene.Storyboards[0];
                    break;
                }
                timeRatio += minDurationInScene;
            }

            // A time past every boundary falls back to the last scene; the project needs at least
            // one scene for this indexing.
            if (sceneObj == null)
            {
                sceneObj = project.Scenes[project.Scenes.Count - 1];
                storyboardObj = project.Scenes[project.Scenes.Count - 1].Storyboards[0];
            }
        }

        /// <summary>
        /// Is used from GIFExporter to find the whole length of the animation (result must be a multiple of FPS !!)
        /// </summary>
        /// <param name="projectObj"></param>
        public TimeSpan GetGIFDuration(object projectObj)
        {
            Project project = (Project)projectObj;
            // The duration is the scene count times five seconds. For example, four scenes give 20
            // s.
            return TimeSpan.FromSeconds(project.Scenes.Count * minDurationInScene.TotalSeconds);
        }
        #endregion
    }
}
