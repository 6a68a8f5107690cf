using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using A5Interfaces;
using A5Model.ViewModel;
using Animator.Classes;
using Animator.Model;
using Animator.Templates;
using AnimatorWizard.Model;
using AnimatorWizard.Strings;
using Microsoft.Win32;

namespace AnimatorWizard.ViewModels
{
    /// <summary>
    /// State of the wizard: the main step, the project, the chosen template and the wizard file.
    /// MainWindow shows the step views on CurrentMainStep; the header buttons are bound to the
    /// commands here, which drive the template's own pages while it is shown (EnterContent).
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// DoBack and DoNext move only between neighbouring steps, in this order.
        /// </summary>
        public enum MainSteps
        {
            ProjectSelection,
            ChooseTemplate,
            EnterContent,
            Export
        }

        #region "properties"

        MainSteps currentMainStep = MainSteps.ProjectSelection;
        public MainSteps CurrentMainStep
        {
            get { return currentMainStep; }
            set
            {
                // SetProperty returns true only for a new value, so the caption and the buttons
                // refresh only on a real change of step.
                if (SetProperty(ref currentMainStep, value))
                {
                    FirePropertyChanged("MainStepCaption");
                    UpdateButtonStates();
                }
            }
        }

        public string MainStepCaption
        {
            get
            {
                switch (CurrentMainStep)
                {
                    case MainSteps.ChooseTemplate:
                        return StringResources.MainStepCaption_ChooseTemplate;
                    case MainSteps.EnterContent:
                        return StringResources.MainStepCaption_EnterContent;
                    case MainSteps.Export:
                        return StringResources.MainStepCaption_Export;
                    // Also covers ProjectSelection.
                    default:
                        return StringResources.MainStepCaption_ProjectSelection;
                }
            }
        }

        ObservableCollection<TemplateViewModel> templates;
        /// <summary>
        /// The templates that TemplateContainer finds beside the program; only ITemplate_3
        /// templates can run in the wizard.
        /// </summary>
        public ObservableCollection<TemplateViewModel> Templates
        {
            get
            {
                // Built once on first use. Templates that TemplateContainer finds later are not
                // added.
                if (templates == null)
                    templates = new ObservableCollection<TemplateViewModel>(TemplateContainer.Instance.Templates.Where(t => t is ITemplate_3).Select(t => new TemplateViewModel(t)));
                return templates;
            }
        }

        TemplateViewModel templateSelectionViewModel;
        /// <summary>
        /// The chosen template. Another template drops the settings of an opened wizard file.
        /// </summary>
        public TemplateViewModel TemplateSelectionViewModel
        {
            get { return templateSelectionViewModel; }
            set
            {
                if (SetProperty(ref templateSelectionViewModel, value))
                {
                    // Any change, including to null, drops the loaded settings. That is why Open
                    // sets ProjectJson after it sets the template.
                    ProjectJson = null;
                    UpdateButtonStates();
                }
            }
        }

        /// <summary>
        /// The template of TemplateSelectionViewModel as ITemplate_3 (the same object).
        /// </summary>
        public ITemplate_3 selectedTemplate
        {
            // null when no template is chosen or the template is not an ITemplate_3.
            get { return TemplateSelectionViewModel == null ? null : TemplateSelectionViewModel.Template as ITemplate_3; }
        }

        Project project;
        public Project Project
        {
            get { return project; }
            set { SetProperty(ref project, value); }
        }

        /// <summary>
        /// null means neither option is chosen, and CanNext then keeps Next disabled.
        /// </summary>
        bool? projectSelection_New = true;
        /// <summary>
        /// true: new project, false: open a wizard file (the options of ProjectSelection).
        /// </summary>
        public bool? ProjectSelection_New
        {
            get { return projectSelection_New; }
            set
            {
                if (SetProperty(ref projectSelection_New, value))
                    UpdateButtonStates();
            }
        }

        string projectJson;
        /// <summary>
        /// Template settings of the opened wizard file, handed to the template's GetWindow.
        /// </summary>
        public string ProjectJson
        {
            get { return projectJson; }
            set { SetProperty(ref projectJson, value); }
        }

        string wizardFileName;

        #endregion "properties"

        #region "commands"

        public ICommand NewCommand
        {
            get { return Commands.GetOrCreateCommand(() => NewCommand, DoNew, null); }
        }

