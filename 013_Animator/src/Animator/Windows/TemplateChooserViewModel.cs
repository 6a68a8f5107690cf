/*
 * Backs the template picker window. On construction it sets the title and wraps each template from
 * the shared TemplateContainer in a TemplateViewModel. SelectedTemplate drives OkEnabled, and its
 * setter raises change notices for both so that bindings on either update. TemplateSettingsJson
 * and LoadSettingsFile carry data between the caller and the window without notifications. The
 * window reads LoadSettingsFile when it loads and fills TemplateSettingsJson when a settings file
 * matches a template.
 */
namespace Animator.Windows
{
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using Animator.Classes;
	using Animator.Templates;
	using Animator.View;
	using A5Interfaces;
	using A5Model.Model;
	using Animator.Properties;

	public class TemplateChooserViewModel : INotifyPropertyChanged
	{
		private ObservableCollection<TemplateViewModel> templateViewModels;

		private string windowTitle;
		private TemplateViewModel selectedTemplate;
		private string loadSettingsFile;
		private string templateSettingsJson;

		public TemplateChooserViewModel()
		{
			WindowTitle = Resources.ChooseTemplate;
			LoadTemplates();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The setter raises no change notice. LoadTemplates assigns the collection from the
		/// constructor, before any binding reads it.
		/// </summary>
		public ObservableCollection<TemplateViewModel> TemplateViewModels
		{
			get { return this.templateViewModels; }
			set { this.templateViewModels = value; }
		}

		public string WindowTitle
		{
			get
			{
				return windowTitle;
			}
			set
			{
				if (windowTitle != value)
				{
					windowTitle = value;
					if (this.PropertyChanged != null)
						this.PropertyChanged(this, new PropertyChangedEventArgs("WindowTitle"));
				}
			}
		}

		public TemplateViewModel SelectedTemplate
		{
			get { return this.selectedTemplate; }
			set
			{
				if (this.selectedTemplate == value) return;
				this.selectedTemplate = value;
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedTemplate"));
					// OkEnabled is derived from SelectedTemplate, so its notice is raised here by
					// hand. Both notices are raised only when a listener is attached.
					this.PropertyChanged(this, new PropertyChangedEventArgs("OkEnabled"));
				}
			}
		}

		public bool OkEnabled
		{
			get { return this.SelectedTemplate != null; }
		}

		/// <summary>
		/// Builds a fresh collection with one view model per template, in the order
		/// TemplateContainer.Instance.Templates yields them, with no filtering.
		/// </summary>
		private void LoadTemplates()
		{
			this.TemplateViewModels = new ObservableCollection<TemplateViewModel>();
			foreach (ITemplate template in TemplateContainer.Instance.Templates)
			{
				TemplateViewModel templateViewModel = new TemplateViewModel(template);
				this.TemplateViewModels.Add(templateViewModel);
			}
		}

		public string TemplateSettingsJson
		{
			get { return this.templateSettingsJson; }
			set { this.templateSettingsJson = value; }
		}

		public string LoadSettingsFile
		{
			get { return this.loadSettingsFile; }
			set { this.loadSettingsFile = value; }
		}
	}
}
