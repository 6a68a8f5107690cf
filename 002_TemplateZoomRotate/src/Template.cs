/*
 * Builds an animated slide-show scene for the Animator model from what the user enters in a wizard
 * window. GetWindow creates the window and its view model once. ShowTemplateDialog or the
 * ITemplate_3 navigation methods drive that window. GetResult then reads its slides and produces
 * one scene: per slide an image, two footer spots, stacked text overlays and one storyboard, plus
 * generated JavaScript that steps through the storyboards on timed events. Overlay text is
 * measured with an offscreen Awesomium web view kept in a field. The GIF export methods read the
 * timed events back from the first scene to map a time to a storyboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using A5Interfaces;

namespace TemplateZoomRotate
{
	/// <summary>
	/// Template plugin named "ZoomRotate". Most members read the win field, so GetWindow must have
	/// run before the navigation, preview and result methods are called.
	/// </summary>
	public class Template : ITemplate, ITemplate_2, ITemplate_3
	{
		/// <summary>
		/// Pairs one slide overlay with the text box built for it and the rectangle the box ends
		/// in. GetResult starts the box above the view and animates it down to FinalRect.
		/// </summary>
		public class OverlayElements
		{
			public Animator.Model.ETextBox Element { get; set; }
			public Rect FinalRect { get; set; }
			public Overlay Overlay { get; set; }
		}

		/// <summary>
		/// Holds the elements GetResult creates for one slide, so the later storyboard, script and
		/// click passes can find them by Slide.
		/// </summary>
		class SlideElements
		{
			public Animator.Model.EImage ImageElement;
			public Animator.Model.EImage SpotOffElement;
			public Animator.Model.EImage SpotOnElement;

			public SlideElements()
			{
				// Starts empty so GetResult can add overlay entries without a null check.
				this.OverlayElements = new List<OverlayElements>();
			}

			public List<OverlayElements> OverlayElements { get; set; }
		}

		#region ITemplate Members

		public string UniqueName
		{
			get
			{
				return "ZoomRotate";
			}
		}

		/// <summary>
		/// Created on the first GetHtmlTextSize call and reused for every later measurement.
		/// </summary>
		Awesomium.Core.WebView webView;

        /// <summary>
        /// Measures how large text renders in a font by loading it into a hidden div of an
        /// offscreen page and asking the page for the div's client size. Blocks the calling thread
        /// while the page loads. Width gets an extra 10 percent: a div 99 pixels wide returns 100
        /// from measureWidth and 110 here.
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

			// The text goes into the div as markup, the same way GetResult puts it into the text
			// box's InnerHtml.
			html = html.Replace("LETEXT", text);

			if (webView == null)
                webView = Awesomium.Core.WebCore.CreateWebView(1000, 100);

			webView.LoadHTML(html);

			// Page loading advances through WebCore.Update, so the loop pumps it every 20 ms until
			// the DOM is ready. Measuring earlier would find no Test element.
			while (webView.IsLoadingPage || !webView.IsDomReady)
			{
				System.Threading.Thread.Sleep(20);
				Awesomium.Core.WebCore.Update();
			}

			// Prepares the font name for a single-quoted JavaScript literal, and a null name
			// becomes an empty string. Backslashes are doubled first, because doing it after the
			// quote step would also double the backslash added before each quote.
			string escapedFontName = (fontName ?? String.Empty).Replace("\\", "\\\\").Replace("'", "\\'");

			// Invariant culture keeps the decimal point a dot, so 12.5 reaches JavaScript as one
			// argument and not as "12,5", which would be two.
			var widthValue = webView.ExecuteJavascriptWithResult("measureWidth(" + fontSize.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", '" + escapedFontName + "')");
			var heightValue = webView.ExecuteJavascriptWithResult("measureHeight(" + fontSize.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", '" + escapedFontName + "')");

            Size size = new Size(widthValue.ToDouble() * 1.1, heightValue.ToDouble());
			return size;
		}

		/// <summary>
		/// Decodes a pack-URI resource image and writes it as PNG to filename, replacing any
		/// existing file. OnLoad caching reads the whole image during EndInit, so the source stream
		/// is not needed afterwards.
		/// </summary>
		void SavePackImage(string packUri, string filename)
		{
			System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
			bmp.BeginInit();
			bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
			bmp.UriSource = new Uri(packUri);
			bmp.EndInit();

			var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
			encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
			using (var fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Create))
			{
				encoder.Save(fileStream);
			}

		}

		#region CreatedJavaScriptProject
		private Animator.Model.JavaScriptProject createdJavaScriptProject;
		/// <summary>
		/// Holds the globals, GotoNextTimeline and GotoTimeline_ functions that GetResult generates
		/// for the scene. It is null until GetResult runs.
		/// </summary>
		public object CreatedJavaScriptProject
		{
			get { return createdJavaScriptProject; }
		}
		#endregion

		public string DisplayName
		{
			get { return TemplateZoomRotate.Properties.Resources.DisplayName; }
		}

		#region Dummy1
		/// <summary>
		/// Extracts the embedded preview video to the temp folder and returns its file URI. An
		/// existing file of that name is returned as it is, so the resource is written only when
		/// the file is missing. The setter discards values.
		/// </summary>
		public object Dummy1
		{
			get
			{
				Uri uri = new Uri("pack://application:,,,/TemplateZoomRotate;component/Resources/TemplateZoomRotate.wmv");
				var streamInfo = System.Windows.Application.GetResourceStream(uri);

				string fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TemplateZoomRotate.wmv");
				if (System.IO.File.Exists(fileName))
					return new Uri(fileName, UriKind.Absolute);

				// Copies the resource into one buffer of its full length and writes that buffer to
				// the new file.
				using (System.IO.UnmanagedMemoryStream output = (System.IO.UnmanagedMemoryStream)streamInfo.Stream)
				{
					long output_len_l = output.Length;
					byte[] output_bytes = new byte[output_len_l];
					output.Read(output_bytes, 0, (int)output_len_l);
					System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
					fs.Write(output_bytes, 0, (int)output_len_l);
					fs.Flush();
					fs.Close();
				}

				return new Uri(fileName, UriKind.Absolute);
			}
			set { }
		}
		#endregion
		#region Dummy2
		public object Dummy2
		{
			get
			{
				return null;
			}
			set { }
		}
		#endregion
		#region Dummy3
		public object Dummy3
		{
			get
			{
				return null;
			}
			set { }
		}
		#endregion

		public string GroupName
		{
			get { return TemplateZoomRotate.Properties.Resources.GroupName; }
		}

		public int GroupSortNum
		{
			get { return 100; }
		}


		public bool IsGeneratingFunctions
		{
			get { return true; }
		}


		public bool IsGeneratingScenes
		{
			get { return true; }
		}

		Animator.Model.Project project;
		public object Project
		{
			get { return project; }
			// Values that are not an Animator.Model.Project are stored as null.
			set { project = value as Animator.Model.Project; }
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
		/// Writes the settings of the view model from the most recent GetWindow call. That field
		/// stays set after DisposeWindow.
		/// </summary>
		public void Save(string filename)
		{
			DiskModel diskModel = new DiskModel();
			diskModel.Save(filename, viewModel);
		}

		/// <summary>
		/// Shows the wizard modally. Returns the list with the generated scene on OK and null for
		/// any other result.
		/// </summary>
		public System.Collections.IEnumerable ShowTemplateDialog(string templateSettingsJson)
		{
			GetWindow(templateSettingsJson);
			win.ShowDialog();
			if (win.Result == MessageBoxResult.OK)
				return GetResult();
			return null;
		}

		#endregion


		#region ITemplate_2 Members

		public int ProductNr
		{
			get { return 100; }
		}

		public event EventHandler WizardCancel;
		public event EventHandler WizardFinish;

		#endregion


		#region ITemplate_3 Members

		/// <summary>
		/// Preview and save are allowed exactly when the slides page would let the wizard move on.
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
		/// Clearing win makes the next GetWindow build a new window and view model.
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
		/// Builds one scene from the wizard's slides in several passes over the same slide order:
		/// elements and layout, one storyboard per slide, keyframes for every image on every
		/// storyboard, then the JavaScript that advances storyboards and lets the footer spots jump
		/// to a slide. Each pass relies on slide i owning storyboard i. Also sets project.StageRect
		/// and writes the two spot images to the temp folder.
		/// </summary>
		public System.Collections.IEnumerable GetResult()
		{
			Animator.Model.Scene scene = new Animator.Model.Scene();
			scene.SceneName = this.DisplayName;
			scene.AutoStart = true;
			scene.BackgroundColor = "#ffffff";
			project.StageRect = new Rect(0, 0, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height);

			// Reserves a 30-pixel footer at the bottom of the stage for the spots, and slides and
			// overlays use the rest. For an 800×600 format the view is 800×570 and the footer
			// starts at 570.
			Rect footerRect = new Rect(0, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height - 30, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width, 30);
			Rect viewRect = new Rect(0, 0, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width, win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Height - footerRect.Height);

			string spotOffFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "spot_off.png");
			SavePackImage("pack://application:,,,/TemplateZoomRotate;component/Images/spot_off.png", spotOffFile);

			string spotOnFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "spot_on.png");
			SavePackImage("pack://application:,,,/TemplateZoomRotate;component/Images/spot_on.png", spotOnFile);

			Size spotSize = A5Model.Helper.ImageHelper.GetImagePixelSize(spotOffFile);

			Dictionary<Slide, SlideElements> createdElements = new Dictionary<Slide, SlideElements>();

			// Spots sit side by side, each spotSize.Width plus 4 wide, centered horizontally and
			// vertically in the footer. With 5 slides, 12-pixel spots and an 800-wide stage,
			// spotsWidth is 80 and the row starts at 360; its top is 570 + 15 − 6 = 579.
			double spotsWidth = win.ViewModel.SlideShow.Slides.Count * (4 + spotSize.Width);
			Rect spotsRect = new Rect(win.ViewModel.FormatChooserViewModel.SelectedFormat.Size.Width / 2 - spotsWidth / 2, viewRect.Bottom + footerRect.Height / 2 - spotSize.Height / 2, spotsWidth, 4 + spotSize.Height);

			// One counter gives z-order to every element in creation order. Offsets of 100 for
			// spots and 1000 for overlays lift them above the slide images, and each spot-on gets
			// one more than its spot-off, so it covers it.
			int zindex = 1;
			int slideIndex = 0;

			foreach (Slide slide in win.ViewModel.SlideShow.Slides)
			{
				Animator.Model.EImage image = new Animator.Model.EImage();
				image.BackgroundImagePath = slide.SourceFileName.OriginalString;
				image.Name = System.IO.Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString);
				image.Left = 0;
				image.Top = 0;
				image.Width = viewRect.Width;
				image.Height = viewRect.Height;
				image.ZIndex = zindex++;
				// Each slide image starts invisible and turned −90 degrees, and its storyboard
				// rotates it in.
				image.Opacity = 0;
                image.DrehungZ = -90;

				if (!String.IsNullOrEmpty(slide.KlickURL))
				{
					image.OnMouseClick = Animator.Model.EventTypes.GoToUrl;
					string uri = slide.KlickURL;
					if (!uri.Contains(":"))
						uri = "http://" + uri;
					image.OnMouseClickParam = uri;
				}

				scene.Elements.Add(image);

				Animator.Model.EImage spotOff = new Animator.Model.EImage();
				spotOff.BackgroundImagePath = spotOffFile;
				spotOff.Name = System.IO.Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString) + " off";
				spotOff.Left = spotsRect.Left + slideIndex * (spotSize.Width + 4);
				spotOff.Top = spotsRect.Top;
				spotOff.Width = spotSize.Width;
				spotOff.Height = spotSize.Height;
				spotOff.ZIndex = 100 + zindex++;
				spotOff.Visible = true;
				scene.Elements.Add(spotOff);

				Animator.Model.EImage spotOn = new Animator.Model.EImage();
				spotOn.BackgroundImagePath = spotOnFile;
				spotOn.Name = System.IO.Path.GetFileNameWithoutExtension(slide.SourceFileName.OriginalString) + " on";
				spotOn.Left = spotsRect.Left + slideIndex * (spotSize.Width + 4);
				spotOn.Top = spotsRect.Top;
				spotOn.Width = spotSize.Width;
				spotOn.Height = spotSize.Height;
				spotOn.ZIndex = 100 + zindex++;
				spotOn.Visible = false;
				scene.Elements.Add(spotOn);

				SlideElements elements = new SlideElements() { ImageElement = image, SpotOnElement = spotOn, SpotOffElement = spotOff };
				createdElements.Add(slide, elements);

				double bottomMargin = 5;
				double overlayGap = 5;
				double leftMargin = 10;

				// Overlays are stacked upward from 5 pixels above the view's bottom with the last
				// overlay lowest, so the loop runs backwards. With a 570-high view and two
				// overlays 30 high, the last gets top 565 − 35 = 530 and the first 530 − 35 = 495.
				double top = viewRect.Height - bottomMargin;

				for (int j = slide.Overlays.Count - 1; j >= 0; j--)
				{
					Overlay overlay = slide.Overlays[j];
					Size textSize = GetHtmlTextSize(overlay.Text, overlay.Font, overlay.FontSize);
					// Adds 10 pixels of vertical padding to the measured height.
					double textHeight = textSize.Height + 10;

					top -= overlayGap + textHeight;

					Animator.Model.ETextBox textBox = new Animator.Model.ETextBox();
					textBox.Name = overlay.Text;
					textBox.InnerHtml = String.Format(
@"
<div style=""width:100%; text-align:center; display: table; height: 100%; #position: relative; overflow: hidden;"">
    <div style=""#position: absolute; #top: 50%; display: table-cell; vertical-align: middle;"">
      <div style=""#position: relative; #top: -50%;"">
        {0}
      </div>
    </div>
  </div>", overlay.Text);
					// Drops the first three characters of the colour string and prefixes "#", so a
					// value such as "#FF112233" becomes "#112233".
					textBox.BackgroundColor = "#" + overlay.BackColor.Substring(3);
					textBox.TextAlign = "center";
					textBox.TextColor = "#" + overlay.ForeColor.Substring(3);
					textBox.FontFamily = overlay.Font;
					textBox.FontSize = overlay.FontSize;
					textBox.FillStyle = Animator.Model.FillStyles.Color;
					textBox.Left = leftMargin;
					// The box is placed just above the view and invisible, and its storyboard
					// moves it to FinalRect.Top. Width adds one font size to the measured text
					// width.
					textBox.Top = -textHeight;
					textBox.Width = textSize.Width + overlay.FontSize;
					textBox.Height = textHeight;
					textBox.ZIndex = 1000 + zindex++;
					textBox.BorderRadiusBottomLeft = 5;
					textBox.BorderRadiusBottomRight = 5;
					textBox.BorderRadiusTopLeft = 5;
					textBox.BorderRadiusTopRight = 5;
					textBox.Opacity = 0;

					if (!String.IsNullOrEmpty(overlay.KlickURL))
					{
						textBox.OnMouseClick = Animator.Model.EventTypes.GoToUrl;
						string uri = overlay.KlickURL;
						if (!uri.Contains("://"))
							uri = "http://" + uri;
						textBox.OnMouseClickParam = uri;
					}

					scene.Elements.Add(textBox);

					// Overlay entries are added in reverse order, so later passes handle the
					// bottom overlay first.
					elements.OverlayElements.Add(new OverlayElements() { Overlay = overlay, Element = textBox, FinalRect = new Rect(leftMargin, top, textSize.Width + overlay.FontSize, textHeight) });
				}

				slideIndex++;
			}

			TimeSpan timelineTimeSpan = TimeSpan.Zero;

			slideIndex = 0;
			foreach (var slide in win.ViewModel.SlideShow.Slides)
			{
				Animator.Model.Storyboard storyBoard = new Animator.Model.Storyboard();
				storyBoard.Project = project;
				// The first slide's storyboard is the main one, and the others are named with
				// their 1-based slide number.
				if (slideIndex == 0)
				{
					storyBoard.IsMainStoryboard = true;
					storyBoard.Name = TemplateZoomRotate.Properties.Resources.Hauptzeitleiste;
				}
				else
				{
					storyBoard.IsMainStoryboard = false;
					storyBoard.Name = TemplateZoomRotate.Properties.Resources.Timeline + " " + (slideIndex + 1);
				}
				storyBoard.Scene = scene;
				scene.Storyboards.Add(storyBoard);

				slideIndex++;
			}

			slideIndex = 0;
			timelineTimeSpan = TimeSpan.Zero;
			// The five-digit number, from 10000 to 99999, suffixes the global counter variable,
			// e.g. currentTimeLine48213, and every generated function uses that one name. The
			// counter holds the 1-based number of the storyboard now playing.
			Random random = new Random(DateTime.Now.Millisecond);
			int randomNr = random.Next(10000, 99999);

			createdJavaScriptProject = new Animator.Model.JavaScriptProject();

			Animator.Model.JavaScriptFunction globals = new Animator.Model.JavaScriptFunction();
			globals.IsGlobalsSection = true;
			globals.Name = "Globals";
			globals.Text = "currentTimeLine" + randomNr + " = 1;";
			createdJavaScriptProject.Functions.Add(globals);

			foreach (Slide slide in win.ViewModel.SlideShow.Slides)
			{
				Animator.Model.Element image = createdElements[slide].ImageElement;
				Animator.Model.Element spotOn = createdElements[slide].SpotOnElement;
				Animator.Model.Element spotOff = createdElements[slide].SpotOffElement;
				List<OverlayElements> overlayElements = createdElements[slide].OverlayElements;

				Animator.Model.Storyboard storyBoardOn = scene.Storyboards[slideIndex];

				// Makes the image larger than the view by twice its size on every side. For an
				// 800×570 view the margins are 1600 and 1140, giving Left −1600, Top −1140, Width
				// 4000 and Height 2850.
				double maxZoom = 2;
				
				double imageWidthZoomMargin = image.Width * maxZoom;
                double imageHeightZoomMargin = image.Height * maxZoom;
				
				image.Left = -imageWidthZoomMargin;
				image.Top = -imageHeightZoomMargin;
				image.Width = image.Width + imageWidthZoomMargin * 2;
                image.Height = image.Height + imageHeightZoomMargin * 2;

				// Every slide's image gets animations on every storyboard, so whichever storyboard
				// plays, each image is driven to a defined state.
				foreach (Animator.Model.Storyboard storyBoard in scene.Storyboards)
				{
					Animator.Model.Animation opacity = Animator.Classes.AnimationHelper.GetOrCreateAnimation(storyBoard, image, "Opacity", true, 0.0);
					Animator.Model.Animation rotate = Animator.Classes.AnimationHelper.GetOrCreateAnimation(storyBoard, image, "DrehungZ", true, -90.0);
					// These defaults use the already enlarged image, so in the 800-wide example
					// Left defaults to −1600 − 1600 = −3200 and Width to 4000 + 3200 = 7200.
					Animator.Model.Animation left = Animator.Classes.AnimationHelper.GetOrCreateAnimation(storyBoard, image, "Left", true, image.Left - imageWidthZoomMargin);
					Animator.Model.Animation top = Animator.Classes.AnimationHelper.GetOrCreateAnimation(storyBoard, image, "Top", true, image.Top - imageHeightZoomMargin);
					Animator.Model.Animation width = Animator.Classes.AnimationHelper.GetOrCreateAnimation(storyBoard, image, "Width", true, image.Width + imageWidthZoomMargin * 2);
					Animator.Model.Animation height = Animator.Classes.AnimationHelper.GetOrCreateAnimation(storyBoard, image, "Height", true, image.Height + imageHeightZoomMargin * 2);
					Animator.Model.Animation spotVisible = Animator.Classes.AnimationHelper.GetOrCreateAnimation(storyBoard, spotOn, "Visible", true, false);

					Animator.Model.KeyFrame opacityFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(opacity, TimeSpan.Zero, false);
					Animator.Model.KeyFrame rotateFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(rotate, TimeSpan.Zero, false);
					Animator.Model.KeyFrame leftFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(left, TimeSpan.Zero, false);
					Animator.Model.KeyFrame topFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(top, TimeSpan.Zero, false);
					Animator.Model.KeyFrame widthFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(width, TimeSpan.Zero, false);
					Animator.Model.KeyFrame heightFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(height, TimeSpan.Zero, false);
					Animator.Model.KeyFrame visibleFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(spotVisible, TimeSpan.Zero, false);

					Animator.Model.KeyFrame keyFrameOpacity = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(opacity, TimeSpan.FromSeconds(0.4), false);
					Animator.Model.KeyFrame keyFrameRotate = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(rotate, TimeSpan.FromSeconds(0.4), false);
					Animator.Model.KeyFrame keyFrameLeft = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(left, TimeSpan.FromSeconds(0.4), false);
					Animator.Model.KeyFrame keyFrameTop = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(top, TimeSpan.FromSeconds(0.4), false);
					Animator.Model.KeyFrame keyFrameWidth = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(width, TimeSpan.FromSeconds(0.4), false);
					Animator.Model.KeyFrame keyFrameHeight = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(height, TimeSpan.FromSeconds(0.4), false);
					// The spot-on switch happens at 0.1 s, earlier than the 0.4 s image frames.
					Animator.Model.KeyFrame keyFrameVisible = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(spotVisible, TimeSpan.FromSeconds(0.1), false);

					// On its own storyboard the image fades in, turns to 0 degrees and shrinks to
					// fill the view by 0.4 s, and its spot-on shows.
					if (storyBoard == storyBoardOn)
					{
						keyFrameOpacity.KeyValue = 1.0;
						keyFrameRotate.KeyValue = 0.0;
						keyFrameLeft.KeyValue = 0.0;
						keyFrameTop.KeyValue = 0.0;
						keyFrameWidth.KeyValue = viewRect.Width;
						keyFrameHeight.KeyValue = viewRect.Height;
						keyFrameVisible.KeyValue = true;
					}
					else
					{
						// On other storyboards the image fades out, turns on to 90 degrees and
						// grows back to the enlarged size by 0.4 s. At 1.1 s the angle returns to
						// −90, so the next entry starts from the same pose.
						keyFrameOpacity.KeyValue = 0.0;
						keyFrameRotate.KeyValue = 90.0;
						keyFrameLeft.KeyValue = -imageWidthZoomMargin;
						keyFrameTop.KeyValue = -imageHeightZoomMargin;
						keyFrameWidth.KeyValue = viewRect.Width + imageWidthZoomMargin * 2;
						keyFrameHeight.KeyValue = viewRect.Height + imageHeightZoomMargin * 2;
						keyFrameVisible.KeyValue = false;

						Animator.Model.KeyFrame endRotateFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(rotate, TimeSpan.FromSeconds(1), false);
						Animator.Model.KeyFrame endRotateFrame2 = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(rotate, TimeSpan.FromSeconds(1.1), false);
						endRotateFrame2.KeyValue = -90.0;
					}

					// Overlays enter one after another, 0.3 s apart, starting at 0.1 s. Each drops
					// to 10 pixels below its final top by +0.4 s and settles back by +0.6 s, while
					// its opacity rises to 0.7. With three overlays they start at 0.1, 0.4 and 0.7
					// s.
					TimeSpan overlayTimespan = TimeSpan.FromSeconds(0.1);
					foreach (OverlayElements overlayElement in overlayElements)
					{
						Animator.Model.Animation overlayTop = Animator.Classes.AnimationHelper.GetOrCreateAnimation(storyBoard, overlayElement.Element, "Top", true, overlayElement.Element.Top);
						Animator.Model.Animation overlayOpacity = Animator.Classes.AnimationHelper.GetOrCreateAnimation(storyBoard, overlayElement.Element, "Opacity", true, 0.0);

						if (storyBoard == storyBoardOn)
						{
							Animator.Model.KeyFrame overlayTopFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(overlayTop, overlayTimespan, false);

							Animator.Model.KeyFrame overlayTopFrame2 = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(overlayTop, overlayTimespan + TimeSpan.FromSeconds(0.4), false);
							overlayTopFrame2.KeyValue = overlayElement.FinalRect.Top + 10;

							Animator.Model.KeyFrame overlayTopFrame3 = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(overlayTop, overlayTimespan + TimeSpan.FromSeconds(0.6), false);
							overlayTopFrame3.KeyValue = overlayElement.FinalRect.Top;

							Animator.Model.KeyFrame overlayOpacityFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(overlayOpacity, overlayTimespan, false);

							Animator.Model.KeyFrame overlayOpacityFrame2 = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(overlayOpacity, overlayTimespan + TimeSpan.FromSeconds(0.4), false);
							overlayOpacityFrame2.KeyValue = 0.7;
						}
						else
						{
							// On other storyboards each overlay goes back above the view and fades
							// out within 0.1 s.
							Animator.Model.KeyFrame overlayTopFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(overlayTop, TimeSpan.Zero, false);

							Animator.Model.KeyFrame overlayTopFrame2 = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(overlayTop, TimeSpan.FromSeconds(0.1), false);
							overlayTopFrame2.KeyValue = -overlayElement.FinalRect.Height;

							Animator.Model.KeyFrame overlayOpacityFrame = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(overlayOpacity, TimeSpan.Zero, false);

							Animator.Model.KeyFrame overlayOpacityFrame2 = Animator.Classes.AnimationHelper.GetOrCreateKeyFrame(overlayOpacity, TimeSpan.FromSeconds(0.1), false);
							overlayOpacityFrame2.KeyValue = 0.0;
						}
						overlayTimespan += TimeSpan.FromSeconds(0.3);
					}
				}
				slideIndex++;
				// timelineTimeSpan ends as the sum of all slide durations, which the script uses
				// in milliseconds.
				timelineTimeSpan += TimeSpan.FromSeconds(slide.DisplayDuration);
			}

			Animator.Model.JavaScriptFunction next = new Animator.Model.JavaScriptFunction();
			next.Name = "GotoNextTimeline";

			// Square brackets stand in for braces because String.Format treats braces as
			// placeholders, and they become braces once the script is complete. This first block
			// restarts the scene and resets the counter once sceneTimer reaches the total
			// duration, e.g. 12000 for slides of 3, 4 and 5 seconds.
			string script = String.Format(@"
	if ({0}.sceneTimer >= {1})
	[
			{0}.switchScenes('{2}', 'instant', '', 0);
			currentTimeLine{3} = 1;
			return;
	]
", Animator.Classes.Constants.ScriptClassName, (int)timelineTimeSpan.TotalMilliseconds, scene.IdExt, randomNr);

			TimeSpan t = TimeSpan.Zero;
			int j2 = 0;
			// Adds one branch per storyboard. From storyboard k the script switches to k + 1 and
			// sets the counter to k + 1, and from the last one it restarts the scene with the
			// counter at 1. For three slides the branches test 1, 2 and 3.
			foreach (Slide slide in win.ViewModel.SlideShow.Slides)
			{
				Animator.Model.Storyboard sb = scene.Storyboards[j2];
				if (scene.Storyboards.Count > 1 && j2 == 0)
				{
					script += String.Format(@"
	if (currentTimeLine{2} == {0})
	[
		{1}.switchTimelines('{3}');
		currentTimeLine{2} = {4};
	]
", j2 + 1, Animator.Classes.Constants.ScriptClassName, randomNr, scene.Storyboards[j2 + 1].IdExt, j2 + 2);
				}
				else if (j2 == scene.Storyboards.Count - 1)
				{
					script += String.Format(@"
	else if (currentTimeLine{3} == {0})
	[
		{1}.switchScenes('{2}', 'instant', '', 0);
		currentTimeLine{3} = 1;
	]
", j2 + 1, Animator.Classes.Constants.ScriptClassName, scene.IdExt, randomNr);
				}
				else if (scene.Storyboards.Count > 1)
				{
					script += String.Format(@"
	else if (currentTimeLine{2} == {0})
	[
		{1}.switchTimelines('{3}');
		currentTimeLine{2} = {4};
	]
", j2 + 1, Animator.Classes.Constants.ScriptClassName, randomNr, scene.Storyboards[j2 + 1].IdExt, j2 + 2);
				}
				// Each slide adds an event that calls GotoNextTimeline at the running sum of
				// durations, e.g. at 3, 7 and 12 s. GetStoryboardFor relies on event i matching
				// storyboard i.
				t += TimeSpan.FromSeconds(slide.DisplayDuration);
				
				scene.TimeableEvents.Add(new Animator.Model.TimeableEvent() { Time = t, Function = next });
				j2++;
			}

			script = script.Replace("[", "{").Replace("]", "}");
			next.Text = script;

			createdJavaScriptProject.Functions.Add(next);

			slideIndex = 0;
			foreach (Slide slide in win.ViewModel.SlideShow.Slides)
			{
				Animator.Model.Element spotOn = createdElements[slide].SpotOnElement;
				Animator.Model.Element spotOff = createdElements[slide].SpotOffElement;
				Animator.Model.Storyboard sb = scene.Storyboards[slideIndex];

				// Per-slide function that jumps to that slide's storyboard and updates the
				// counter, so GotoNextTimeline continues from there. Both spots of the slide call
				// it on click.
				Animator.Model.JavaScriptFunction gotoSb = new Animator.Model.JavaScriptFunction();
				gotoSb.Name = "GotoTimeline_" + (slideIndex + 1);
				gotoSb.Text = Animator.Classes.Constants.ScriptClassName + ".switchTimelines('" + sb.IdExt + "');\r\n    currentTimeLine" + randomNr + " = " + (slideIndex + 1) + ";";

				createdJavaScriptProject.Functions.Add(gotoSb);

				spotOn.OnMouseClick = Animator.Model.EventTypes.ExecCustomFunction;
				spotOn.OnMouseClickParam = gotoSb.Name;

				spotOff.OnMouseClick = Animator.Model.EventTypes.ExecCustomFunction;
				spotOff.OnMouseClickParam = gotoSb.Name;

				slideIndex++;
			}

			List<Animator.Model.Scene> result = new List<Animator.Model.Scene>();
			result.Add(scene);

			return result;
		}

		WizardWindow win;
		WizardWindowViewModel viewModel;

		/// <summary>
		/// Creates the window and view model only once. The settings JSON is loaded only on that
		/// first call, and later calls return the same window whatever JSON they pass.
		/// </summary>
		public Window GetWindow(string templateSettingsJson)
		{
			if (win == null)
			{
				win = new WizardWindow();
				viewModel = win.ViewModel = new WizardWindowViewModel();

				if (!String.IsNullOrEmpty(templateSettingsJson))
				{
					DiskModel diskModel = new DiskModel();
					diskModel.Load(templateSettingsJson, win.ViewModel);
				}
			}
			return win;
		}

		bool isWizardMode = false;
		public bool GetWizardMode()
		{
			return isWizardMode;
		}

		/// <summary>
		/// Needs the window from GetWindow. Each call with true keeps one DoOk and one
		/// DoCancelEvent handler.
		/// </summary>
		public void SetWizardMode(bool wizardMode)
		{
			isWizardMode = wizardMode;
			// Chrome is hidden in wizard mode. Turning the mode off leaves the handlers attached,
			// but they then do nothing because they check isWizardMode.
			win.ViewModel.ShowChrome = !isWizardMode;
			if (isWizardMode)
			{
				win.ViewModel.DoOk -= new EventHandler(ViewModel_DoOk);
				win.ViewModel.DoOk += new EventHandler(ViewModel_DoOk);
				win.ViewModel.DoCancelEvent -= new EventHandler(ViewModel_DoCancel);
				win.ViewModel.DoCancelEvent += new EventHandler(ViewModel_DoCancel);
			}
		}

		/// <summary>
		/// Both handlers raise the wizard events with null sender and arguments.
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

		/// <summary>
		/// Only casts the project, so a non-Project argument throws InvalidCastException.
		/// </summary>
		public void GIFExportDoPrepare(object projectObj)
		{
			Animator.Model.Project project = (Animator.Model.Project)projectObj;
		}

		/// <summary>
		/// Maps a time in the GIF to the storyboard playing then: the first timed event at or after
		/// gifTime gives its index. With events at 3, 7 and 12 s, 5 s gives the second storyboard
		/// and 13 s falls back to the first.
		/// </summary>
		public void GetStoryboardFor(object projectObj, TimeSpan gifTime, out object sceneObj, out object storyboardObj)
		{
			Animator.Model.Project project = (Animator.Model.Project)projectObj;
			Animator.Model.Scene scene = project.Scenes[0];
			sceneObj = scene;
			storyboardObj = null;

			for (int j = 0; j < scene.TimeableEvents.Count; j++)
			{
				Animator.Model.TimeableEvent nextEvent = scene.TimeableEvents[j];
				if (gifTime <= nextEvent.Time)
				{
					storyboardObj = scene.Storyboards[j];
					break;
				}
			}
			if (storyboardObj == null)
				storyboardObj = scene.Storyboards[0];
		}

		/// <summary>
		/// The GIF lasts until the last timed event, which GetResult places at the sum of all slide
		/// durations.
		/// </summary>
		public TimeSpan GetGIFDuration(object projectObj)
		{
			Animator.Model.Project project = (Animator.Model.Project)projectObj;
			Animator.Model.Scene scene = project.Scenes[0];
			return scene.TimeableEvents[scene.TimeableEvents.Count - 1].Time;
		}

		#endregion

		public void ReActivateAfterCompleted()
		{
		}
	}
}