        public ICommand OpenCommand
        {
            get { return Commands.GetOrCreateCommand(() => OpenCommand, DoOpen, null); }
        }

        public ICommand SaveCommand
        {
            get { return Commands.GetOrCreateCommand(() => SaveCommand, DoSaveJSON, CanSaveJSON); }
        }

        public ICommand BackCommand
        {
            get { return Commands.GetOrCreateCommand(() => BackCommand, DoBack, CanBack); }
        }

        public ICommand NextCommand
        {
            get { return Commands.GetOrCreateCommand(() => NextCommand, DoNext, CanNext); }
        }

        public ICommand ExportCommand
        {
            get { return Commands.GetOrCreateCommand(() => ExportCommand, DoExport, CanExport); }
        }

        /// <summary>
        /// The buttons ask their commands again; the template's Can methods may have changed.
        /// </summary>
        public void UpdateButtonStates()
        {
            // WPF then calls CanExecute again on every command, which also asks the template.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// A template without its window throws in its Can methods: that counts as false.
        /// </summary>
        static bool AskTemplate(Func<bool> can)
        {
            // Any exception from the template counts as "not allowed", so a button state is never
            // lost to a throw.
            try
            {
                return can();
            }
            catch (Exception)
            {
                return false;
            }
        }

        bool IsTemplateShown
        {
            // The template's window stays active in Export as well, so saving is still possible
            // there.
            get { return selectedTemplate != null && (CurrentMainStep == MainSteps.EnterContent || CurrentMainStep == MainSteps.Export); }
        }

        public bool CanBack()
        {
            return CurrentMainStep != MainSteps.ProjectSelection;
        }

        public void DoBack()
        {
            switch (CurrentMainStep)
            {
                case MainSteps.ChooseTemplate:
                    CurrentMainStep = MainSteps.ProjectSelection;
                    break;
                case MainSteps.EnterContent:
                    ITemplate_3 template = selectedTemplate;
                    // The template's own pages go back first. Only from its first page does Back
                    // leave the template, cancelling it before the step changes.
                    if (template != null && AskTemplate(template.CanBack))
                    {
                        template.DoBack();
                    }
                    else
                    {
                        // first page of the template: leave it
                        if (template != null && AskTemplate(template.CanCancel))
                            template.DoCancel();
                        CurrentMainStep = MainSteps.ChooseTemplate;
                    }
                    break;
                case MainSteps.Export:
                    CurrentMainStep = MainSteps.EnterContent;
                    break;
            }
            UpdateButtonStates();
        }

        public bool CanNext()
        {
            switch (CurrentMainStep)
            {
                case MainSteps.ProjectSelection:
                    // A value is enough, because DoNext turns false into opening a wizard file.
                    return ProjectSelection_New.HasValue;
                case MainSteps.ChooseTemplate:
                    return selectedTemplate != null;
                case MainSteps.EnterContent:
                    return selectedTemplate != null && AskTemplate(selectedTemplate.CanNext);
                default:
                    return false;
            }
        }

        public void DoNext()
        {
            switch (CurrentMainStep)
            {
                case MainSteps.ProjectSelection:
                    // Only true starts a new project. False and null open a wizard file.
                    if (ProjectSelection_New == true)
                        DoNew();
                    else
                        DoOpen();
                    break;
                case MainSteps.ChooseTemplate:
                    CurrentMainStep = MainSteps.EnterContent;
                    break;
                case MainSteps.EnterContent:
                    // Depends on CanNext having confirmed that a template is selected.
                    selectedTemplate.DoNext();
                    break;
            }
            UpdateButtonStates();
        }

        public bool CanExport()
        {
            // Export is offered only from EnterContent, and only once the template can show a
            // preview.
            return CurrentMainStep == MainSteps.EnterContent && selectedTemplate != null && AskTemplate(selectedTemplate.CanPreview);
        }

        public void DoExport()
        {
            // Cancel stays in EnterContent. No goes on without saving. Yes goes on even when the
            // save dialog is cancelled.
            if (CanSaveJSON())
            {
                MessageBoxResult result = MessageBox.Show(StringResources.AskSaveSettings, StringResources.WizardFileTitle, MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Cancel)
                    return;
                if (result == MessageBoxResult.Yes)
                    DoSaveJSON();
            }
            CurrentMainStep = MainSteps.Export;
        }

        #endregion "commands"

        #region "project and wizard file"

        /// <summary>
        /// The project lives in a folder of its own under ProjectHomeTemp, which MainWindow
        /// deletes on close.
        /// </summary>
        Project CreateProject(string name)
        {
            Project newProject = new Project();
            // "N" gives 32 hex digits without hyphens, so every project gets a folder of its own.
            newProject.Directory = Path.Combine(StorageHelper.Instance.ProjectHomeTemp, Guid.NewGuid().ToString("N"));
            // A null or empty name falls back to the default project name.
            newProject.Name = string.IsNullOrEmpty(name) ? StringResources.NewProject : name;
            // as the editor: a new project starts with an 800 x 600 stage
            newProject.StageRect = new Rect(0.0, 0.0, 800.0, 600.0);
            return newProject;
        }

        public void DoNew()
        {
            // A null template also clears ProjectJson, so a new project starts without the
            // settings of an earlier wizard file.
            ProjectSelection_New = true;
            wizardFileName = null;
            TemplateSelectionViewModel = null;
            Project = CreateProject(StringResources.NewProject);
            CurrentMainStep = MainSteps.ChooseTemplate;
        }

        public void DoOpen()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = StringResources.WizardFileFilter;
            dialog.DefaultExt = Constants.WizardFileEnding;
            dialog.Title = StringResources.WizardFileTitle;
            dialog.InitialDirectory = StorageHelper.Instance.WizardHome;
            if (dialog.ShowDialog() == true)
                Open(dialog.FileName);
        }

