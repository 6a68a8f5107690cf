/*
 * Starts the WPF application. The constructor sets the program culture and registers Help for
 * every window. The Startup handler hooks unhandled dispatcher exceptions, initializes the browser
 * layer and starts a splash screen on its own UI thread, which the SplashScreen property hands out
 * once it exists. Unhandled exceptions are reported to the user, who may choose to end the
 * program, and any open undo batch is then closed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using A5Model.Classes;
using Animator.CEF;
using Animator.Classes;
using System.Windows.Input;
using Animator.Properties;
using System.Windows.Threading;
using A5Model.Model;
using System.Diagnostics;
using Animator.Model;
using Animator.Windows;
using MonitoredUndo;

namespace Animator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application

    {
        /// <summary>
        /// Stores the commandline startup parameters.
        /// </summary>
        public static string[] StartupArgs;

        //Show splashscreen
        private static Animator.Windows.SplashScreen splashScreen;

        /// <summary>
        /// Blocks the caller in 10 ms steps until the splash thread has assigned the field.
        /// </summary>
        public static Animator.Windows.SplashScreen SplashScreen
        {
            get
            {
                while (splashScreen == null) //Application is still starting
                {
                    Thread.Sleep(10);
                }
                return splashScreen;
            }
        }

        public App()
        {
            // Recorded before the thread cultures below are replaced with the program culture.
            A5Culture.Instance.OriginalRegionInfo = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            Thread.CurrentThread.CurrentCulture = A5Culture.Instance.ProgramCultureInfo;
            Thread.CurrentThread.CurrentUICulture = A5Culture.Instance.ProgramCultureInfo;

            FingerPrint.Value();

            // Cannot be done per-Window as we can not be sure when dialogues will be opened.
            CommandBinding cb = new CommandBinding(ApplicationCommands.Help, new ExecutedRoutedEventHandler(Help_Executed), new CanExecuteRoutedEventHandler(Help_Enabled));
            // Registered on the Window class, so it also covers dialogs created later.
            CommandManager.RegisterClassCommandBinding(typeof(Window), cb);
        }

        /// <summary>
        /// Exact start of program. Just initializes applications resources.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Hooked first so exceptions the dispatcher catches later reach ShowErrorReport.
            this.DispatcherUnhandledException += this.AppDispatcherUnhandledException;

            CefInit.Init(true, true);

            // A separate STA thread with its own dispatcher keeps the splash painting while the
            // main thread starts up.
            Thread thr = new Thread(new ThreadStart(() =>
            {
                splashScreen = new Animator.Windows.SplashScreen();
                splashScreen.Show();
                //Than enter regular start up sequence
                splashScreen.Closed += (x, y) => splashScreen.Dispatcher.InvokeShutdown();
                // Loops until the Closed handler shuts this dispatcher down, which ends the
                // thread.
                Dispatcher.Run();
            }));//end thread
            thr.SetApartmentState(ApartmentState.STA);
            // Background, so this thread never keeps the process alive.
            thr.IsBackground = true;
            thr.Start();

            // Store command line startup parameters for use elsewhere
            StartupArgs = e.Args;

            SplashScreen.SplashInfo(30, Animator.Properties.Resources.StatInit);
        }

        private void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowErrorReport(e);
        }

        //Generate detailed error report
        private void ShowErrorReport(DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled keeps the application running unless the user closes it below.
            e.Handled = true;
            Logger.LogError(e.Exception, false);

            string errorReport = "";
            // The inner message follows on a new line; without one, the null appends nothing.
            errorReport = string.Format(Animator.Properties.Resources.UnhandledException, e.Exception.Message + (e.Exception.InnerException != null ? "\n" +
                    e.Exception.InnerException.Message : null));

            //Show notification to user and if error followed by exit, allow cancel of exit
            if (MessageBox.Show(errorReport, "Application Error", MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Error) == MessageBoxResult.No)
            {
                // Reached only on No; only Yes here shuts the program down.
                if (MessageBox.Show(Animator.Properties.Resources.WarnAppClose, Animator.Properties.Resources.WarCloseCap,
                   MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    Application.Current.Shutdown();
                }
            }
            // Runs whatever the user chose; failures here are swallowed.
            try
            {
                // Close an open undo batch so the undo history stays consistent.
                if (UndoService.Current[MyUndoRoot.Instance].IsInBatch)
                {
                    UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
                    UndoService.Current[MyUndoRoot.Instance].Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lets the dispatcher process pending work. Usefull for refreshing UI.
        /// </summary>
        public static void DoEvents()
        {
            // A synchronous Invoke at Background priority returns only after queued
            // higher-priority work, such as rendering and input, has run.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Picks a manual for the program culture from the program directory; Japanese opens an
            // online help page, and any other culture gets the English manual.
            if (A5Culture.Instance.ProgramCulture == A5Culture.ProgramCultures.Germany)
                System.Diagnostics.Process.Start(Path.Combine(StorageHelper.GetProgramDir(), "manual_de.pdf"));
            else if (A5Culture.Instance.ProgramCulture == A5Culture.ProgramCultures.IT)
                System.Diagnostics.Process.Start(Path.Combine(StorageHelper.GetProgramDir(), "manual_it.pdf"));
            else if (A5Culture.Instance.ProgramCulture == A5Culture.ProgramCultures.Japanese)
                System.Diagnostics.Process.Start("http://product-help.example/rd/wap/help");
            else
                System.Diagnostics.Process.Start(Path.Combine(StorageHelper.GetProgramDir(), "manual_en.pdf"));
        }

        private void Help_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled, so Help works in every window.
            e.CanExecute = true;
        }
    }
}
