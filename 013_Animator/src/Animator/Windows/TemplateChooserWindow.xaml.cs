/*
 * Code-behind for the template picker, reaching its TemplateChooserViewModel through DataContext.
 * The window closes with Result set to OK in three cases: the user confirms, the user
 * double-clicks while a template is selected, or a loaded settings file names a listed template.
 * In the third case the settings JSON is left on the view model. On load the window first tries
 * the settings file the view model names, then warns about installed templates whose interface
 * version is below 3. Selecting a template that does not implement ITemplate_3 shows an update
 * panel, and the panel's link target depends on the template's assembly name.
 */
namespace Animator.Windows
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Input;
	using A5Interfaces;
	using A5Model.Fenster;
	using A5Model.Model;
	using Animator.Classes;
	using Animator.Properties;
	using Animator.Templates;
	using Microsoft.Win32;
	using Newtonsoft.Json;

	public partial class TemplateChooserWindow : BaseWindow
	{
		public TemplateChooserWindow()
		{
			this.InitializeComponent();
		}

		public TemplateChooserViewModel ViewModel
		{
			get { return this.DataContext as TemplateChooserViewModel; }
			set { this.DataContext = value; }
		}

		private void btOk_Click(object sender, RoutedEventArgs e)
		{
			this.Result = MessageBoxResult.OK;
			this.Close();
		}

		private void btCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start("http://www.motiondesigner.example");
		}

		/// <summary>
		/// Double-clicking only confirms when a template is selected, which is the same condition
		/// that enables OK.
		/// </summary>
		private void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (this.ViewModel.OkEnabled)
			{
				this.Result = MessageBoxResult.OK;
				this.Close();
			}
		}

		private void btLoad_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = A5Model.Properties.Strings.TemplateSettingsFilter;
			ofd.InitialDirectory = StorageHelper.Instance.TemplateSettingsHome;
			if (ofd.ShowDialog(this) == true)
			{
				this.LoadTemplateSettings(ofd.FileName);
			}
		}

		/// <summary>
		/// Reads the file as UTF-8 and parses it as DiskModelBase to get TypeName. Malformed JSON,
		/// a null result or a missing TypeName all return quietly and leave the window open.
		/// </summary>
		public void LoadTemplateSettings(string fileName)
		{
			TemplateTypeMatcher matcher = new TemplateTypeMatcher();
			
			string jsonText = File.ReadAllText(fileName, Encoding.UTF8);
			try
			{
				matcher.settings = JsonConvert.DeserializeObject<DiskModelBase>(jsonText);
			}
			catch (JsonException)
			{
				return;
			}
			if (matcher.settings == null || matcher.settings.TypeName == null) return;
			// The first template whose full runtime type name contains TypeName as a substring
			// wins. For example, a TypeName of "Intro" matches whichever listed template first has
			// "Intro" anywhere in its type name. If no template matches, nothing happens.
			TemplateViewModel item = this.ViewModel.TemplateViewModels.Where(matcher.Matches).FirstOrDefault();
			if (item != null)
			{
				this.ViewModel.SelectedTemplate = item;
				// The raw file text is handed on rather than the parsed object, so fields that
				// DiskModelBase does not declare are kept.
				this.ViewModel.TemplateSettingsJson = jsonText;

				this.Result = MessageBoxResult.OK;
				this.Close();
			}
		}

		/// <summary>
		/// A preset LoadSettingsFile can close the window here when it matches a template. The
		/// old-template check below still runs afterwards.
		/// </summary>
		private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.ViewModel != null)
				if (!string.IsNullOrEmpty(this.ViewModel.LoadSettingsFile))
					if (File.Exists(this.ViewModel.LoadSettingsFile))
						this.LoadTemplateSettings(this.ViewModel.LoadSettingsFile);


			var oldTemplates = TemplateContainer.Instance.TemplateDescriptions.Where(x => x.InterfaceVersion < 3);
			if (oldTemplates.Any())
			{
				// Names are sorted and joined one per line, each prefixed with "- ", before being
				// placed into the warning text.
				var oldTemplateList = string.Join("\r\n", oldTemplates.OrderBy(x => x.FullInfoName).Select(x => "- " + x.FullInfoName));
				var message = string.Format(Properties.Resources.WARN_OldTemplates, oldTemplateList);

				MessageWindow messageWindow = new MessageWindow(false, false, true, false, Constants.ProgramNameCommon, message);
				messageWindow.ShowDialog();
			}
		}

		private void linkLabeDownloadTemplateUpdate_MouseUp(object sender, MouseButtonEventArgs e)
		{
		}

		private void listBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Clearing the selection changes nothing, so the update panel keeps its last state.
			if (this.ViewModel.SelectedTemplate == null) return;
			if (this.ViewModel.SelectedTemplate.Template == null) return;
			if (this.ViewModel.SelectedTemplate.Template is ITemplate_3)
			{
				this.gridTemplateUpdate.Visibility = Visibility.Collapsed;
				this.linkLabelDownloadTemplateUpdate.Tag = "";
				return;
			}
			this.gridTemplateUpdate.Visibility = Visibility.Visible;

			// Five assembly names map to one download link and five to another. Any other assembly
			// gets an empty Tag, which the link's MouseDown handler treats as no link.
			switch (this.ViewModel.SelectedTemplate.Template.GetType().Assembly.GetName().Name)
			{
				case "TemplateBackgroundEffect":
				case "TemplateFloatingImage":
				case "TemplateOverlays":
				case "TemplatePreviewSlider":
				case "TemplateTransText":
					this.linkLabelDownloadTemplateUpdate.Tag = "http://www.motiondesigner.example/download/DOWNLOAD_KEY/setup_watemplates.exe";
					break;
				case "TemplateYTPEnlargeContent":
				case "TemplateYTPIntro2":
				case "TemplateYTPPopUpInfo":
				case "TemplateYTPShortPresentation":
				case "TemplateYTPTemplate3":
					this.linkLabelDownloadTemplateUpdate.Tag = "http://www.motiondesigner.example/download/DOWNLOAD_KEY/setup_watemplates_2.exe";
					break;
				default:
					this.linkLabelDownloadTemplateUpdate.Tag = "";
					break;
			}
		}

		private void linkLabeDownloadTemplateUpdate_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// A null or empty Tag opens nothing.
			string directLink = this.linkLabelDownloadTemplateUpdate.Tag?.ToString() ?? "";
			if (directLink == "") return;
			Process.Start(directLink);
		}

		private sealed class TemplateTypeMatcher
		{

			/// <summary>
			/// Must be set before Matches runs. LoadTemplateSettings has already checked TypeName
			/// for null by that point.
			/// </summary>
			public DiskModelBase settings;

			internal bool Matches(TemplateViewModel templateViewModel)
			{
				return templateViewModel.Template.GetType().ToString().Contains(this.settings.TypeName);
			}
		}
	}
}
