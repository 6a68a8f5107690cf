/*
 * Previews a project's scenes in an embedded web control and exports them as an animated GIF.
 * Initialize prepares the template and shows the first scene, while SelectScene and
 * SelectStoryboard choose what setProgress turns into HTML for a given time. After a target file
 * is chosen, StartRender starts a dispatcher timer, and each frame takes two ticks: one loads the
 * HTML for the current time, and the next saves the rendered control as an image and appends it to
 * the encoder. Every run ends in onFinish, reached after the stop time, on cancel, on a close
 * request, or when the template yields no scene or storyboard.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Drawing;

using Animator.Model;
using Animator;

using AnimatorWizard.Strings;
using Animator.Classes;
using Animator.Controls;
using A5Model.GIFAnimation;
using System.ComponentModel;
using A5Interfaces;



namespace AnimatorWizard
{
    /// <summary>
    /// Interaction logic for SceneWindow.xaml
    /// </summary>
    public partial class SceneWindow : Window
    {
        public System.Windows.Forms.SaveFileDialog exportGifDialog;
        private Project m_project;
        private Scene m_scene;
        private Storyboard m_sb;
        private TimeSpan m_duration;
        private ITemplate_3 m_template;


        /// <summary>
        /// Restarted after every phase of a frame and stopped at the start of each tick, so at most
        /// one phase is ever pending.
        /// </summary>
        private DispatcherTimer m_renderTimer;
        private AnimatedGifEncoder m_gifMaker;



        private TimeSpan m_current;
        private TimeSpan m_stopTime;
        private TimeSpan m_storyboardTime;
        /// <summary>
        /// Phase flag for the current frame: true means the next tick loads the frame's HTML, false
        /// means the next tick captures what was loaded.
        /// </summary>
        private bool m_rendering;
        /// <summary>
        /// Set by the cancel button or by a close request during a run, and checked at the start of
        /// each tick.
        /// </summary>
        private bool m_cancel = false;
        /// <summary>
        /// True from StartRender until onFinish, and used by Window_Closing to turn a close request
        /// into a cancel.
        /// </summary>
        private bool m_renderingRun = false;

        public SceneWindow()
        {
            InitializeComponent();
            this.Owner = App.Current.MainWindow;
            this.Topmost = false;

            
			
			
			// so that local://base_request.html gets mapped to html in project dir
			this.webControl.ResourceRequest += new Awesomium.Core.ResourceRequestEventHandler(webControl_ResourceRequest);


            this.labelDone.Text = StringResources.StatusText_Choose;
        }


        #region WebBrowser
        private Awesomium.Core.ResourceResponse webControl_ResourceRequest(object sender, Awesomium.Core.ResourceRequestEventArgs e)
        {
            // so that local://base_request.html gets mapped to html in project dir
            if (e.Request.Url.StartsWith("local://base_request.html/"))
            {
                string filename = e.Request.Url.Substring("local://base_request.html/".Length);
                string fileSpec = StorageHelper.Instance.GetProjectStorageDir(m_project) + "\\" + filename;
                string decodedFileSpec = Uri.UnescapeDataString(fileSpec);
                Awesomium.Core.ResourceResponse res = new Awesomium.Core.ResourceResponse(decodedFileSpec);

                return res;
            }

            return null;
        }
        #endregion WebBrowser


        private void SceneWindow_Closed(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Prepares the template for GIF export and shows the first scene of the project.
        /// </summary>
        /// <param name="template"></param>
        /// <param name="project"></param>
        internal void Initialize(ITemplate_3 template, Project project)
        {
            // The template is prepared before any scene is selected or the duration is read, so
            // both calls below see the prepared project.
            template.GIFExportDoPrepare(project);

            m_template = template;

            m_project = project;
            this.webControl.Project = m_project;

            this.webControl.Width = m_project.StageRect.Width;
            this.webControl.Height = m_project.StageRect.Height;

            // Assumes the project has at least one scene, and SelectScene assumes that scene has
            // at least one storyboard.
            this.SelectScene(project.Scenes[0]);
            Storyboard s = m_scene.FindMainStoryboard();
            if (s != null)
            {
                this.SelectStoryboard(s);
                this.setProgress(TimeSpan.Zero);
                m_duration = m_template.GetGIFDuration(m_project);
                // Shown with one decimal, so a duration of 2.46 seconds displays as 2.5s.
                labelDuration.Text = m_duration.TotalSeconds.ToString("0.0") + "s";
            }
        }  



        internal void SelectScene(Scene scene)
        {
            // Detaches the previous scene's elements and clears m_sb and m_scene before the new
            // scene's elements are attached.
            this.UnregisterPlayerUpdate();

            m_scene = scene;
            
            
            foreach (Element e in m_scene.Elements)
            {
                RegisterPlayerUpdate(e);
            }

            // choose the first storyboard
            m_sb = scene.Storyboards[0];

            // Renders time zero of the new scene right away. During an export, processTicking
            // loads its own frame HTML after this.
            this.setProgress(TimeSpan.Zero);
        }

        private void UnregisterPlayerUpdate()
        {
            if (m_scene != null)
            {
                foreach (Element e in m_scene.Elements)
                {
                    UnregisterPlayerUpdate(e);
                }


                m_sb = null;

                m_scene = null;
            }
        }


        private void RegisterPlayerUpdate(Element e)
        {
            e.Scene = m_scene;
        }
        private void UnregisterPlayerUpdate(Element e)
        {
            e.Scene = null;
        }


        internal void SelectStoryboard(Storyboard storyboard)
        {
            m_sb = storyboard;
        }


        private string GetRealHtml(TimeSpan ts)
        {
            // Returns an empty string when no scene or storyboard is selected, so the control is
            // given empty HTML instead of failing.
            if (m_scene == null || m_sb == null)
                return "";

            string html = HtmlInProg.CreateSceneHtml(m_scene, m_sb, ts, 
                this.webControl.Width, this.webControl.Height, false);

            return html;
        }

        internal void setProgress(TimeSpan ts)
        {
            string html = GetRealHtml(ts);
            this.webControl.DoLoadHTML(html);
        }

        internal void save(string fileSpec)
        {
            this.webControl.SaveBitmapThumbnail(fileSpec, false);
        }


        public int FrameRate
        {
            get
            {
                // Falls back to 25 frames per second when the up-down control holds no value.
                return integerUpDownFrameRate.Value ?? 25;
            }
        }

        public string T1Text
        {
            get
            {
                return this.textBox_filename.Text;
            }
        }

        public bool Repeat
        {
            get
            {
                // Always true, so StartRender always passes 0 to SetRepeat.
                return true;
            }
        }

        private void buttonSelectFile_Click(object sender, RoutedEventArgs e)
        {

            #region Dialog
            // Configure save file dialog box
            if (exportGifDialog == null)
            {
                // The dialog is created on the first click and reused on later clicks.
                exportGifDialog = new System.Windows.Forms.SaveFileDialog();
                exportGifDialog.AddExtension = true;
                exportGifDialog.CheckPathExists = true;
                exportGifDialog.DefaultExt = ".gif"; // Default file extension
                exportGifDialog.Filter = StringResources.FileFilterGif;
                exportGifDialog.FilterIndex = 0;
                exportGifDialog.Title = StringResources.ExportGIF;
            }
            #endregion Dialog

            // Show save file dialog box
            System.Windows.Forms.DialogResult result = exportGifDialog.ShowDialog();

            // Process save file dialog box results
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.textBox_filename.Text = exportGifDialog.FileName;

                // Export becomes available only after a file has been chosen, because StartRender
                // writes to the name in the text box.
                this.buttonExport.IsEnabled = true;
                this.labelDone.Text = StringResources.StatusText_Waiting;
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            m_cancel = true;
        }

        private void Button_Click(object sender, RoutedEventArgs evt)
        {
            this.StartRender();
        }

        private void StartRender()
        {
            m_renderingRun = true;


            // Truncated, so 2.5 seconds at 25 fps gives a progress maximum of 62. The capture loop
            // actually stores 63 frames: 0.00 through 2.48 seconds, ending after 62 steps of 0.04.
            int n = (int)(m_duration.TotalSeconds * FrameRate);
            panelOptions.Visibility = Visibility.Hidden;
            this.progress.Maximum = n;
            this.progress.Value = 0;
            this.progress.Visibility = Visibility.Visible;


            this.buttonCancel.IsEnabled = true;

            this.buttonExport.Visibility = Visibility.Hidden;
            this.labelDone.Text = StringResources.StatusText_Running;



            // Now export this image as a GIF
            m_gifMaker = new AnimatedGifEncoder();
            m_gifMaker.Start(this.T1Text);
            m_gifMaker.SetFrameRate(FrameRate);
            m_gifMaker.SetRepeat(Repeat ? 0 : 1);

            if (this.radioButtonQualityHigh.IsChecked ?? false)
                m_gifMaker.SetQuality(20);
            else
                m_gifMaker.SetQuality(1);

            m_current = TimeSpan.Zero;
            m_storyboardTime = TimeSpan.Zero;

            // Read again from the template and used as the inclusive end of the capture loop.
            m_stopTime = m_template.GetGIFDuration(m_project);


            // set up a timer 
            // put each frame into a timer with frequency and send it to the function            
            this.m_rendering = true;

            m_renderTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);

            // The interval is the time the web control gets to render between loading a frame and
            // capturing it. High quality waits 0.1 seconds and the other option 0.3 seconds.
            if (this.radioButtonQualityHigh.IsChecked ?? false)
                m_renderTimer.Interval = TimeSpan.FromSeconds(0.1);
            else
                m_renderTimer.Interval = TimeSpan.FromSeconds(0.3);

            m_renderTimer.Tick += new EventHandler(M_renderTimer_Tick);
            m_renderTimer.Start();
        }




        void M_renderTimer_Tick(object sender, EventArgs evt)
        {
            // Stopped first so no further tick arrives while this frame's phase is being handled.
            // Each branch of processTicking restarts the timer or finishes the run.
            m_renderTimer.Stop();

            this.Dispatcher.Invoke(new Action(processTicking));
        }


        private void processTicking()
        {
            if (m_cancel)
            {
                this.onFinish();
            }
            else if (this.m_rendering)
            {
                this.m_rendering = false;

                #region seek 
                // Find appropriate scene and storyboard
                Scene scene = null;
                Storyboard sb = null;


                object oscene;
                object osb;
                // Asks the template which scene and storyboard are active at the project-wide time
                // m_current.
                m_template.GetStoryboardFor(m_project, m_current, out oscene, out osb);

                scene = oscene as Scene;
                sb = osb as Storyboard;




                // When the template finds nothing for this time, the run ends here even if
                // m_stopTime has not been reached.
                if (scene == null || sb == null)
                {
                    this.onFinish();

                    return;
                }

                if (m_scene != scene)
                {
                    this.SelectScene(scene);
                    // m_storyboardTime is the time inside the current storyboard, while m_current
                    // is the time across the whole project. It restarts at zero whenever the scene
                    // or storyboard changes, so each storyboard is rendered from its own start.
                    m_storyboardTime = TimeSpan.Zero;
                }
                if (m_sb != sb)
                {
                    this.SelectStoryboard(sb);
                    m_storyboardTime = TimeSpan.Zero;
                }
                #endregion seek 
                // Loads the HTML only. The capture happens on the next tick, after the timer
                // interval has passed.
                this.setProgress(m_storyboardTime);
                this.m_renderTimer.Start();
            }
            else
            {
                // when rendered, write to file
                string fname = System.IO.Path.GetTempFileName();
                // The image is loaded inside a using block, so it is disposed before File.Delete
                // runs.
                save(fname);

                using (System.Drawing.Image im = System.Drawing.Image.FromFile(fname))
                {
                    m_gifMaker.AddFrame(im);
                }

                File.Delete(fname);

                // Each step adds 1/FrameRate seconds to both clocks, which is 0.04 seconds at 25
                // fps.
                m_current = m_current.Add(TimeSpan.FromSeconds(1.0 / FrameRate));
                m_storyboardTime = m_storyboardTime.Add(TimeSpan.FromSeconds(1.0 / FrameRate));

                this.progress.Value = this.progress.Value + 1;

                // The comparison is strictly greater, so the frame at exactly m_stopTime is
                // still captured. This can add one more frame than the progress maximum computed
                // in StartRender.
                if (m_current > m_stopTime)
                {
                    this.onFinish();
                }
                else
                {
                    // set up a timer 
                    // put each frame into a timer with frequency and send it to the function            
                    this.m_rendering = true;
                    this.m_renderTimer.Start();
                }
            }
        }

        private void onFinish()
        {
            // Disables the timer and detaches the tick handler so that no more frames are
            // processed once the run ends.
            m_renderTimer.IsEnabled = false;
            m_renderTimer.Tick -= new EventHandler(M_renderTimer_Tick);

            // Called on every ending, including cancel, so the encoder output is finished there as
            // well.
            m_gifMaker.Finish();

            // Must be cleared before Close below, otherwise Window_Closing would treat the close
            // as a mid-run request and cancel it.
            m_renderingRun = false;
            // restore panel            
            this.panelOptions.Visibility = Visibility.Visible;

            // don't reset progress or done 
            // coz done!
            this.progress.Visibility = Visibility.Hidden;
            this.buttonCancel.IsEnabled = false;
            this.labelDone.Text = StringResources.StatusText_Done;
            this.Close();


            // After a completed export, opens the folder that contains the chosen GIF file.
            if(!m_cancel)
              System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(this.T1Text));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A close during a run is refused and turned into a cancel. The next tick then calls
            // onFinish, which closes the window.
            if (m_renderingRun)
            {
                e.Cancel = true;
                this.m_cancel = true;
            }
        }
    }
}
