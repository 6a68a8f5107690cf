/*
 * Lets the user pick web fonts from an online font list and stores the checked ones as user fonts.
 * When the window becomes visible it creates a browser overlay and fetches the list on a
 * BackgroundWorker. Fonts that WebFontManager already has are marked as selected. When the fetch
 * finishes the list is bound and its first entry is selected. Selecting or hovering over a font
 * renders a preview page in the overlay browser. OK hands every checked font to WebFontManager,
 * and closing disposes the overlay.
 */
namespace Animator.Windows
{
	using A5Model.Fenster;
	using A5Model.Model;
	using A5Model.Model.GoogleWebFontApi;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Interaction logic for WebFontLoaderWindow.xaml
	/// </summary>
	public partial class WebFontLoaderWindow : BaseWindow
	{
		private Dictionary<string, WebFont> webFonts;
		private List<WebFont> webFontsList;

		/// <summary>
		/// Becomes true only after the fetch has completed and the list is bound. Until then, OK
		/// does nothing.
		/// </summary>
		private bool binding = false;

		private GWFApi gwfApi = new GWFApi("YOUR_GOOGLE_FONTS_API_KEY");

		private string testText = "Lorem ipsum dolor sit amet, consetetur sadipscing elitr, sed diam nonumy eirmod sed diam voluptua.";

		/// <summary>
		/// Format template for the preview page. {0} takes the stylesheet markup, {1} the font's
		/// inline CSS and {2} the sample text, which is repeated at eight sizes from 10px to 32px.
		/// ShowFontPreview passes a fourth argument that has no placeholder, so string.Format
		/// ignores it.
		/// </summary>
		private string cssCode = @"
<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">
<html>
	<head>
		<title></title>
        {0}
	</head>
	<body>
        <div style=""font-size: 10px; {1}"">
            {2}</div>
        <br />
        <div style=""font-size: 12px; {1}"">
            {2}</div>
        <br />
        <div style=""font-size: 16px; {1}"">
            {2}</div>
        <br />
        <div style=""font-size: 18px; {1}"">
            {2}</div>
        <br />
        <div style=""font-size: 20px; {1}"">
            {2}</div>
        <br />
        <div style=""font-size: 24px; {1}"">
            {2}</div>
        <br />
        <div style=""font-size: 28px; {1}"">
            {2}</div>
        <br />
        <div style=""font-size: 32px; {1}"">
            {2}</div>
        <br />
	</body>
</html>";


		private WebFont hoveredFont = null;

		private WebBrowserOnTransparentWindow.WebBrowserOverlay webBrowserOnTransparentWindow = null;

		public WebFontLoaderWindow()
		{
			this.webFontsList = new List<WebFont>();
			this.InitializeComponent();
		}

		/// <summary>
		/// Runs each time IsVisible becomes true, creating a new overlay and a new worker each
		/// time.
		/// </summary>
		private void BaseWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.IsVisible)
			{
				this.webBrowserOnTransparentWindow = new WebBrowserOnTransparentWindow.WebBrowserOverlay(this.webBrowserOnTransparentPanel);
				var bw = new BackgroundWorker();
				bw.DoWork += this.bw_DoWork;
				bw.RunWorkerCompleted += this.bw_RunWorkerCompleted;
				bw.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Raised back on the thread that started the worker. The list filled by the worker is
		/// bound to the list box only here.
		/// </summary>
		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.linearProgressBar.Visibility = Visibility.Hidden;
			this.fontListbox.ItemsSource = this.webFontsList;
			this.binding = true;
			if (this.webFontsList.Count > 0)
				this.fontListbox.SelectedIndex = 0;
		}

		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			this.FetchWebFontsFromGoogle();
		}

		private void FetchWebFontsFromGoogle()
		{
			// Runs on the worker thread. Each font's IsSelected starts as whether
			// WebFontManager.Instance.AllFonts already contains it, so fonts the user already has
			// show as checked.
			this.webFonts = this.gwfApi.GetFontList();
			foreach (KeyValuePair<string, WebFont> k in this.webFonts)
			{
				k.Value.IsSelected = WebFontManager.ContainsFont(WebFontManager.Instance.AllFonts, k.Value);
				this.webFontsList.Add(k.Value);
			}
		}

		/// <summary>
		/// Errors while building or showing the preview are logged instead of thrown, so one bad
		/// font entry does not break the window.
		/// </summary>
		private void ShowFontPreview(WebFont webFont, string variant, string subset)
		{
			try
			{
				var html = string.Format(this.cssCode,
					GWFApi.GetStylesheet(webFont, variant, subset),
					this.gwfApi.GetCss(webFont),
					this.testText,
					webFont.Name);

				this.webBrowserOnTransparentWindow.WebBrowser.NavigateToString(html);
			}
			catch (System.Exception ex)
			{
				Classes.Logger.LogError(ex, true, "");
			}
		}

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			WebFont item = this.fontListbox.SelectedItem as WebFont;
			if (item == null) return;

			// The preview always uses the font's first variant and first subset.
			this.ShowFontPreview(item, item.Variants[0], item.Subsets[0]);
		}

		/// <summary>
		/// Hovering over a checkbox selects its font in the list. This triggers
		/// ListBox_SelectionChanged, which shows that font's preview.
		/// </summary>
		private void CheckBox_MouseEnter(object sender, MouseEventArgs e)
		{
			if (sender is CheckBox cb)
				if (cb.DataContext is WebFont webFont)
				{
					this.hoveredFont = webFont;
					this.fontListbox.SelectedItem = webFont;
				}

		}

		/// <summary>
		/// The null check followed by clearing the field means a second Closing event does not
		/// dispose the overlay again.
		/// </summary>
		private void BaseWindow_Closing(object sender, CancelEventArgs e)
		{
			if (this.webBrowserOnTransparentWindow != null)
			{
				this.webBrowserOnTransparentWindow.WebBrowser.Dispose();
				this.webBrowserOnTransparentWindow.Close();
				this.webBrowserOnTransparentWindow = null;
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
		}

		private void btOk_Click(object sender, RoutedEventArgs e)
		{
			// Only checked fonts are collected, and the whole list is passed to WebFontManager
			// with WebFontTypes.User.
			if (!this.binding || this.webFontsList == null) return;
			List<WebFont> list = new List<WebFont>();

			foreach (WebFont item in this.webFontsList)
			{
				if (item.IsSelected) list.Add(item);
			}

			WebFontManager.Instance.UpdateUserWebFonts(list, WebFontTypes.User);
			this.Close();
		}

		private void btCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
