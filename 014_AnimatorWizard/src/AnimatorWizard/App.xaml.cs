/*
 * Sets up the WPF application: the constructor calls the fingerprint routine and applies the
 * program culture to the main thread. Startup hooks the dispatcher exception handler, initialises
 * CEF, then starts a separate STA thread that owns the splash window. The static SplashScreen
 * property is the handoff between the two threads: the startup thread blocks on it until the
 * splash thread has created the window. Unhandled dispatcher exceptions are logged and shown, and
 * the app shuts down only after the user confirms twice.
 */
using Animator.CEF;
using Animator.Classes;
using Animator.Properties;
using Animator.Windows;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using A5Model.Classes;
using SplashScreen = Animator.Windows.SplashScreen;
#pragma warning disable 649

namespace AnimatorWizard
{
    // ReSharper disable once RedundantExtendsListEntry
    /// <summary>
    /// Interaction Eingabe für App.xaml.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            Animator.FingerPrint.Value();

            A5Culture.Instance.OriginalRegionInfo = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            // Both culture and UI culture are set, so formatting and resource lookup on this
            // thread use the program culture.
            Thread.CurrentThread.CurrentCulture = A5Culture.Instance.ProgramCultureInfo;
            Thread.CurrentThread.CurrentUICulture = A5Culture.Instance.ProgramCultureInfo;
        }

        public static SplashScreen SplashScreen
        {
            get
            {
                // Polls every 10 ms until the splash thread assigns the field, so any caller
                // blocks until the window exists.
                while (splashScreen == null)
                    Thread.Sleep(10);
                return splashScreen;
            }
        }

        static SplashScreen splashScreen;

        // Copy: this will be called from main thread
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Current.DispatcherUnhandledException += AppDispatcherUnhandledException;
            CefInit.Init(true, true);
            CefSharpBrowser.PreventAutoImageTimerStartup = true;
            var threadSplash = new Thread(() =>
                {
                    splashScreen = new SplashScreen(); splashScreen.Show();
                    // Closing the splash window shuts down this thread's dispatcher, which makes
                    // Dispatcher.Run return and lets the thread end.
                    splashScreen.Closed += (sender1, e1) => splashScreen.Dispatcher.InvokeShutdown();
                    Dispatcher.Run();
                });
            // WPF windows need an STA thread, and as a background thread it does not keep the
            // process alive on exit.
            threadSplash.SetApartmentState(ApartmentState.STA);
            threadSplash.IsBackground = true;
            threadSplash.Start();
            
            // Goes through the blocking getter, so this waits for the splash thread to create the
            // window before passing 30 and the init status text.
            SplashScreen.SplashInfo(30, Animator.Properties.Resources.StatInit);
        }

        void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            HandleUnhandledException(e);
        }

        void HandleUnhandledException(DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running after the dialog unless
            // the user chooses to close.
            e.Handled = true;
            Logger.LogError(e.Exception, false, "");
            // With message X and inner message Y the text is X, a line break, then Y; without an
            // inner exception the null appends nothing.
            string msg = string.Format(Animator.Properties.Resources.UnhandledException, e.Exception.Message + (e.Exception.InnerException != null ? "\n" + e.Exception.InnerException.Message : null) );
            // Only No leads further: Yes or Cancel just return, and the second prompt shuts down
            // only on Yes.
            if (MessageBox.Show(msg, "Application Error", 
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Error) == MessageBoxResult.No)
			{
                if (MessageBox.Show(Animator.Properties.Resources.WarnAppClose, Animator.Properties.Resources.WarCloseCap, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
					if (Current != null) 
                        Current.Shutdown();
                }
            }
        }
    }
}
