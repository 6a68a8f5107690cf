/*
 * Runs the final wizard step. Three button handlers export the wizard's project as HTML5 into a
 * chosen folder, as a GIF through a modal SceneWindow, or as an editor project file. The ViewModel
 * setter sets the data context and enables the GIF button from the selected template, and the GIF
 * handler checks the same condition again. Each export catches its exceptions and hands them to
 * Logger, so a failed export reports an error instead of ending the wizard.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using A5Interfaces;
using Animator;
using Animator.Classes;
using Animator.Model;
using AnimatorWizard.Strings;
using AnimatorWizard.ViewModels;
using Microsoft.Win32;

namespace AnimatorWizard
{
    /// <summary>
    /// Step 4: exports the scenes the template built into ViewModel.Project: HTML5, GIF (when the
    /// template allows it) and the project file for the editor.
    /// </summary>
    public partial class ExportScreen : UserControl
    {
        /// <summary>
        /// The dialog is created on first use and kept, so later exports reopen it with the folder
        /// selected before.
        /// </summary>
        System.Windows.Forms.FolderBrowserDialog exportDialog;

        public ExportScreen()
        {
            InitializeComponent();
        }

        public MainWindowViewModel ViewModel
        {
            get { return DataContext as MainWindowViewModel; }
            set
            {
                DataContext = value;
                // Without a view model or a template, the button stays disabled.
                buttonExportGIF.IsEnabled = value != null && value.selectedTemplate != null && value.selectedTemplate.GIFExportEnabled;
            }
        }

        /// <summary>
        /// HTML5 export as the editor does it: the runtime ends and the watermark is set by the licence.
        /// </summary>
        private void buttonExportAnimation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (exportDialog == null)
                {
                    exportDialog = new System.Windows.Forms.FolderBrowserDialog();
                    exportDialog.Description = StringResources.ExportAnimationInfo;
                }
                if (exportDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                // Exports into the chosen folder with "media" as the media folder name. The last
                // argument is true for a demo or free licence.
                StorageHelper.Instance.ExportProject(exportDialog.SelectedPath, ViewModel.Project, "media",
                                                     Licensing.Instance.GetCrippledRuntimeEnd(),
                                                     Licensing.Instance.IsDemo() ||
                                                     Licensing.Instance.IsFree());
                MessageBox.Show(StringResources.StatusText_Done, StringResources.ExportAnimation);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, true, ex.Message);
            }
        }

        private void buttonExportGIF_Click(object sender, RoutedEventArgs e)
        {
            ITemplate_3 template = ViewModel.selectedTemplate;
            // Returns without opening a window when no template is selected or the template
            // forbids GIF export.
            if (template == null || !template.GIFExportEnabled)
                return;

            try
            {
                SceneWindow sceneWindow = new SceneWindow();
                // The window gets the template and the project before it is shown modally.
                sceneWindow.Initialize(template, ViewModel.Project);
                sceneWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, true, StringResources.ExportGIFError);
            }
        }

        /// <summary>
        /// Saves the project for the editor; its media folder goes beside the project file.
        /// </summary>
        private void buttonExportProject_Click(object sender, RoutedEventArgs e)
        {
            Project project = ViewModel.Project;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = StringResources.ExportProject + " (*" + Constants.ProjectFileEnding + ")|*" + Constants.ProjectFileEnding;
            dialog.DefaultExt = Constants.ProjectFileEnding;
            dialog.Title = StringResources.ExportProjectInfo;
            dialog.InitialDirectory = StorageHelper.Instance.ProjectHome;
            dialog.FileName = StorageHelper.CreateFileName(project.Name) + Constants.ProjectFileEnding;
            // ShowDialog returns a nullable bool, so both cancel (false) and null end here.
            if (dialog.ShowDialog() != true)
                return;

            string directory = project.Directory;
            string fileName = project.FileName;
            try
            {
                // This is read before Directory and FileName change, so it still names the current
                // storage folder. The second call, after the change, yields the new one beside the
                // chosen file.
                string storageDir = StorageHelper.Instance.GetProjectStorageDir(project);
                project.Directory = Path.GetDirectoryName(dialog.FileName);
                project.FileName = Path.GetFileName(dialog.FileName);
                // The media is copied first, then SaveProject writes the file at the new path.
                StorageHelper.CopyDirectory(storageDir, StorageHelper.Instance.GetProjectStorageDir(project));
                StorageHelper.Instance.SaveProject(project);
                MessageBox.Show(StringResources.StatusText_Done, StringResources.ExportProject);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, true, ex.Message);
            }
            finally
            {
                // the wizard goes on with its own copy
                project.Directory = directory;
                project.FileName = fileName;
            }
        }
    }
}
