/*
 * Collects GIF export settings: target file, frame rate, looping, and whether to export the
 * current scene or all scenes. When opened with a main window, it also renders the animation into
 * an animated GIF. The export walks the chosen scenes and makes each one the main window's current
 * scene and storyboard. It then steps time by one frame interval, snapshots the view to a temp
 * image, passes that image to the encoder and advances the progress bar. Without a main window,
 * the window only collects settings: the export button closes it with a true result, and the
 * caller reads FrameRate, T1Text and Repeat.
 */
using Animator.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MonitoredUndo;

namespace Animator.Windows
{
    public partial class ExportGifWindow : Window
    {
        /// <summary>
        /// Null when the parameterless constructor is used; Button_Click uses that to choose
        /// between exporting here and only returning the settings.
        /// </summary>
        MainWindow mainWindow;

        /// <summary>
        /// Created on the first file selection and then reused, so it keeps its FileName between
        /// selections.
        /// </summary>
        public System.Windows.Forms.SaveFileDialog exportGifDialog = null;

        public ExportGifWindow(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
            InitializeComponent();
        }
        public ExportGifWindow()
        {
            InitializeComponent();
            // Without a main window there is no current scene to choose, so that row is hidden and
            // the window stays above the others.
            currentSceneRow.Height = new GridLength(0);
            Topmost = true;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            if (mainWindow == null)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                await ExportGif();
            }
        }

        private void Expander_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.Image)
            {
                Close();
            }

        }

        private async System.Threading.Tasks.Task ExportGif()
        {
            // An empty frame-rate box falls back to 25 frames per second, the same default that
            // FrameRate returns.
            int numFPS = numFps.Value != null ? numFps.Value.Value : 25;

            List<Scene> exportScenes = new List<Scene>();

            if (buttonCurrentScene.IsChecked == true)
                exportScenes.Add(mainWindow.currentScene);
            else
                exportScenes.AddRange(mainWindow.currentProject.Scenes);

            // Scenes without a main storyboard add nothing to the total and are skipped again in
            // the capture loop.
            TimeSpan totalDuration = TimeSpan.Zero;
            foreach (Scene scene in exportScenes)
            {
                Storyboard storyboard = scene.FindMainStoryboard();
                if (storyboard != null)
                    totalDuration += storyboard.Duration;
            }

            // Used only as the progress maximum; for example, 2 s at 25 fps gives 50.
            int totalFrameCount = (int)(totalDuration.TotalSeconds * numFPS);

            SizeToContent = System.Windows.SizeToContent.Height;
            groboxExporting.Visibility = System.Windows.Visibility.Collapsed;
            progressBarLevel.Maximum = totalFrameCount;
            progressBarLevel.Value = 0;
            progressBarLevel.Visibility = System.Windows.Visibility.Visible;
            // The loop below awaits and lets the UI handle input, so both buttons are disabled to
            // stop a second export or a close from starting mid-encode.
            btnCancel.IsEnabled = false;
            btnExport.IsEnabled = false;

            A5Model.GIFAnimation.AnimatedGifEncoder enc = new A5Model.GIFAnimation.AnimatedGifEncoder();
            enc.Start(txtFN.Text);//新建立一个gif文件
            enc.SetFrameRate(numFPS);//设置 帧数
            enc.SetRepeat(buttonRepeat.IsChecked == true ? 0 : -1);//设置 -1：不循环，0：总是循环
            foreach (Scene wannabeScene in exportScenes)
            {
                // Skips the switch when the wanted scene is already current.
                if (mainWindow.currentScene != wannabeScene)
                    await mainWindow.SwitchScenes(wannabeScene);

                Storyboard storyboard = wannabeScene.FindMainStoryboard();

                if (storyboard == null)
                    continue;

                await mainWindow.SetCurrentStoryboard(storyboard, true);

                TimeSpan currentTime = TimeSpan.Zero;
                while (true)
                {
                    // Each step renders the scene at currentTime, captures it to a new temp file,
                    // encodes it and deletes the file. Times run from 0 up to and including the
                    // duration; for example, 2 s at 25 fps captures at 0, 40 ms, and so on to 2000
                    // ms, which is 51 captures.
                    await mainWindow.DisplayScene(currentTime);

                    string file = System.IO.Path.GetTempFileName();
                    MainWindow.StaticWebControl.SaveBitmapThumbnail(file, true);
                    // An empty file means nothing was captured, so that step adds no frame. The
                    // image is disposed before File.Delete because GDI+ keeps the file locked
                    // while the Image is alive.
                    if (new FileInfo(file).Length > 0)
                        using (System.Drawing.Image image = System.Drawing.Image.FromFile(file))
                        {
                            enc.AddFrame(image);
                        }
                    File.Delete(file);

                    currentTime = currentTime.Add(TimeSpan.FromSeconds(1.0 / numFPS));
                    progressBarLevel.Value += 1;
                    if (currentTime > mainWindow.CurrentStoryboard.Duration)
                        break;
                }
            }

            // Finish completes the GIF file, and the window closes only after every chosen scene
            // has been captured.
            enc.Finish();
            Close();
        }

        /// <summary>
        /// FrameRate, T1Text and Repeat expose the chosen settings to whoever showed this window
        /// without a main window.
        /// </summary>
        public int FrameRate
        {
            get { return numFps.Value != null ? numFps.Value.Value : 25; }
        }

        public string T1Text
        {
            get { return txtFN.Text; }
        }


        public bool Repeat
        {
            get { return buttonRepeat.IsChecked == true; }
        }

        private async void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            await ExportGif();
        }

        private void buttonSelectFile_Click(object sender, RoutedEventArgs e)
        {
            if (exportGifDialog == null)
            {
                exportGifDialog = new System.Windows.Forms.SaveFileDialog();
                exportGifDialog.AddExtension = true;
                exportGifDialog.CheckPathExists = true;
                exportGifDialog.DefaultExt = ".gif";
                exportGifDialog.Filter = Animator.Properties.Resources.FileFilterGif;
                exportGifDialog.FilterIndex = 0;

                exportGifDialog.Title = Animator.Properties.Resources.ExportGif;
            }

            // A confirmed choice fills the file box and enables the export button.
            if (exportGifDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtFN.Text = exportGifDialog.FileName;
                btnExport.IsEnabled = true;
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
