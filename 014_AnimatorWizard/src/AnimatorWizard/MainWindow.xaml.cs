/*
 * Hosts the wizard's steps in the window's single content area and switches them when the view
 * model's CurrentMainStep changes: project selection, template choice, content entry and export.
 * For content entry, the chosen template's window is created and its Content is moved into the
 * main grid. The template keeps the finish and cancel handlers attached here, which move the
 * wizard to the export or back to the template choice. At export, the content goes back to the
 * template window, the template's result scenes replace the project's scenes, and the export
 * screen is shown. currentTemplate is the state shared by loading, unloading, closing and export,
 * and it must be set before ShowExport runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Animator.Classes;
using Animator;
using Animator.Windows;
using AnimatorWizard.ViewModels;
using A5Interfaces;
using Animator.Model;
using System.Windows.Input;
using System.IO;
using AnimatorWizard.Strings;
using System.Collections.Generic;
using AnimatorWizard.Controls;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.ComponentModel;
using A5Model.Classes;
using SplashScreen = Animator.Windows.SplashScreen;

namespace AnimatorWizard
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			// Splash progress goes to 80 before the XAML is built and to 100 once the view model
			// and timer exist.
			App.SplashScreen.SplashInfo(80, Animator.Properties.Resources.Hauptfensterwirdgela);
			InitializeComponent();
			
			// When the splash does not close at once, the constructor blocks here until the splash
			// sets ShouldShutDown or CorrectCodeEntered.
			if (!App.SplashScreen.SplashClose())
			{
				while (!SplashScreen.ShouldShutDown && !SplashScreen.CorrectCodeEntered)
				{
					// sofort beenden
					if (SplashScreen.ShouldShutDown)
					{
						if (SplashScreen.Current != null)
							SplashScreen.Current.Dispatcher.Invoke(new Action(() => SplashScreen.Current.Close()));
						Application.Current.Shutdown();
					}
					else if (SplashScreen.CorrectCodeEntered)
					{
						break;       // break while
					}

					// Polls both flags every 50 ms, checking them before and after each sleep.
					System.Threading.Thread.Sleep(50);

					// sofort beenden
					if (SplashScreen.ShouldShutDown)
					{
						if (SplashScreen.Current != null)
						{
							SplashScreen.Current.Dispatcher.Invoke(new Action(() => SplashScreen.Current.Close()));
						}
						Application.Current.Shutdown();
					}
					else if (SplashScreen.CorrectCodeEntered)
					{
						break;        // break while
					}
				}
			}

			// Stored as the DataContext, so the XAML bindings and the PropertyChanged subscription
			// below use the same object.
			ViewModel = new MainWindowViewModel();
			ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);

			// the template's Can methods change with its input: the buttons ask them again
			m_PfuschEnableCheckTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background, M_PfuschEnableCheckTimer_Tick, Dispatcher);

			App.SplashScreen.SplashInfo(100, Animator.Properties.Resources.Einstellungenwerdenü);
			// The first step is always the project selection, whatever CurrentMainStep holds.
			ShowProjectSelection();
		}

		#region "members"

		/// <summary>
		/// The template whose content sits in gridContent, or null when none is loaded;
		/// LoadTemplate sets it and UnloadTemplate clears it.
		/// </summary>
		ITemplate_3 currentTemplate;
		/// <summary>
		/// This DispatcherTimer constructor starts the timer at once, so button states are
		/// refreshed every 500 ms for the window's lifetime.
		/// </summary>
		DispatcherTimer m_PfuschEnableCheckTimer;

		#endregion members

		#region "properties"
		
		void M_PfuschEnableCheckTimer_Tick(object sender, EventArgs e)
		{
			if (ViewModel != null)
				ViewModel.UpdateButtonStates();
		}
		/// <summary>
		/// Runs only when a template is loaded and its JSON can be saved: Yes saves and then
		/// closes, No closes without saving, Cancel keeps the window open and also keeps the
		/// template loaded.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (currentTemplate != null)
			{
				if (ViewModel.CanSaveJSON())
				{
					MessageBoxResult result = MessageBox.Show(StringResources.AskSaveSettingsAppExit, Title, MessageBoxButton.YesNoCancel);
					if (result == MessageBoxResult.Yes)
					{
						ViewModel.DoSaveJSON();
					}
					else if (result == MessageBoxResult.Cancel)
					{
						e.Cancel = true;
					}
				}
				if (!e.Cancel) UnloadTemplate();
			}
			base.OnClosing(e);
		}

		/// <summary>
		/// ViewModel
		/// </summary>
		public MainWindowViewModel ViewModel
		{
			get
			{
				// Returns null if the DataContext has been replaced by an object of another type.
				return DataContext as MainWindowViewModel;
			}
			set
			{
				DataContext = value;
			}
		}
		#endregion properties

		#region "Wizard 3"

		#region ViewModel.MainSteps
		/// <summary>
		/// Maps each step to the screen that is built for it; a new TemplateSelectionViewModel
		/// discards the loaded template, so a later content step loads it afresh. Errors are logged
		/// rather than thrown into the view model's setter.
		/// </summary>
		void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e.PropertyName == "CurrentMainStep")
				{
					switch (ViewModel.CurrentMainStep)
					{
						case MainWindowViewModel.MainSteps.ProjectSelection:
							ShowProjectSelection();
							break;
						case MainWindowViewModel.MainSteps.ChooseTemplate:
							ShowTemplateChooser();
							break;

						case MainWindowViewModel.MainSteps.EnterContent:
							ShowEnterContent();
							break;

						case MainWindowViewModel.MainSteps.Export:
							ShowExport();
							break;
					}
				}
				// reset current template
				else if (e.PropertyName == "TemplateSelectionViewModel")
				{
					UnloadTemplate();
				}
			}

			catch (Exception ex)
			{
				Logger.LogError(ex, true, "");
			}
		}
		#endregion

		#region images

		/// <summary>
		/// Builds a fresh screen on every call, so that no earlier state survives a return to this
		/// step.
		/// </summary>
		void ShowProjectSelection()
		{
			ProjectSelection projectSelection = new ProjectSelection();
			projectSelection.ViewModel = ViewModel;

			gridContent.Content = projectSelection;
		}


		/// <summary>
		/// An empty delegate queued at Background priority returns only after the dispatcher has
		/// done its pending higher-priority work, such as layout and rendering.
		/// </summary>
		public static void DoEvents()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
		}


		/// <summary>
		/// takes the scenes of the selected template into the project and shows the export screen
		/// </summary>
		private void ShowExport()
		{
			// Hands the borrowed content back to the template window, passing null as the file,
			// which reverses the move done in LoadTemplate.
			Window templateWindow = currentTemplate.GetWindow(null);

			// move content
			object userControlTemp = gridContent.Content;
			gridContent.Content = null;
			templateWindow.Content = userControlTemp;
			templateWindow.DataContext = gridContent.DataContext;

			// The waiting screen is shown and rendered through DoEvents before GetResult, which
			// blocks the UI thread.
			WaitingScreen screen = new WaitingScreen();
			gridContent.Content = screen;
			DoEvents();

			System.Collections.IEnumerable scenes = ViewModel.selectedTemplate.GetResult();

			int sceneNumber = 1;
			if (ViewModel.TemplateSelectionViewModel.Template.IsGeneratingFunctions)
			{
				ViewModel.Project.JavaScriptProject = (JavaScriptProject)ViewModel.TemplateSelectionViewModel.Template.CreatedJavaScriptProject;
			}

			// clear current scenes
			for (int t = ViewModel.Project.Scenes.Count-1; t >= 0 ; t--)
			{
				// Removes the scenes from the last index down, so each index stays valid while the
				// list shrinks.
				ViewModel.Project.Scenes.RemoveAt(t);
			}

			foreach (Scene scene in scenes)
			{
				scene.Project = ViewModel.Project;

				// Pages are numbered by result order, so three scenes get PageNo 1, 2 and 3.
				scene.PageNo = sceneNumber;
				sceneNumber++;


				ViewModel.Project.Scenes.Add(scene);

				foreach (Element e in scene.Elements)
				{
					// The image path is replaced by whatever AddResource returns for it, so
					// exported images refer to the project's resources.
					if (e is EImage)
						e.BackgroundImagePath = ViewModel.Project.AddResource(Animator.Model.ProjectResource.Resourcetypes.Image, e.BackgroundImagePath);

					e.Scene = scene;
				}
			}

			ExportScreen exportScreen = new ExportScreen();
			exportScreen.ViewModel = ViewModel;
			gridContent.Content = exportScreen;
		}
		#endregion images

		#region innerTemplateProcessing
		/// <summary>
		/// Detaches the view model from the old project screen before dropping it, and unloads any
		/// template, so that going back to this step discards the template.
		/// </summary>
		void ShowTemplateChooser()
		{
			if (gridContent.Content != null && gridContent.Content is ProjectSelection)
			{
				((ProjectSelection)gridContent.Content).ViewModel = null;
				gridContent.Content = null;
			}

			UnloadTemplate();

			TemplateChooser templateChooser = new TemplateChooser();
			templateChooser.ViewModel = ViewModel;
			gridContent.Content = templateChooser;

		}
		#endregion innerTemplateProcessing


		#region steps content

		private void ShowEnterContent()
		{
			if (currentTemplate == null)
			{
				// A new project opens the template empty through a null file; otherwise the stored
				// ProjectJson is passed as the file.
				if (ViewModel.ProjectSelection_New == true)
				{
					// load empty project
					LoadTemplate(ViewModel.selectedTemplate, (string)null);
				}
				else
				{
					// load template with content
					LoadTemplate(ViewModel.selectedTemplate, ViewModel.ProjectJson);
				}
			}
			// do not load same VIEW again
			else LoadTemplate(currentTemplate, null);
		}

		#endregion steps content

		/// <summary>
		/// The handlers are removed before the window is disposed, so a disposed template cannot
		/// move the wizard. A null template is ignored, so repeated calls do nothing.
		/// </summary>
		private void UnloadTemplate()
		{
			if (currentTemplate != null)
			{
				currentTemplate.WizardFinish -= currentTemplate_WizardFinish;
				currentTemplate.WizardCancel -= currentTemplate_WizardCancel;
				currentTemplate.DisposeWindow();
				currentTemplate = null;
			}
		}

		/// <summary>
		/// The parameter hides the field. When ShowEnterContent passes the field itself,
		/// newTemplate is false, so the window is fetched again but no handlers are added.
		/// </summary>
		private void LoadTemplate(ITemplate_3 currentTemplate, string file)
		{
			bool newTemplate = this.currentTemplate != currentTemplate;
			this.currentTemplate = currentTemplate;
			// a wizard template is also an ITemplate, which holds the project
			((ITemplate)this.currentTemplate).Project = ViewModel.Project;

			Window window = this.currentTemplate.GetWindow(file);
			// once per loaded window, so that the template's handlers do not stack
			if (newTemplate)
			{
				this.currentTemplate.SetWizardMode(true);
				this.currentTemplate.WizardFinish += currentTemplate_WizardFinish;
				this.currentTemplate.WizardCancel += currentTemplate_WizardCancel;
			}

			// The content is cleared from the window before it goes into the grid, because an
			// element can have only one parent; the DataContext is copied so its bindings still
			// work.
			object userControlTemp = window.Content;
			window.Content = null;
			gridContent.Content = userControlTemp;
			gridContent.DataContext = window.DataContext;
		}

		// the template's OK leads to the export, its cancel back to the template choice
		void currentTemplate_WizardFinish(object sender, EventArgs e)
		{
			ViewModel.CurrentMainStep = MainWindowViewModel.MainSteps.Export;
		}

		void currentTemplate_WizardCancel(object sender, EventArgs e)
		{
			ViewModel.CurrentMainStep = MainWindowViewModel.MainSteps.ChooseTemplate;
		}

		#endregion "Wizard 3"

		#region trialManagement
		#region trialtitle
		/// <summary>
		/// Opens one of two purchase pages, chosen by the program culture; a failure to start the
		/// browser is logged and shown.
		/// </summary>
		private void textBlockTRIALPurchaseNow_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (A5Culture.Instance.ProgramCulture == A5Culture.ProgramCultures.Japanese)
					System.Diagnostics.Process.Start(@"http://shop-jp.example/rd/wag/buy");
				else
					System.Diagnostics.Process.Start(@"http://shop.example/buy/inwawd");
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, true, "Unable to open website.");
			}
		}

		private void textBlockTRIALActivateNow_MouseDown(object sender, MouseButtonEventArgs e)
		{
			
			try
			{
				Animator.Windows.ActivateLicense activateLicense = new Animator.Windows.ActivateLicense();
				activateLicense.ShowDialog();
				// The license is checked again after the modal dialog closes, and the trial bar is
				// hidden only for a full license that can start.
				if (Animator.Licensing.Instance.CanStart && !Animator.Licensing.Instance.IsDemo())
				{
					stackPanelTRIAL.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, true, "Problem during product activation. Please check you internet connection or contact support.");
			}
		}
		#endregion trialtitle
		#endregion trialmanagent

		#region "initialization"
		/// <summary>
		/// Shuts down if the splash asked for it, then raises the window, hides the trial bar for a
		/// full license and awaits the update message. Each part is logged on failure without a
		/// message box.
		/// </summary>
		async private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SplashScreen.ShouldShutDown)
				{
					Application.Current.Shutdown();
				}				
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, false, "");
			}

			try
			{
				Activate();
				this.Topmost = false;

				if (Licensing.Instance.CanStart && !Licensing.Instance.IsDemo())
				{
					stackPanelTRIAL.Visibility = Visibility.Collapsed;
				}

				UpdateChecker updateChecker = new UpdateChecker();
				// The last argument passes whether a debugger is attached.
				await updateChecker.CheckForUpdateMessage(Licensing.Instance.GetInstallationDate(), Licensing.Instance.TrialDaysLeft, Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Wizard, Debugger.IsAttached);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, false, "");
			}
		}

		#endregion "initialization"

		#region "events form"

		/// <summary>
		/// Saves the configuration, deletes the temporary project directory and prunes log files,
		/// each in its own try, so one failure does not skip the steps after it.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			try
			{
				Animator.Model.Configuration.Instance.Save();
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, false, "");
			}

			try
			{
				DirectoryInfo di = new DirectoryInfo(StorageHelper.Instance.ProjectHomeTemp);
				StorageHelper.RecursiveDelete(di);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, false, "");
			}

			try
			{
				string str = StorageHelper.GetDataDir();
				string[] files = Directory.GetFiles(str, "Logfile_*.txt");
				string thisMonth = DateTime.Today.ToString("yyyy_MM", System.Globalization.CultureInfo.InvariantCulture);
				foreach (string file in files)
				{
					// Takes the seven characters after the eight-character "Logfile_" prefix and
					// deletes the file when they differ from the current yyyy_MM month. An
					// exception, such as from a name too short for this substring, ends the loop
					// without a message.
					string fileDate = Path.GetFileName(file).Substring(8, 7);
					if (fileDate != thisMonth)
						// replace logfile
						File.Delete(file);
				}
			}
			catch (Exception)
			{
			} // ignore
		}

		/// <summary>
		/// A change in a button's enabled state makes the view model work out all button states
		/// again.
		/// </summary>
		private void buttonBack_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (ViewModel != null)
				ViewModel.UpdateButtonStates();
		}

		private void buttonNext_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (ViewModel != null)
				ViewModel.UpdateButtonStates();
		}

		/// <summary>
		/// Runs the same update message as on load, with the last argument fixed to true.
		/// </summary>
		async private void buttonDiscoverOffer_Click(object sender, RoutedEventArgs e)
		{
			UpdateChecker updateChecker = new UpdateChecker();
			await updateChecker.CheckForUpdateMessage(Licensing.Instance.GetInstallationDate(), Licensing.Instance.TrialDaysLeft, Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Wizard, true);
		}
		#endregion "events form"
	}
}
