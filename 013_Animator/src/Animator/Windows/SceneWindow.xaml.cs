using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using A5Model.Classes;
using A5Model.GIFAnimation;
using Animator.CEF;
using Animator.Classes;
using Animator.Properties;

namespace Animator.Windows
{
    /// <summary>
    ///     Make it appropriate for the user to save the current scene
    ///     as an animated GIF, or nullify the action to render such action.
    /// </summary>
    public partial class SceneWindow
    {
        /// <summary>
        ///     Gets or sets the export GIF dialog.
        /// </summary>
        /// <value>
        ///     The export GIF dialog.
        /// </value>
        public System.Windows.Forms.SaveFileDialog exportGifDialog;

        // The length of the movement.
        private TimeSpan _duration;

        // Interactor for the web user interface layer.
        private CefSharpBrowser _webBrowser;

        // Displays the scene at a given position.
        private Func<TimeSpan, Task<bool>> _displaySceneFunc;

        // The display timer.
        private DispatcherTimer _renderTimer;

        // Intermediary means whose purpose is to export as gif.
        private AnimatedGifEncoder _encoder;

        private TimeSpan _mediaPosition;
        private TimeSpan _mediaProgress;
        private TimeSpan _mediaCurrentDuration;
        private bool _initRender;

        // Set when the user cancels the export.
        private bool _isCanceled;

        // State flag to define if there is an ongoing process.
        private bool _isProcessing;

        /// <summary>
        ///     Initializes a new instance of the window.
        /// </summary>
        public SceneWindow()
        {
            InitializeComponent();
            // Owned by the main window, so CenterOwner places the dialog over it and the dialog
            // stays above it.
            Owner = Application.Current.MainWindow;
            Topmost = false;
            labelStatus.Text = Properties.Resources.StatusText_Choose;
            UpdateTitle();
        }

        private void UpdateTitle()
        {
            var t = "";
            if (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Trial ||
                Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Try)
                t = " " + Properties.Resources.TRIAL_INFO;
            Title = Constants.ProgramNameExact + " " + Constants.Version + t;
        }

        private void SceneWindow_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        ///     Copy the the content in the indicated parameters.
        /// </summary>
        /// <param name = "sceneDuration">How long the scene that is to be exported should maintain.</param>
        /// <param name="webControl"></param>
        /// <param name="displaySceneFunc"></param>
        public void LoadProject(TimeSpan sceneDuration, CefSharpBrowser webControl, Func<TimeSpan, Task<bool>> displaySceneFunc)
        {
            _webBrowser = webControl;
            _displaySceneFunc = displaySceneFunc;
            _duration = sceneDuration;
            // Shown with one decimal, for example a 4.25 second scene displays as "4.3s".
            labelDuration.Text = _duration.TotalSeconds.ToString("0.0") + "s";
        }

        internal void SaveThumb(string tempFilename)
        {
            _webBrowser.SaveBitmapThumbnail(tempFilename, false);
        }

        /// <summary>
        ///     Gets the frame rate.
        /// </summary>
        /// <value>
        ///     The frame rate.
        /// </value>
        public int FrameRate
        {
            // Falls back to 25 frames per second when the up/down box is empty.
            get { return updownFPS.Value.HasValue ? updownFPS.Value.Value : 25; }
        }

        /// <summary>
        ///     Gets the Source Name.
        /// </summary>
        public string T1Text
        {
            get { return textBoxFilePath.Text; }
        }

        /// <summary>
        ///     Gets a value indicating whether to Loop.
        /// </summary>
        /// <value>
        ///     <c>true</c> if Loop; otherwise, <c>false</c>.
        /// </value>
        public bool Repeat
        {
            get { return true; }
        }

