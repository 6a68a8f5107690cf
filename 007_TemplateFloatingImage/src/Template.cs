/*
 * Shows a wizard window where a slide show is set up from a background image, a floating image and
 * text overlays, then turns those settings into one self-looping animated Scene with a single main
 * storyboard. GetResult lays out the elements: the floating image grows from the stage centre,
 * bounces and drifts through three points; each overlay, sized by rendering its text in a hidden
 * Awesomium web view, slides up, wiggles and slides out to the right; a white "Foil" box flashes
 * and then fades in fully at the end. The window in `win` is created lazily by GetWindow and is
 * shared by the dialog, wizard-navigation and result methods, so GetWindow or ShowTemplateDialog
 * must run before any of them. The host must also set Project before GetResult, which writes the
 * stage size into it. The GIF export members read the first scene and its first storyboard back
 * from a project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using A5Interfaces;
using A5Model;
using Animator.Model;
using Animator.Classes;
using TemplateFloatingImage.Properties;
using System.IO;
using System.Windows.Media;
using System.Collections.ObjectModel;
using A5Model.Helper;
using System.Windows;
using System.Drawing;
using Awesomium.Core;
using Size = System.Windows.Size;
using Point = System.Windows.Point;

namespace TemplateFloatingImage
{
	/// <summary>
	/// Template plugin that implements all three template interfaces; one instance keeps its
	/// window, view model, web view and target project across calls.
	/// </summary>
	public class Template : ITemplate, ITemplate_2, ITemplate_3
	{
		/// <summary>
		/// Target project given by the host through the Project setter; GetResult writes StageRect
		/// into it, so it must be set first.
		/// </summary>
		Animator.Model.Project project = null;
		/// <summary>
		/// The same instance as win.ViewModel, assigned when GetWindow first builds the window;
		/// Save serialises it and is null until then.
		/// </summary>
		WizardWindowViewModel viewModel=null;
		/// <summary>
		/// Off-screen web view used only to measure overlay text; GetResult creates it on first use
		/// and later calls reuse it.
		/// </summary>
		Awesomium.Core.WebView webView;
		/// <summary>
		/// Wizard window created by GetWindow and cleared by DisposeWindow; nearly every interface
		/// method dereferences it.
		/// </summary>
		private WizardWindow win;

		public string UniqueName
		{
			get { return "FloatingImage"; }
		}

		/// <summary>
		/// Stretches the image at source (its OriginalString is read as a file path) to exactly
		/// size, ignoring aspect ratio, and saves it under a new GUID file name without extension
		/// in the temp folder. The size is truncated to whole pixels, so 199.7 becomes 199. The
		/// returned path is that new file.
		/// </summary>
		private string CreateSlideImage(Uri source, Size size)
		{
			Image img = Image.FromFile(source.OriginalString);
			Image newImage = new Bitmap((int)size.Width, (int)size.Height);
			using (Graphics g = Graphics.FromImage(newImage))
			{
				g.DrawImage(img, 0, 0, newImage.Width, newImage.Height);
			}
			string path = System.IO.Path.GetTempPath() + Guid.NewGuid();
			newImage.Save(path);
			return path;
		}

		/// <summary>
		/// Works in three passes: it measures each overlay, builds one group rectangle centred on
		/// the stage (a row in landscape, a column otherwise), then places every overlay inside
		/// that group. It needs at least one overlay because overlays[0] supplies the margin.
		/// Landscape example: widths 100 and 60 with Margin.Right 5 give a group 100+60+1·5·2 = 170
		/// wide, so on an 800-wide stage it starts at x = 315. The first overlay lands at 315 and
		/// the second at 315+100+10 = 425.
		/// </summary>
		private Dictionary<Overlay, Rect> GetFinalOverlayPositions(ObservableCollection<Overlay> overlays, FormatChooserViewModel formatViewModel)
		{
			Dictionary<Overlay, Rect> result = new Dictionary<Overlay, Rect>();
			Rect rect;
			foreach (Overlay overlay in overlays)
			{
				Rect rectOverlay = new Rect();
				Size size = GetHtmlTextSize(overlay.Text, overlay.Font, overlay.FontSize);
				// Pads the measured width by the font size and the height by 2 px. Unlike
				// GetOverlaySizes, this applies no 1.1 factor and no rounding.
				rectOverlay.Size = new Size(size.Width + overlay.FontSize, size.Height + 2);
				result.Add(overlay, rectOverlay);
			}
			if (formatViewModel.IsLandscape)
			{
				// Starting at 10 keeps the group at least 10 px tall even when every overlay is
				// shorter.
				double maxHeight = 10;
				double width = 0;
				foreach (Overlay overlay in overlays)
				{
					Rect rectOverlay = result[overlay];
					if (rectOverlay.Height > maxHeight)
						maxHeight = rectOverlay.Height;
					width += rectOverlay.Width;
				}
				// Gaps between n overlays are n−1 times twice the first overlay's right margin;
				// the placement loop below uses each overlay's own margin instead.
				width = width + (overlays.Count - 1) * overlays[0].Margin.Right * 2;
				rect = new Rect(
					formatViewModel.SelectedFormat.Size.Width / 2 - width / 2,
					formatViewModel.SelectedFormat.Size.Height / 2 - maxHeight / 2,
					width,
					maxHeight);
			}
			else
			{
				double maxWidth = 10;
				double height = 0;
				foreach (Overlay overlay in overlays)
				{
					Rect rectOverlay = result[overlay];
					if (rectOverlay.Width > maxWidth)
						maxWidth = rectOverlay.Width;
					height += rectOverlay.Height;
				}
				height = height + (overlays.Count - 1) * overlays[0].Margin.Bottom * 2;
				rect = new Rect(
					formatViewModel.SelectedFormat.Size.Width / 2 - maxWidth / 2,
					formatViewModel.SelectedFormat.Size.Height / 2 - height / 2,
					maxWidth,
					height);
			}
			if (formatViewModel.IsLandscape)
			{
				// In landscape, boxLeft holds the running x position.
				double boxLeft = rect.X;
				foreach (Overlay overlay in overlays)
				{
					// Rect is a struct, so the copy is changed and then written back into the
					// dictionary; without the write-back the position would be lost.
					Rect rectOverlay = result[overlay];
					rectOverlay.X = boxLeft;
					boxLeft += rectOverlay.Width + overlay.Margin.Right * 2;
					// Centres each overlay vertically within the row height.
					rectOverlay.Y = rect.Top + rect.Height / 2 - rectOverlay.Height / 2;
					result[overlay] = rectOverlay;
				}
			}
			else
			{
				// In portrait, boxTop holds the running y position, advanced by each height plus
				// twice its bottom margin.
				double boxTop = rect.Y;
				foreach (Overlay overlay in overlays)
				{
					Rect rectOverlay = result[overlay];
					rectOverlay.Y = boxTop;
					boxTop += rectOverlay.Height + overlay.Margin.Bottom * 2;
					// Centres each overlay horizontally within the column width.
					rectOverlay.X = rect.Left + rect.Width / 2 - rectOverlay.Width / 2;
					result[overlay] = rectOverlay;
				}
			}
			return result;
		}

		/// <summary>
		/// Measures rendered text by loading a small HTML page with a hidden, auto-sized div
		/// holding the text, waiting for the DOM, then calling the page's two script functions.
		/// They apply the font and return clientWidth or clientHeight plus 1. webView must already
		/// exist; GetResult creates it before the first call. The text is inserted unescaped, so
		/// any markup in it is rendered as HTML while measuring.
		/// </summary>
		private Size GetHtmlTextSize(string text, string fontName, double fontSize)
		{
			string js = @"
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

			// Puts the overlay text into the div as its content.
			js = js.Replace("LETEXT", text);

			webView.LoadHTML(js);

			// Blocks the calling thread until the page has loaded. Each pass sleeps 20 ms and
			// calls WebCore.Update so Awesomium can process the pending load; there is no timeout.
			while (webView.IsLoadingPage == true || webView.IsDomReady == false)
			{
				System.Threading.Thread.Sleep(20);

				WebCore.Update();
			}

			// The font size is formatted with the invariant culture so the script always receives
			// a dot decimal, such as 12.5. A comma would split it into two arguments. The font
			// name is placed inside single quotes.
			JSValue result = webView.ExecuteJavascriptWithResult("measureWidth(" + fontSize.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", '" + fontName + "')");
			JSValue result2 = webView.ExecuteJavascriptWithResult("measureHeight(" + fontSize.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", '" + fontName + "')");

			// Only the width gets the 1.1 factor: a measured 200×20 becomes 220×20.
			Size size = new Size(result.ToDouble() * 1.1d, result2.ToDouble());
			return size;
		}

		/// <summary>
		/// Measures every overlay, pads the width by its font size and the height by 2, then scales
		/// both by 1.1 and rounds. Example: measured 220×20 at font size 16 gives round(236·1.1) =
		/// 260 by round(22·1.1) = 24. The rectangles keep position 0,0. maxHeight returns the
		/// tallest result but never less than 10. Adding the same overlay key twice makes
		/// Dictionary.Add throw.
		/// </summary>
		private Dictionary<Overlay, Rect> GetOverlaySizes(ObservableCollection<Overlay> overlays, out double maxHeight)
		{
			Dictionary<Overlay, Rect> result = new Dictionary<Overlay, Rect>();
			maxHeight = 10;
			foreach (Overlay overlay in overlays)
			{
				Rect rectOverlay = new Rect();
				Size size = GetHtmlTextSize(overlay.Text, overlay.Font, overlay.FontSize);
				rectOverlay.Size = new Size(Math.Round((size.Width + overlay.FontSize) * 1.1), Math.Round((size.Height + 2) * 1.1));
				result.Add(overlay, rectOverlay);
				if (rectOverlay.Height > maxHeight)
					maxHeight = rectOverlay.Height;
			}
			return result;
		}

		/// <summary>
		/// The order of the values matters: GetStartOverlayPositions steps through them with +1 and
		/// wraps from FromBottom back to FromLeft.
		/// </summary>
		public enum SlideDirections {FromLeft, FromTop, FromRight, FromBottom}
		/// <summary>
		/// Gives each overlay an off-stage start rectangle that matches its final rectangle in size
		/// and in one coordinate. The slide direction rotates per overlay, and the ref parameter
		/// hands back the next direction so a later call continues the rotation. Example: starting
		/// FromTop with three overlays uses FromTop, FromRight, FromBottom and leaves slideDir at
		/// FromLeft. finalPositions must hold every overlay, or the indexer throws.
		/// </summary>
		private Dictionary<Overlay, Rect> GetStartOverlayPositions(ObservableCollection<Overlay> overlays, FormatChooserViewModel formatChooserViewModel, ref SlideDirections slideDir, Dictionary<Overlay, Rect> finalPositions)
		{
			Dictionary<Overlay, Rect> result = new Dictionary<Overlay, Rect>();

			foreach (Overlay overlay in overlays)
			{
				Rect finalRect = finalPositions[overlay];
				Rect rect = new Rect();

				switch (slideDir)
				{
					case SlideDirections.FromLeft:
						// Just past the left edge: x is minus the overlay width, so its right edge
						// touches x = 0.
						rect = new Rect(-finalRect.Width, finalRect.Top, finalRect.Width, finalRect.Height);
						break;
					case SlideDirections.FromTop:
						rect = new Rect(finalRect.Left, -finalRect.Height, finalRect.Width, finalRect.Height);
						break;
					case SlideDirections.FromRight:
						// Just past the right edge of the stage; FromBottom below does the same
						// with the stage height.
						rect = new Rect(formatChooserViewModel.SelectedFormat.Size.Width, finalRect.Top, finalRect.Width, finalRect.Height);
						break;
					case SlideDirections.FromBottom:
						rect = new Rect(finalRect.Left, formatChooserViewModel.SelectedFormat.Size.Height, finalRect.Width, finalRect.Height);
						break;
				}
				result.Add(overlay, rect);
				if (slideDir == SlideDirections.FromBottom)
					slideDir = SlideDirections.FromLeft;
				else
					slideDir = slideDir + 1;
			}
			return result;
		}

		#region Private classes

		/// <summary>
		/// Pairs an image file name with its size.
		/// </summary>
		private class StripeInfo
		{
			public string FileName { get; set; }
			public Size Size { get; set; }
		}

		#endregion

		#region ITemplate_2 Member

		/// <summary>
		/// Always null; GetResult returns the generated content as Scene objects instead.
		/// </summary>
		public object CreatedJavaScriptProject
		{
			get { return null; }
		}

        public string DisplayName
		{
			get { return Resources.DisplayName; }
		}

		/// <summary>
		/// The getter copies the embedded video resource into the temp folder under a fixed name
		/// and returns that file's absolute Uri. If a file with that name already exists, it is
		/// returned as is without comparing content. The setter ignores its value.
		/// </summary>
		public object Dummy1 {
			get { 
				Uri uri = new Uri("pack://application:,,,/TemplateFloatingImage;component/Resources/TemplateFloatingImage.wmv");
				var info = Application.GetResourceStream(uri);
				string fileName = Path.Combine(Path.GetTempPath(), "TemplateFloatingImage.wmv");
				if (File.Exists(fileName))
					return new Uri(fileName, UriKind.Absolute);
				// The cast throws InvalidCastException if the resource stream is of another type.
				// The whole stream is read with one Read call into a buffer sized to its length,
				// which is cast to int.
				using (UnmanagedMemoryStream ums = (UnmanagedMemoryStream)info.Stream)
				{
					long streamLength = ums.Length;
					byte[] buffer = new byte[streamLength];
					ums.Read(buffer, 0, (int)streamLength);
					// FileMode.Create overwrites any file that appeared at that path after the
					// Exists check.
					FileStream fs = new FileStream(fileName, FileMode.Create);
					fs.Write(buffer, 0, (int)streamLength);
					fs.Flush();
					fs.Close();
				}
				return new Uri(fileName, UriKind.Absolute);
			}
			set { 	}
		}
		public object Dummy2 { get { return null; } set { } }
		public object Dummy3 { get { return null; } set { } }

        public string GroupName
        {
            get { return Resources.GroupName; }
        }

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
				return project;
			}
			set
			{
				// The as-cast stores null when the value is not an Animator project.
				project = value as Animator.Model.Project;
			}
		}

		public int SortNum
		{
            get { return 600; }
        }

        public int Version
        {
            get { return 1; }
        }

		public void CleanUp()
		{
		}

		/// <summary>
		/// Serialises the wizard's view model to filename; the view model is null until GetWindow
		/// has run.
		/// </summary>
		public void Save(string filename)
		{
			DiskModel model = new DiskModel();
			model.Save(filename, viewModel);
		}

        /// <summary>
        /// Reuses the window from GetWindow, so the settings JSON only takes effect when the window
        /// is first created. Any result other than OK returns null; OK builds the scenes.
        /// </summary>
        public System.Collections.IEnumerable ShowTemplateDialog(string templateSettingsJson)
        {
			win = (WizardWindow)GetWindow(templateSettingsJson);
			win.ShowDialog();
			if (win.Result != MessageBoxResult.OK) return null;
            return GetResult();
        }

		#endregion

		#region ITemplate Member

		public int ProductNr
		{
			get { return 101; }
		}

		#endregion


		public event EventHandler WizardCancel;
		public event EventHandler WizardFinish;

		/// <summary>
		/// CanPreview and CanSave both depend on the same check that the slides step can move on.
		/// </summary>
		public bool CanPreview()
		{
			return win.ViewModel.CanGotoNext_FromSlides();
		}

		public bool CanSave()
		{
			return win.ViewModel.CanGotoNext_FromSlides();
		}

		/// <summary>
		/// Builds the single scene. Z-order: background 1, floating image 2, foil 3, overlays from
		/// 4 upward, so the foil covers the image but stays under the text. It needs Project to be
		/// set, a window from GetWindow, and at least one overlay, because Overlays[0] supplies the
		/// top margin. Time is measured from the start of the main storyboard.
		/// </summary>
		public System.Collections.IEnumerable GetResult()
		{
			if (webView == null)
			{
				webView = WebCore.CreateWebView(1000, 100); // ACHTUNG: darf nicht zu groÃŸ bzw zu klein sein, da sonst die Abmessung nicht stimmt
			}

			Scene scene = new Scene();
			scene.SceneName = DisplayName;
			scene.AutoStart = true;
			// When its animation finishes, the scene loads its own id again, so the show loops.
			scene.OnAnimationFinished = EventTypes.LoadScene;
			scene.OnAnimationFinishedParam = scene.IdExt;
			scene.BackgroundColor = "#ffffff";

			// The stage takes the size of the format chosen in the wizard.
			project.StageRect = new Rect(0, 0, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height);

			Storyboard mainStoryboard = new Storyboard();
			mainStoryboard.Project = project;
			mainStoryboard.IsMainStoryboard = true;
			mainStoryboard.Name = Resources.Hauptzeitleiste;
			mainStoryboard.Scene = scene;
			scene.Storyboards.Add(mainStoryboard);

			// Running z-index counter: each element takes the current value and increments it.
			int cntZIndex = 1;

			TimeSpan spanStart = TimeSpan.Zero;

			EImage imgBackGround = new EImage();
			imgBackGround.BackgroundImagePath = win.ViewModel.SlideShow.BackgroundImage.OriginalString;
			imgBackGround.Name = System.IO.Path.GetFileNameWithoutExtension(win.ViewModel.SlideShow.BackgroundImage.OriginalString);
			imgBackGround.Left = 0;
			imgBackGround.Top = 0;
			imgBackGround.Width = project.StageRect.Width;
			imgBackGround.Height = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height;
			imgBackGround.ZIndex = cntZIndex++;

			if (string.IsNullOrEmpty(win.ViewModel.SlideShow.KlickURL) == false)
			{
				imgBackGround.OnMouseClick = EventTypes.GoToUrl;
				string url = win.ViewModel.SlideShow.KlickURL;
				if (url.Contains(":") == false)
					url = "http://" + url;
				imgBackGround.OnMouseClickParam = url;
			}

			scene.Elements.Add(imgBackGround);

			double maxTextHeight;
			// maxTextHeight is the tallest overlay box and feeds both the floating box height and
			// the image's upward offsets.
			Dictionary<Overlay, Rect> overlayRects = GetOverlaySizes(win.ViewModel.SlideShow.Overlays, out maxTextHeight);

			Size floatingImagesize = ImageHelper.GetImagePixelSize(win.ViewModel.SlideShow.FloatingImage.OriginalString);
			// The floating box spans the stage width, with a height of image height plus the
			// tallest overlay plus the first overlay's top margin, centred vertically. Example: a
			// 200 px image, 24 px text and a 10 px margin on a 400 px stage give a box from y 83
			// to 317. Overlays land with their bottom edge on the box's bottom.
			double floatingBoxHeight = floatingImagesize.Height + maxTextHeight + win.ViewModel.SlideShow.Overlays[0].Margin.Top;
			Rect floatingBoxRect = new Rect(0, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height / 2 - floatingBoxHeight / 2, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width, floatingBoxHeight);

			TimeSpan slideinDuration = TimeSpan.FromSeconds(0.1);
			TimeSpan displayStartDuration = TimeSpan.FromSeconds(0.1);
			TimeSpan displaySlideoutDuration = TimeSpan.FromSeconds(0.1);
			// Total show time is the sum over overlays of 0.2 s plus DisplayDuration. Overlays of
			// 3 s and 4 s give 7.4 s. The drift and foil loops run against this value.
			TimeSpan displayTime = TimeSpan.Zero;
			foreach (Overlay overlay in win.ViewModel.SlideShow.Overlays)
				displayTime += displayStartDuration + displaySlideoutDuration + TimeSpan.FromSeconds(overlay.DisplayDuration);

			EImage imgFloating = new EImage();
			imgFloating.BackgroundImagePath = win.ViewModel.SlideShow.FloatingImage.OriginalString;
			imgFloating.Name = System.IO.Path.GetFileNameWithoutExtension(win.ViewModel.SlideShow.FloatingImage.OriginalString);
			// The image starts as a 10×10 square at the stage centre, and the keyframes at 0.1 s
			// expand it to its pixel size around that centre.
			imgFloating.Width = 10;
			imgFloating.Height = 10;
			imgFloating.Left = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width / 2 - imgFloating.Width / 2;
			imgFloating.Top = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height / 2 - imgFloating.Height / 2;
			imgFloating.ZIndex = cntZIndex++;

			scene.Elements.Add(imgFloating);

			Animation animFLeft = new Animation();
			animFLeft.Element = imgFloating;
			animFLeft.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
			animFLeft.Storyboard = mainStoryboard;
			mainStoryboard.Animations.Add(animFLeft);

			Animation animFTop = new Animation();
			animFTop.Element = imgFloating;
			animFTop.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
			animFTop.Storyboard = mainStoryboard;
			mainStoryboard.Animations.Add(animFTop);

			Animation animFWidth = new Animation();
			animFWidth.Element = imgFloating;
			animFWidth.Property = AnimatableProperties.Instance.GetPropertyByName("Width");
			animFWidth.Storyboard = mainStoryboard;
			mainStoryboard.Animations.Add(animFWidth);

			Animation animFHeight = new Animation();
			animFHeight.Element = imgFloating;
			animFHeight.Property = AnimatableProperties.Instance.GetPropertyByName("Height");
			animFHeight.Storyboard = mainStoryboard;
			mainStoryboard.Animations.Add(animFHeight);

			KeyFrame kFloatingLeft = AnimationHelper.GetOrCreateKeyFrame(animFLeft, spanStart + slideinDuration, true);
			kFloatingLeft.KeyValue = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width / 2 - floatingImagesize.Width / 2;
			KeyFrame kFloatingTop = AnimationHelper.GetOrCreateKeyFrame(animFTop, spanStart + slideinDuration, true);
			kFloatingTop.KeyValue = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height / 2 - floatingImagesize.Height / 2;
			KeyFrame kFloatingWidth = AnimationHelper.GetOrCreateKeyFrame(animFWidth, spanStart + slideinDuration, true);
			kFloatingWidth.KeyValue = floatingImagesize.Width;
			KeyFrame kFloatingHeight = AnimationHelper.GetOrCreateKeyFrame(animFHeight, spanStart + slideinDuration, true);
			kFloatingHeight.KeyValue = floatingImagesize.Height;
			// Moving up a little
			KeyFrame kFloatingTop2 = AnimationHelper.GetOrCreateKeyFrame(animFTop, spanStart + slideinDuration + TimeSpan.FromSeconds(0.2), true);
			KeyFrame kFloatingTop3 = AnimationHelper.GetOrCreateKeyFrame(animFTop, spanStart + slideinDuration + TimeSpan.FromSeconds(0.3), true);
			// At 0.4 s the image is raised by twice maxTextHeight, and at 0.5 s it settles one
			// maxTextHeight above centre. With 24 px text, that is up 48 px, then back to 24 px.
			kFloatingTop3.KeyValue = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height / 2 - floatingImagesize.Height / 2 - 2 * maxTextHeight; // etwas höhenjustierung
			KeyFrame kFloatingTop4 = AnimationHelper.GetOrCreateKeyFrame(animFTop, spanStart + slideinDuration + TimeSpan.FromSeconds(0.4), true);
			kFloatingTop4.KeyValue = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height / 2 - floatingImagesize.Height / 2 - maxTextHeight; // etwas höhenjustierung

			// Drift targets relative to the settled position: 14 px left and up, 12 px right and 8
			// px up, and back home.
			Point[] distance = new Point[3];
			distance[0] = new Point(((double)kFloatingLeft.KeyValue - 14), ((double)kFloatingTop4.KeyValue - 14));
			distance[1] = new Point(((double)kFloatingLeft.KeyValue + 12), ((double)kFloatingTop4.KeyValue - 8));
			distance[2] = new Point(((double)kFloatingLeft.KeyValue), ((double)kFloatingTop4.KeyValue));

			// Starting at −1 means the first drift keyframe, at the settle time, sets no value;
			// later ones cycle through targets 0, 1, 2, 0… every 1.7 s.
			int distanceCnt = -1;
			TimeSpan distanceDuration = TimeSpan.FromSeconds(1.7);
			TimeSpan timeDistance = kFloatingTop4.KeyTime+TimeSpan.FromSeconds(0);
			while (timeDistance < displayTime)
			{
				// The last step is clamped to 0.2 s before the show ends. With a 7.4 s show:
				// keyframes at 0.5 (no value), 2.2, 3.9, 5.6, then 7.3 is clamped to 7.2 and takes
				// target 0.
				if (timeDistance + distanceDuration > displayTime)
					timeDistance = displayTime - TimeSpan.FromSeconds(0.2);
				KeyFrame kFloatingLeft2 = AnimationHelper.GetOrCreateKeyFrame(animFLeft, timeDistance, true);
				if (distanceCnt >= 0)
					kFloatingLeft2.KeyValue = distance[distanceCnt].X;
				KeyFrame kFloatingTop6 = AnimationHelper.GetOrCreateKeyFrame(animFTop, timeDistance, true);
				if (distanceCnt >= 0)
					kFloatingTop6.KeyValue = distance[distanceCnt].Y;
				if (distanceCnt < 2)
					distanceCnt++;
				else
					distanceCnt = 0;
				timeDistance = timeDistance + distanceDuration;
			}

			// Reserves the next z-index for the foil so it sits above the floating image and below
			// every overlay.
			int imgFloatingZIndex = cntZIndex;
			cntZIndex++;

			// The first overlay begins entering at 0.2 s; each later one starts when the previous
			// one has left.
			TimeSpan timeOverlay = slideinDuration + TimeSpan.FromSeconds(0.1);
			foreach (Overlay overlay in win.ViewModel.SlideShow.Overlays)
			{
				Rect rectOverlay = overlayRects[overlay];
				ETextBox boxOverlay = new ETextBox();
				boxOverlay.Name = overlay.Text;
				boxOverlay.Width = rectOverlay.Width;
				boxOverlay.Height = rectOverlay.Height;
				boxOverlay.Left = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width / 2 - boxOverlay.Width / 2;
				// Each overlay starts centred horizontally and fully below the stage.
				boxOverlay.Top = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height + boxOverlay.Height;
				// Drops the first three characters before re-adding "#". For an eight-digit
				// "#AARRGGBB" value, that removes the alpha pair. Strings shorter than three
				// characters make Substring throw.
				boxOverlay.BackgroundColor = "#" + overlay.BackColor.Substring(3);
				// The nested table-cell wrapper centres the text vertically in the box. The text
				// goes in as raw HTML.
				boxOverlay.InnerHtml = string.Format(@"
<div style=""width:100%; text-align:center; display: table; height: 100%; #position: relative; overflow: hidden;"">
    <div style=""#position: absolute; #top: 50%; display: table-cell; vertical-align: middle;"">
      <div style=""#position: relative; #top: -50%;"">
        {0}
      </div>
    </div>
  </div>", overlay.Text);
				boxOverlay.TextAlign = "center";
				boxOverlay.TextColor = "#" + overlay.ForeColor.Substring(3);
                if (overlay.HasBackground) boxOverlay.FillStyle = FillStyles.Color;
                else boxOverlay.FillStyle = FillStyles.None;

				boxOverlay.FontFamily = overlay.Font;
				boxOverlay.FontSize = overlay.FontSize;
				boxOverlay.BorderRadiusBottomLeft = 5;
				boxOverlay.BorderRadiusBottomRight = 5;
				boxOverlay.BorderRadiusTopLeft = 5;
				boxOverlay.BorderRadiusTopRight = 5;
				// Later overlays get higher z-indexes and draw above earlier ones.
				boxOverlay.ZIndex = cntZIndex;
				cntZIndex++;

				if (string.IsNullOrEmpty(overlay.KlickURL) == false)
				{
					boxOverlay.OnMouseClick = EventTypes.GoToUrl;
					string url = overlay.KlickURL;
					if (url.Contains("://") == false)
						url = "http://" + url;
					boxOverlay.OnMouseClickParam = url;
				}

				scene.Elements.Add(boxOverlay);

				Animation animLeft = AnimationHelper.GetOrCreateAnimation(mainStoryboard, boxOverlay, "Left");
				Animation animTop = AnimationHelper.GetOrCreateAnimation(mainStoryboard, boxOverlay, "Top");
				Animation animWidth = AnimationHelper.GetOrCreateAnimation(mainStoryboard, boxOverlay, "Width");
				Animation animHeight = AnimationHelper.GetOrCreateAnimation(mainStoryboard, boxOverlay, "Height");
				Animation animFontSize = AnimationHelper.GetOrCreateAnimation(mainStoryboard, boxOverlay, "FontSize");

				// The start keyframe holds the off-stage top at timeOverlay, and 0.1 s later the
				// box rests with its bottom on the floating box's bottom.
				KeyFrame kStartTop = AnimationHelper.GetOrCreateKeyFrame(animTop, timeOverlay, false);
				KeyFrame kEndTop = AnimationHelper.GetOrCreateKeyFrame(animTop, timeOverlay + displayStartDuration, true);
				kEndTop.KeyValue = floatingBoxRect.Bottom - boxOverlay.Height;

				// jiggle
				TimeSpan jiggleTime = timeOverlay + displayStartDuration + TimeSpan.FromSeconds(0.5);
				TimeSpan jiggleDuration = TimeSpan.FromSeconds(2);
				// The wiggle moves the box 5 % of its width and grows the font by 25 %. The width
				// grows by 2*jiggleX while Left shifts by jiggleX, and the height by 2*jiggleY while
				// Top shifts by jiggleY, so the box grows evenly on all sides.
				int jiggleX = (int)Math.Round(boxOverlay.Width * 0.05);
				// The values are rounded to whole pixels: a 260-wide box moves 13 px, and font
				// size 16 grows by 4.
				int jiggleY = (int)Math.Round(boxOverlay.Height * 0.05);
				int jiggleFont = (int)Math.Round(boxOverlay.FontSize * 0.25);
				while (jiggleTime < timeOverlay +TimeSpan.FromSeconds(overlay.DisplayDuration)-TimeSpan.FromSeconds(0.4))
				{
					KeyFrame kJLeft = AnimationHelper.GetOrCreateKeyFrame(animLeft, jiggleTime, false);
					KeyFrame kJLeft2 = AnimationHelper.GetOrCreateKeyFrame(animLeft, jiggleTime + TimeSpan.FromSeconds(0.1), false);
					kJLeft2.KeyValue = boxOverlay.Left - jiggleX;
					KeyFrame kJLeft3 = AnimationHelper.GetOrCreateKeyFrame(animLeft, jiggleTime + TimeSpan.FromSeconds(0.2), false);
					kJLeft3.KeyValue = boxOverlay.Left;
					KeyFrame kJLeft4 = AnimationHelper.GetOrCreateKeyFrame(animLeft, jiggleTime + TimeSpan.FromSeconds(0.3), false);
					kJLeft4.KeyValue = boxOverlay.Left - jiggleX;
					KeyFrame kJLeft5 = AnimationHelper.GetOrCreateKeyFrame(animLeft, jiggleTime + TimeSpan.FromSeconds(0.4), false);
					kJLeft5.KeyValue = boxOverlay.Left;

					KeyFrame kJTop= AnimationHelper.GetOrCreateKeyFrame(animTop, jiggleTime, false);
					KeyFrame kJTop2 = AnimationHelper.GetOrCreateKeyFrame(animTop, jiggleTime + TimeSpan.FromSeconds(0.1), false);
					kJTop2.KeyValue = (double)kEndTop.KeyValue - jiggleY;
					KeyFrame kJTop3 = AnimationHelper.GetOrCreateKeyFrame(animTop, jiggleTime + TimeSpan.FromSeconds(0.2), false);
					kJTop3.KeyValue = kEndTop.KeyValue;
					KeyFrame kJTop4 = AnimationHelper.GetOrCreateKeyFrame(animTop, jiggleTime + TimeSpan.FromSeconds(0.3), false);
					kJTop4.KeyValue = (double)kEndTop.KeyValue - jiggleY;
					KeyFrame kJTop5 = AnimationHelper.GetOrCreateKeyFrame(animTop, jiggleTime + TimeSpan.FromSeconds(0.4), false);
					kJTop5.KeyValue = kEndTop.KeyValue;

					KeyFrame kJWidth = AnimationHelper.GetOrCreateKeyFrame(animWidth, jiggleTime, false);
					KeyFrame kJWidth2 = AnimationHelper.GetOrCreateKeyFrame(animWidth, jiggleTime + TimeSpan.FromSeconds(0.1), false);
					kJWidth2.KeyValue = boxOverlay.Width + 2 * jiggleX;
					KeyFrame kJWidth3 = AnimationHelper.GetOrCreateKeyFrame(animWidth, jiggleTime + TimeSpan.FromSeconds(0.2), false);
					kJWidth3.KeyValue = boxOverlay.Width;
					KeyFrame kJWidth4 = AnimationHelper.GetOrCreateKeyFrame(animWidth, jiggleTime + TimeSpan.FromSeconds(0.3), false);
					kJWidth4.KeyValue = boxOverlay.Width + 2 * jiggleX;
					KeyFrame kJWidth5 = AnimationHelper.GetOrCreateKeyFrame(animWidth, jiggleTime + TimeSpan.FromSeconds(0.4), false);
					kJWidth5.KeyValue = boxOverlay.Width;

					KeyFrame kJHeight = AnimationHelper.GetOrCreateKeyFrame(animHeight, jiggleTime, false);
					KeyFrame kJHeight2 = AnimationHelper.GetOrCreateKeyFrame(animHeight, jiggleTime + TimeSpan.FromSeconds(0.1), false);
					kJHeight2.KeyValue = boxOverlay.Height + 2 * jiggleY;
					KeyFrame kJHeight3 = AnimationHelper.GetOrCreateKeyFrame(animHeight, jiggleTime + TimeSpan.FromSeconds(0.2), false);
					kJHeight3.KeyValue = boxOverlay.Height;
					KeyFrame kJHeight4 = AnimationHelper.GetOrCreateKeyFrame(animHeight, jiggleTime + TimeSpan.FromSeconds(0.3), false);
					kJHeight4.KeyValue = boxOverlay.Height + 2 * jiggleY;
					KeyFrame kJHeight5 = AnimationHelper.GetOrCreateKeyFrame(animHeight, jiggleTime + TimeSpan.FromSeconds(0.4), false);
					kJHeight5.KeyValue = boxOverlay.Height;

					KeyFrame kJFont = AnimationHelper.GetOrCreateKeyFrame(animFontSize, jiggleTime, false);
					KeyFrame kJFont2 = AnimationHelper.GetOrCreateKeyFrame(animFontSize, jiggleTime + TimeSpan.FromSeconds(0.1), false);
					kJFont2.KeyValue = boxOverlay.FontSize + jiggleFont;
					KeyFrame kJFont3 = AnimationHelper.GetOrCreateKeyFrame(animFontSize, jiggleTime + TimeSpan.FromSeconds(0.2), false);
					kJFont3.KeyValue = boxOverlay.FontSize;
					KeyFrame kJFont4 = AnimationHelper.GetOrCreateKeyFrame(animFontSize, jiggleTime + TimeSpan.FromSeconds(0.3), false);
					kJFont4.KeyValue = boxOverlay.FontSize + jiggleFont;
					KeyFrame kJFont5 = AnimationHelper.GetOrCreateKeyFrame(animFontSize, jiggleTime + TimeSpan.FromSeconds(0.4), false);
					kJFont5.KeyValue = boxOverlay.FontSize;

					jiggleTime += jiggleDuration;
				}
				
				// After DisplayDuration plus 0.1 s, the box slides right in 0.1 s to 50 px past
				// the stage edge, and the next overlay starts there. Example: start 0.2 s with 3 s
				// gives an exit from 3.3 s to 3.4 s. The last overlay leaves 0.2 s after
				// displayTime.
				timeOverlay += TimeSpan.FromSeconds(overlay.DisplayDuration) + displayStartDuration;
				KeyFrame kEnd1 = AnimationHelper.GetOrCreateKeyFrame(animLeft, timeOverlay, false);
				timeOverlay += displaySlideoutDuration;
				
				KeyFrame kEnd2 = AnimationHelper.GetOrCreateKeyFrame(animLeft, timeOverlay, false);
				kEnd2.KeyValue = win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width + 50;
			}

			// A stage-sized white box that starts invisible. It carries the same click URL as the
			// background, because it covers the background and the floating image.
			EBox boxFoil = new EBox();
			boxFoil.Name = "Foil";
			boxFoil.Width=win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width;
			boxFoil.Height=win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height;
			boxFoil.Left=0;
			boxFoil.Top=0;
			boxFoil.BackgroundColor="#ffffff";
			boxFoil.FillStyle=FillStyles.Color;
			boxFoil.Opacity = 0;
			boxFoil.ZIndex = imgFloatingZIndex;

			if (string.IsNullOrEmpty(win.ViewModel.SlideShow.KlickURL) == false)
			{
				boxFoil.OnMouseClick = EventTypes.GoToUrl;
				string url = win.ViewModel.SlideShow.KlickURL;
				if (url.Contains(":") == false)
					url = "http://" + url;
				boxFoil.OnMouseClickParam = url;
			}

			scene.Elements.Add(boxFoil);

			// Starting at 0.8 s and repeating every 2.2 s, the foil flashes twice to half opacity
			// within 0.4 s, as long as the start is more than 0.5 s before the end. Then it fades
			// to fully white over the last 0.4 s. With 7.4 s the flashes start at 0.8, 3.0 and 5.2
			// s.
			TimeSpan foilDuration = TimeSpan.FromSeconds(2.2);
			TimeSpan foilStart=TimeSpan.FromSeconds(0.8);

			Animation animOpacity = AnimationHelper.GetOrCreateAnimation(mainStoryboard, boxFoil, "Opacity");

			while (foilStart < displayTime - TimeSpan.FromSeconds(0.5))
			{
				KeyFrame kFStart = AnimationHelper.GetOrCreateKeyFrame(animOpacity, foilStart, false);
				KeyFrame kF = AnimationHelper.GetOrCreateKeyFrame(animOpacity, foilStart + TimeSpan.FromSeconds(0.1), false);
				kF.KeyValue = 0.5;
				KeyFrame kF2 = AnimationHelper.GetOrCreateKeyFrame(animOpacity, foilStart + TimeSpan.FromSeconds(0.2), false);
				kF2.KeyValue = 0d;
				KeyFrame kF3 = AnimationHelper.GetOrCreateKeyFrame(animOpacity, foilStart + TimeSpan.FromSeconds(0.3), false);
				kF3.KeyValue = 0.5;
				KeyFrame kF4 = AnimationHelper.GetOrCreateKeyFrame(animOpacity, foilStart + TimeSpan.FromSeconds(0.4), false);
				kF4.KeyValue = 0d;

				foilStart = foilStart + foilDuration;
			}
			KeyFrame kFEnd1 = AnimationHelper.GetOrCreateKeyFrame(animOpacity, displayTime - TimeSpan.FromSeconds(0.4), false);
			KeyFrame kFEnd2 = AnimationHelper.GetOrCreateKeyFrame(animOpacity, displayTime, false);
			kFEnd2.KeyValue = 1d;

			// GetStoryboardFor and GetGIFDuration read this back as scene 0 with its main
			// storyboard at index 0.
			return new List<Animator.Model.Scene>() { scene };
		}

		#region ITemplate_3 Member

		/// <summary>
		/// Builds the window and view model only on the first call, loading settings from the JSON
		/// if given. Later calls return the same window and ignore the argument.
		/// </summary>
		public Window GetWindow(string templateSettingsJson)
		{
			if (win == null)
			{
				win = new WizardWindow();
				viewModel = win.ViewModel = new WizardWindowViewModel();
                if (!string.IsNullOrEmpty(templateSettingsJson))
                {
                    DiskModel model = new DiskModel();
                    model.Load(templateSettingsJson, win.ViewModel);
                }
			}
			return win;
		}

		/// <summary>
		/// After this, the next GetWindow builds a fresh window and view model; the viewModel field
		/// keeps the old one until then.
		/// </summary>
		public void DisposeWindow()
		{
			if (win != null)
			{
				win.Close();
				win = null;
			}
		}

		bool isWizardMode = false;
		public void SetWizardMode(bool wizardMode)
		{
			isWizardMode = wizardMode;
			// Needs a window from GetWindow; wizard mode hides the window chrome.
			win.ViewModel.ShowChrome = !isWizardMode;
            if (isWizardMode)
            {
                // The OK handler is attached once, however often wizard mode is switched on. In
                // wizard mode, OK raises WizardFinish and cancel raises WizardCancel.
                win.ViewModel.DoOk -= new EventHandler(ViewModel_DoOk);
                win.ViewModel.DoOk += new EventHandler(ViewModel_DoOk);
                win.ViewModel.DoCancelEvent -= new EventHandler(ViewModel_DoCancel);
                win.ViewModel.DoCancelEvent += new EventHandler(ViewModel_DoCancel);
            }
        }

        void ViewModel_DoCancel(object sender, EventArgs e)
        {
            // Nothing is raised unless wizard mode is on, so handlers left attached after
            // switching it off stay silent. The event is raised with null sender and arguments.
            if (isWizardMode && WizardCancel != null)
                WizardCancel(null, null);
        }

        void ViewModel_DoOk(object sender, EventArgs e)
        {
			if (isWizardMode)
			{
				if (WizardFinish!=null) 
						WizardFinish(null, null);
			}
        }

		public bool GetWizardMode()
		{
			return isWizardMode;
		}


		/// <summary>
		/// This and the navigation methods below forward to the window's view model and need a
		/// window from GetWindow.
		/// </summary>
		public bool CanNext()
		{
			return win.ViewModel.CanNext;
		}

		public bool CanBack()
		{
			return win.ViewModel.CanPrev;
		}

		public bool CanCancel()
		{
			return win.ViewModel.CanCancel;
		}

		public void DoNext()
		{
			win.ViewModel.DoNext();
		}

		public void DoBack()
		{
			win.ViewModel.DoPrev();
		}

		public void DoCancel()
		{
			win.ViewModel.DoCancel();
		}

		#endregion

		#region GIFExport

		public bool GIFExportEnabled
		{
			get { return true; }
		}

		public void GIFExportDoPrepare(object projectObj)
		{
			// Only casts the argument, which throws InvalidCastException when it is not an
			// Animator project.
			Animator.Model.Project prj = (Animator.Model.Project)projectObj;
		}

		/// <summary>
		/// gifTime does not affect the result: it always returns the first scene and its first
		/// storyboard.
		/// </summary>
		public void GetStoryboardFor(object projectObj, TimeSpan gifTime, out object sceneObj, out object storyboardObj)
		{
			Animator.Model.Project prj = (Animator.Model.Project)projectObj;
			sceneObj = prj.Scenes[0];
			storyboardObj = prj.Scenes[0].Storyboards[0];
		}

		public TimeSpan GetGIFDuration(object projectObj)
		{
			Animator.Model.Project prj = (Animator.Model.Project)projectObj;
			// The GIF length is the duration of the first scene's first storyboard.
			return prj.Scenes[0].Storyboards[0].Duration;
		}

		public void ReActivateAfterCompleted()
		{
		}

		#endregion
	}
}
