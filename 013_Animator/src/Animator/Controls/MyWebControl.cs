/*
 * Wraps an embedded Awesomium browser so a page can be loaded, scripted and captured as a bitmap
 * of the project's stage. An idle-priority dispatcher timer is restarted after each DOM ready and
 * each script run. When it fires, it takes one snapshot into LastImage, raises ImageTaken and then
 * stays stopped until the next restart. Every capture crops a stage-sized rectangle from the
 * centre of the render buffer, so without a Project it returns null. GetBitmapImageWait instead
 * pumps the web core on the calling thread until the DOM is ready and loading has ended.
 */
#region

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Animator.Classes;
using Animator.Model;
using Awesomium.Core;
using Newtonsoft.Json.Linq;

#endregion

namespace Animator.Controls
{
    public class MyWebControl : Awesomium.Windows.Controls.WebControl
    {
        /// <summary>
        /// Latest snapshot from the timer; null when no project is set or the render returned
        /// nothing.
        /// </summary>
        public WriteableBitmap LastImage;

        private DispatcherTimer m_ScreenshotTimer;
        private Project m_project;
        /// <summary>
        /// GetBitmapImageWait clears this flag and OnDomReady sets it; the wait loop spins until it
        /// is true again.
        /// </summary>
        private bool m_Ready = false;
        /// <summary>
        /// The markup passed to DoLoadHTML, which GetInnerHtmlFromElement searches to reject ids
        /// not present in it.
        /// </summary>
        private string m_PageLoadedHtml = "";
        private Stopwatch m_LoadStopwatch = new Stopwatch();
        public MyWebControl()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // ApplicationIdle priority lets a tick run only after pending layout and input
                // work, so the snapshot reflects the updated page.
                m_ScreenshotTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle, Dispatcher);
                m_ScreenshotTimer.Interval = TimeSpan.FromSeconds(0.1);
                m_ScreenshotTimer.Tick += imageTimer_Tick;
                m_ScreenshotTimer.Start();
            }
            ShowContextMenu += MyWebControl_ShowContextMenu;
            ShowJavascriptDialog += MyWebControl_ShowJavascriptDialog;
            LoadCompleted += MyWebControl_LoadCompleted;
        }

        public event EventHandler ImageTaken;

        /// <summary>
        /// Marking the event handled keeps script alert and confirm dialogs from being shown.
        /// </summary>
        private void MyWebControl_ShowJavascriptDialog(object sender, JavascriptDialogEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Marking the event handled suppresses the browser's own context menu.
        /// </summary>
        private void MyWebControl_ShowContextMenu(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        public Project Project
        {
            get
            {
                return m_project;
            }
            set
            {
                if (m_project == value) return;
                m_project = value;
            }
        }

        public void DoMouseClick()
        {
            // Moves the pointer to (20, 20) in the view, then presses and releases the left button
            // there.
            InjectMouseMove(20, 20);
            InjectMouseDown(MouseButton.Left);
            InjectMouseUp(MouseButton.Left);
        }

        private void imageTimer_Tick(object sender, EventArgs e)
        {
            lock (m_ScreenshotTimer)
            {
                // Stopping first makes each restart produce exactly one snapshot instead of one
                // every 0.1 s.
                m_ScreenshotTimer.Stop();
                LastImage = GetBitmapImage();
                if (ImageTaken != null) ImageTaken(this, new EventArgs());
            }
        }

        protected override void OnDomReady(object sender, EventArgs e)
        {
            base.OnDomReady(sender, e);
            m_Ready = true;
            // Stop followed by Start resets the interval, so the snapshot comes 0.1 s after the
            // latest change.
            m_ScreenshotTimer.Stop();
            m_ScreenshotTimer.Start();
        }

        public void ExecuteJavascript(string javascript)
        {

            base.ExecuteJavascript(javascript);
            m_ScreenshotTimer.Stop();
            m_ScreenshotTimer.Start();
        }
        public void SaveBitmapThumbnail(string filename, bool waitForDomready = true)
        {
            BitmapSource bm = GetBitmapImageWait(waitForDomready);
            // An empty filename or a failed capture writes nothing and raises no error.
            if (filename != string.Empty && bm != null)
                using (var fileStream = new FileStream(filename, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bm));
                    encoder.Save(fileStream);
                    fileStream.Close();
                }
        }

        public WriteableBitmap GetBitmapImageWait(bool waitForDomready = true)
        {
            if (Project == null) return null;

            if (waitForDomready)
            {
                // Clearing the flag first makes the loop wait for a new DOM ready instead of
                // accepting an earlier one.
                m_Ready = false;
                // Blocks the calling thread, calling WebCore.Update every 10 ms; the loop has no
                // exit other than a DOM ready arriving while no page is loading.
                while (!m_Ready || IsLoadingPage)
                {
                    Thread.Sleep(10);
                    WebCore.Update();
                }
            }
            Thread.Sleep(10);
            WebCore.Update();
            RenderBuffer buffer = Render();
            if (buffer == null) return null;
            // Lets queued UI work run twice before copying; the project is checked again
            // afterwards because that work may have cleared it.
            for (int n = 0; n < 2; n++) App.DoEvents();
            PixelFormat pf = PixelFormats.Bgra32;
            if (Project == null) return null;
            WriteableBitmap wb = new WriteableBitmap((int)Project.StageRect.Width, (int)Project.StageRect.Height,
                96, 96, pf, null);
            // Centres the crop in the buffer; with a 1024x768 buffer and an 800x600 stage, x = 512
            // - 400 = 112 and y = 384 - 300 = 84, giving rect (112, 84, 800, 600).
            Int32Rect rect = new Int32Rect(buffer.Width / 2 - (int)Project.StageRect.Width / 2, buffer.Height / 2 - (int)Project.StageRect.Height / 2, (int)Project.StageRect.Width, (int)Project.StageRect.Height);
            wb.WritePixels(rect, buffer.Buffer, buffer.Rowspan * buffer.Height, buffer.Rowspan, 0, 0);

            return wb;
        }

        /// <summary>
        /// Same centred crop as GetBitmapImageWait, but with no waiting or event pumping; the timer
        /// tick uses it.
        /// </summary>
        private WriteableBitmap GetBitmapImage()
        {
            if (Project == null) return null;

            RenderBuffer buffer = Render();
            if (buffer == null) return null;
            PixelFormat pf = PixelFormats.Bgra32;
            WriteableBitmap wb = new WriteableBitmap((int)Project.StageRect.Width, (int)Project.StageRect.Height,
                96, 96, pf, null);
            Int32Rect rect = new Int32Rect(buffer.Width / 2 - (int)Project.StageRect.Width / 2, buffer.Height / 2 - (int)Project.StageRect.Height / 2, (int)Project.StageRect.Width, (int)Project.StageRect.Height);
            wb.WritePixels(rect, buffer.Buffer, buffer.Rowspan * buffer.Height, buffer.Rowspan, 0, 0);

            return wb;
        }

        protected override void OnResourceResponse(object sender, ResourceResponseEventArgs e)
        {
            base.OnResourceResponse(sender, e);
        }

        /// <summary>
        /// Lays the element out at its current actual size, renders it at 96 DPI into a Pbgra32
        /// bitmap and wraps that as a single PNG frame.
        /// </summary>
        private static PngBitmapEncoder getPNGFromControl(FrameworkElement controlToConvert)
        {
            Transform transform = controlToConvert.LayoutTransform;
            Size controlActualSize = new Size(controlToConvert.ActualWidth, controlToConvert.ActualHeight);
            controlToConvert.Measure(controlActualSize);
            controlToConvert.Arrange(new Rect(controlActualSize));
            var renderBitmap = new RenderTargetBitmap((int)controlActualSize.Width, (int)controlActualSize.Height, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(controlToConvert);
            var p = new PngBitmapEncoder();
            p.Frames.Add(BitmapFrame.Create(renderBitmap));
            return p;
        }

        public static ImageSource GetImageOfControl(FrameworkElement controlToConvert)
        {
            // Returns the frame itself, without encoding it to bytes.
            return getPNGFromControl(controlToConvert).Frames[0];
        }

        public static bool SaveImageOfControl(System.Windows.Controls.Control controlToConvert, string fileName)
        {
            try
            {
                // FileMode.Create overwrites an existing file; any failure, rendering included, is
                // logged and reported as false.
                using (var s = new FileStream(fileName, FileMode.Create)) getPNGFromControl(controlToConvert).Save(s);
            }
            catch (Exception e)
            {
                Logger.LogError(e, false, "");
                return false;
            }
            return true;
        }
        public string GetInnerHtmlFromElement(Guid elId)
        {
           
            // A plain substring check on the loaded markup, so an id that script adds later is
            // rejected, while an id that appears anywhere in the text passes.
            if (!m_PageLoadedHtml.Contains(elId.ToString()))
            {
               
                throw new Exception("Element not found");
            }

            JSValue innerhtml = ExecuteJavascriptWithResult(string.Format(@"document.getElementById('{0}').innerHTML", elId));
            // Only CRLF pairs are removed; lone line feeds remain.
            string ret = innerhtml.ToString().Trim().Replace("\r\n", "");
            return ret;
        }
        public void DoLoadHTML(string html)
        {
            // Resetting before Start times this load from zero; LoadCompleted stops the stopwatch.
            m_LoadStopwatch.Reset();
            m_LoadStopwatch.Start();
            m_PageLoadedHtml = html;
            LoadHTML(html);
          
        }

        private void MyWebControl_LoadCompleted(object sender, EventArgs e)
        {
            m_LoadStopwatch.Stop();
        }
        public void SetInnerHtmlForElement(Guid elId, string html)
        {
            // Writes through the main window's static web control rather than this instance.
            MainWindow.StaticWebControl.SetInnerHtml(elId, html);  
        }
        protected override void OnJSConsoleMessageAdded(object sender, JSConsoleMessageEventArgs e)
        {
            base.OnJSConsoleMessageAdded(sender, e);
        }

        protected override void OnCrashed(object sender, EventArgs e)
        {
            base.OnCrashed(sender, e);
            // Hidden still reserves the control's layout space, unlike Collapsed.
            Visibility = System.Windows.Visibility.Hidden;
        }
        
    }
}