        /// <summary>
        /// Loads a wizard file and shows its template with the saved settings.
        /// </summary>
        public void Open(string path)
        {
            try
            {
                WizardSaveFile saveFile = new WizardSaveFile(path);
                // The saved name is compared with the template's ToString(), and the first match
                // wins.
                TemplateViewModel template = Templates.FirstOrDefault(t => t.Template.ToString() == saveFile.TemplateName);
                if (template == null)
                    throw new FileLoadException("The template of this wizard file is not installed: " + saveFile.TemplateName, path);

                ProjectSelection_New = false;
                // leave the loaded template first, so its window is disposed even for the same template
                CurrentMainStep = MainSteps.ChooseTemplate;
                // Setting null and then the template makes SetProperty see a change even for the
                // same template. That change clears ProjectJson, so ProjectJson is set only
                // afterwards.
                TemplateSelectionViewModel = null;
                TemplateSelectionViewModel = template;
                ProjectJson = saveFile.SavedJSON;
                Project = CreateProject(saveFile.ProjectName);
                wizardFileName = path;
                // Set last, so the template is shown with ProjectJson and Project already in
                // place.
                CurrentMainStep = MainSteps.EnterContent;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, true, ex.Message);
            }
        }

        public bool CanSaveJSON()
        {
            return IsTemplateShown && AskTemplate(selectedTemplate.CanSave);
        }

        /// <summary>
        /// Saves the template settings as wizard file (WizardSaveFile); the file name becomes the
        /// project name.
        /// </summary>
        public void DoSaveJSON()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = StringResources.WizardFileFilter;
            dialog.DefaultExt = Constants.WizardFileEnding;
            dialog.AddExtension = true;
            dialog.Title = StringResources.WizardFileTitle;
            dialog.InitialDirectory = wizardFileName != null ? Path.GetDirectoryName(wizardFileName) : StorageHelper.Instance.WizardHome;
            // A wizard file saved or opened before is offered again under its own name.
            dialog.FileName = wizardFileName != null ? Path.GetFileName(wizardFileName) : StorageHelper.CreateFileName(Project.Name) + Constants.WizardFileEnding;
            if (dialog.ShowDialog() != true)
                return;

            try
            {
                // The project takes the file name without its ending before WizardSaveFile reads
                // it. For example, "Spring" plus the wizard ending gives the project name
                // "Spring".
                Project.Name = Path.GetFileNameWithoutExtension(dialog.FileName);
                WizardSaveFile saveFile = new WizardSaveFile(Project.Name, (ITemplate)selectedTemplate);
                saveFile.Save(dialog.FileName);
                // Only set once the save has succeeded, so a failed save keeps the earlier file as
                // the default.
                wizardFileName = dialog.FileName;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, true, ex.Message);
            }
        }

        #endregion "project and wizard file"
    }
}
