using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using A5Model.Classes;
using Animator.Classes;

namespace Animator.Windows
{
    /// <summary>
    ///     The interface to notify to the user what is happening of
    ///     importance within the process of executing this program.
    /// </summary>
    public partial class SplashScreen
    {
        /// <summary>
        ///     The splash screen currently shown.
        /// </summary>
        public static SplashScreen Current;

        private int _newProgress;

        /// <summary>
        ///     Start instance
        /// </summary>
        public SplashScreen()
        {
            // Cultures are set before InitializeComponent so resources and formatting load in the
            // program's culture.
            Thread.CurrentThread.CurrentCulture = A5Culture.Instance.ProgramCultureInfo;
            Thread.CurrentThread.CurrentUICulture = A5Culture.Instance.ProgramCultureInfo;

            InitializeComponent();
            // Under a debugger the splash is not kept topmost, so it does not cover the debugger
            // windows.
            if (Debugger.IsAttached)
                Topmost = false;

            imageInitializing.Visibility = Visibility.Visible;
            imageDeploy.Visibility = Visibility.Hidden;
            imageTrialOver.Visibility = Visibility.Hidden;

            // a timer to sync progress bar.
            var timer = new DispatcherTimer(DispatcherPriority.Background);
            timer.Tick += timer_Tick;
            timer.Interval = TimeSpan.FromMilliseconds(50);
            timer.Start();
            Current = this;
        }

        /// <summary>
        ///     To know whether the scene should be closed.
        /// </summary>
        /// <value>
        ///     <c>true</c> if [should shut down]; otherwise, <c>false</c>.
        /// </value>
        public static bool ShouldShutDown { get; set; }

        /// <summary>
        ///     Determine whether correct activation codo was submitted previously.
        /// </summary>
        /// <value>
        ///     <c>true</c> if [correct code entered]; otherwise, <c>false</c>.
        /// </value>
        public static bool CorrectCodeEntered { get; set; }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Never moves past the latest target or past 100.
            if (progressBarDeployment.Value < _newProgress && progressBarDeployment.Value < 100)
                progressBarDeployment.Value++;
        }

        /// <summary>
        ///     Removes the status window once it has true value to close.
        /// </summary>
        /// <returns>True to close resources allocation, false otherwise.</returns>
        public bool SplashClose()
        {
            // With no valid licence the splash stays open and shows the trial panel, and false
            // tells the caller not to continue. Invoke is used because the caller may be on
            // another thread.
            if (!Licensing.Instance.CanStart) {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(TrialOver));
                return false;
            }
            // Stops this window's dispatcher loop, which ends the splash. The caller proceeds only
            // on true.
            Dispatcher.InvokeShutdown();
            return true;
        }

        /// <summary>
        ///     Writes what the indication string is based upon to a split screen
        ///     on that indicates what circumstances there are in the state of the program.
        /// </summary>
        /// <param name = "percentage">The percent</param>
        /// <param name="info"></param>
        public void SplashInfo(int percentage, string info)
        {
            // Runs on the splash's dispatcher because progress is reported from other threads.
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    textBlockDeplyInfo.Text = info;
                    // The bar jumps to the previous target, and the new target is then reached by
                    // the timer. For example, a 20 report followed by a 40 report sets the bar to
                    // 20, and it climbs to 40 in about one second.
                    progressBarDeployment.Value = _newProgress;
                    _newProgress = percentage;
                }));
        }

        private void borderTrialOver_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try {
                Process.Start(Constants.WebSiteUrl);
                // The shutdown flag is set only if the website could be opened. A failure leaves
                // the splash as it is.
                ShouldShutDown = true;
            }
            catch (Exception) {
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void buttonEnterCode_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ActivateLicense();
            dialog.ShowDialog();
            // The splash closes only if activation succeeded. Otherwise the trial panel stays up
            // and the user can try again.
            if (Licensing.Instance.CanStart) {
                CorrectCodeEntered = true;
                Close();
            }
        }

        private void buttonEnterCodeCancel_Click(object sender, RoutedEventArgs e)
        {
            borderTrialOver.Visibility = Visibility.Visible;
        }

        private void ellipseClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only raises the flag; the window itself is not closed here.
            ShouldShutDown = true;
        }

        private void TrialOver()
        {
            // Swaps the progress area for the trial-over panel and the close button.
            borderTrialOver.Visibility = Visibility.Visible;
            gridInitializing.Visibility = Visibility.Hidden;
            gridDeploy.Visibility = Visibility.Visible;
        }
    }
}