        private void buttonSelectFile_Click(object sender, RoutedEventArgs e)
        {
            if (exportGifDialog == null)
            {
                exportGifDialog = new System.Windows.Forms.SaveFileDialog
                {
                    AddExtension = true,
                    CheckPathExists = true,
                    DefaultExt = ".gif",
                    Filter = Properties.Resources.FileFilterGif,
                    FilterIndex = 0,
                    Title = Properties.Resources.ExportGif
                };
            }

            if (exportGifDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxFilePath.Text = exportGifDialog.FileName;
                buttonExport.IsEnabled = true;
                labelStatus.Text = Properties.Resources.StatusText_Waiting;
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            _isCanceled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs evt)
        {
            StartExport();
        }

        private void StartExport()
        {
            try {
                _isProcessing = true;

                // Fractional frames are truncated, for example 2.5 s at 25 fps gives 62 frames.
                // The render loop below keeps adding frames while the position is not past the
                // duration, so the bar's Maximum only approximates the real count. ProgressBar
                // coerces Value to Maximum.
                var frames = (int) (_duration.TotalSeconds*FrameRate);
                groupBoxProgress.Visibility = Visibility.Collapsed;
                progressBarExportAsGif.Maximum = frames;
                progressBarExportAsGif.Value = 0;
                progressBarExportAsGif.Visibility = Visibility.Visible;
                buttonCancel.IsEnabled = true;
                buttonExport.Visibility = Visibility.Collapsed;
                labelStatus.Text = Properties.Resources.StatusText_Running;
                _encoder = new AnimatedGifEncoder();
                _encoder.Start(T1Text);
                _encoder.SetFrameRate(FrameRate);
                // A loop count of 0 in a GIF means repeat forever, and Repeat always returns true.
                _encoder.SetRepeat(Repeat ? 0 : 1);
                // Passes 20 when "High quality" is checked and 1 for "Fast".
                _encoder.SetQuality(radioButtonQuality.IsChecked == true ? 20 : 1);

                _mediaPosition = TimeSpan.Zero;
                _mediaProgress = TimeSpan.Zero;
                _mediaCurrentDuration = _duration;
                _initRender = true;

                // Each tick performs one half of a frame step. The interval is the time the
                // browser gets between displaying a position and having it captured.
                _renderTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher)
                {
                    Interval = radioButtonQuality.IsChecked == true ? TimeSpan.FromSeconds(0.1) : TimeSpan.FromSeconds(0.3)
                };
                _renderTimer.Tick += M_renderTimer_Tick;
                _renderTimer.Start();
            } finally {
            }
        }

        /// <summary>
        /// The timer is stopped first so no further tick fires while the async frame step is
        /// awaiting. RenderNextFrameAsync restarts it when more work remains.
        /// </summary>
        private void M_renderTimer_Tick(object sender, EventArgs evt)
        {
            _renderTimer.Stop();
            Dispatcher.Invoke(new Action(ExportGifAsync));
        }

        private async Task<bool> RenderNextFrameAsync()
        {
            // Cancel from the button or from closing the window is only acted on here, at the next
            // frame step.
            if (_isCanceled)
            {
                ExportDone();
                return false;
            }

            // Frames alternate between two ticks. On the first, the scene is moved to the current
            // position; on the next, that state is captured. Capturing in the same tick would grab
            // the browser before it has redrawn.
            if (_initRender) {
                _initRender = false;
                await _displaySceneFunc(_mediaProgress);
                _renderTimer.Start();
            }
            else {
                // The thumbnail goes through a temp file. Image.FromFile keeps the file locked
                // until the image is disposed, so Dispose must run before File.Delete.
                var tempFilename = Path.GetTempFileName();
                SaveThumb(tempFilename);

                var frameBitmap = System.Drawing.Image.FromFile(tempFilename);
                try {
                    _encoder.AddFrame(frameBitmap);
                }
                finally {
                    frameBitmap.Dispose();
                }
                File.Delete(tempFilename);

                // Both positions advance by one frame period, for example 0.04 s at 25 fps.
                _mediaPosition = _mediaPosition.Add(TimeSpan.FromSeconds(1.0/FrameRate));
                _mediaProgress = _mediaProgress.Add(TimeSpan.FromSeconds(1.0/FrameRate));
                progressBarExportAsGif.Value += 1;

                // Stops only once the position is past the duration, so the frame at exactly the
                // duration is still captured.
                if (_mediaPosition > _mediaCurrentDuration) // _mediaCurrentDuration == _duration
                {
                    ExportDone();
                }
                else {
                    _initRender = true;
                    _renderTimer.Start();
                }
            }
            return true;
        }


        /// <summary>
        ///     Renders the next step of the animated GIF export.
        /// </summary>
        private async void ExportGifAsync()
        {
            await RenderNextFrameAsync();
        }

        /// <summary>
        /// Finish completes the GIF file, so it must run on both normal completion and cancel.
        /// </summary>
        private void ExportDone()
        {
            _renderTimer.IsEnabled = false;
            _renderTimer.Tick -= M_renderTimer_Tick;
            _encoder.Finish();
            // _isProcessing is cleared before Close so Window_Closing lets this close through
            // instead of turning it into another cancel.
            _isProcessing = false;
            groupBoxProgress.Visibility = Visibility.Visible;
            progressBarExportAsGif.Visibility = Visibility.Collapsed;
            buttonCancel.IsEnabled = false;
            labelStatus.Text = Properties.Resources.StatusText_Done;
            Close();
            // The output folder is opened only after a completed export, not after a cancel.
            if (!_isCanceled)
                System.Diagnostics.Process.Start(Path.GetDirectoryName(T1Text));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing during an export is turned into a cancel. The next frame step calls
            // ExportDone, which closes the window.
            if (!_isProcessing) return;
            // let the running export stop before closing.
            e.Cancel = true;
            _isCanceled = true;
        }
    }
}
