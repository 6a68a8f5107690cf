using A5Core;
using Animator.Classes;
using Animator.CoreScript;
using Animator.Model;
using CefSharp;
using CefSharp.Wpf;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Animator.CEF
{
    /// <summary>
    /// Controls CefSharp Chromium Browser.
    /// <seealso cref="CefSharp.Wpf.ChromiumWebBrowser"/>
    /// </summary>
    public class CefSharpBrowser : ChromiumWebBrowser
    {
        #region Private fields

        /// <summary>
        /// Occurs when controller takes new image in memory.
        /// </summary>
        public event EventHandler ImageTaken;

        /// <summary>
        /// The timer
        /// </summary>
        private DispatcherTimer imageTimer;

        /// <summary>
        /// The script evaluation timeout
        /// </summary>
        private TimeSpan refreshInterval = TimeSpan.FromSeconds(2);

        /// <summary>
        /// The last image
        /// </summary>
        private BitmapSource lastImage;

        /// <summary>
        /// The last image identifier
        /// </summary>
        private Guid lastImageId;

        /// <summary>
        /// Gets or sets the bound object.
        /// </summary>
        /// <value>
        /// The bound object.
        /// </value>
        public BoundObject BoundObject;

        /// <summary>
        /// The project
        /// </summary>
        private Project project;

        #endregion Private fields

        #region Text

        /// <summary>
        /// Gets the instruction log.
        /// </summary>
        /// <value>
        /// The instruction log.
        /// </value>
        public string instructionLog = "";

        #endregion Text

        /// <summary>
        /// Gets the last image.
        /// </summary>
        /// <value>
        /// The last image.
        /// </value>
        public BitmapSource LastImage 
        { 
            get
            {
                return lastImage;
            }
            set
            {
                lastImage = value;
            }
        }

        /// <summary>
        /// Gets the last image identifier.
        /// </summary>
        /// <value>
        /// The last image identifier.
        /// </value>
        public Guid LastImageId
        {
            get
            {
                return lastImageId;
            }

            private set
            {
                lastImageId = value;
            }
        }


        #region Constructor

        /// <summary>
        /// This is static and is read only in the constructor, so it affects instances created
        /// after it is set.
        /// </summary>
        public static bool PreventAutoImageTimerStartup = false;

        public CefSharpBrowser()
        {
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.Unspecified);
            DoRegisterBoundObject();

            // No capture timer is created in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this) && !PreventAutoImageTimerStartup)
            {
                // ApplicationIdle priority means captures run only when the dispatcher has no
                // higher-priority work.
                imageTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle, this.Dispatcher);
                imageTimer.Interval = TimeSpan.FromSeconds(0.2);
                imageTimer.Tick += imageTimer_Tick;
                imageTimer.Start();
            }

            MenuHandler = new MyCustomMenuHandler();
        }

        #endregion Constructor

        #region Project

        /// <summary>
        /// Gets or sets the project.
        /// </summary>
        /// <value>
        /// The project.
        /// </value>
        public Project Project
        {
            get
            {
                return project;
            }

            set
            {
                if (project != value)
                {
                    // ProjectDir is static, so the most recently assigned project of any instance
                    // applies to all of them.
                    project = value;
                    if (value != null)
                        CefSharpSchemeHandler.ProjectDir = StorageHelper.Instance.GetProjectStorageDir(value);
                    else
                        CefSharpSchemeHandler.ProjectDir = null;
                }
            }
        } 

        #endregion Project

        #region Messages

        /// <summary>
        /// Does the register bound object.
        /// </summary>
        public void DoRegisterBoundObject()
        {
            BoundObject = new BoundObject();
            var options = new BindingOptions();

            // JavaScript must use the .NET member names with their original casing.
            options.CamelCaseJavascriptNames = false;

            RegisterJsObject("bound", BoundObject, options);
        }

        /// <summary>
        /// Does the load HTML.
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns></returns>
        public async Task<bool> DoLoadHTML(string html)
        {
            // A copy of the HTML is written to the project directory only when a debugger is
            // attached.
            if (Debugger.IsAttached)
            {
                string storageDir = StorageHelper.Instance.GetProjectStorageDir(Project);
                System.IO.File.WriteAllText(Path.Combine(storageDir, "current.html"), html);
            }
            CurrentContent.Instance.SetCurrentHtml(html);
            // This completes only after the whole page has finished loading.
            return await LoadPage("current.html");
        }

        #endregion Messages

        #region Beavior

        /// <summary>
        /// Loads the page and completes when loading stops.
        /// </summary>
        /// <param name="pageName">Name of the page.</param>
        /// <returns></returns>
        private Task<bool> LoadPage(string pageName = null)
        {
            var completionSource = new TaskCompletionSource<bool>();
            var url = string.Format("custom://cefsharp/{0}", pageName);

            EventHandler<LoadingStateChangedEventArgs> handler = null;
            // The handler removes itself once loading stops, so later loads cannot complete this
            // task again. TrySetResult also ignores any repeated completion.
            handler = (sender, args) =>
            {
                //Wait for while page to finish loading not just the first frame
                if (!args.IsLoading)
                {
                    LoadingStateChanged -= handler;
                    completionSource.TrySetResult(true);
                }
            };

            // Subscribe before calling Load so that a load that finishes quickly is not missed.
            LoadingStateChanged += handler;

            // With no page name nothing is loaded, and the task completes only when some other
            // load next finishes.
            if (!string.IsNullOrEmpty(pageName))
            {
                Load(url);
            }
            return completionSource.Task;
        }

        /// <summary>
        /// Does the execute JS.
        /// </summary>
        /// <param name="js">The js.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public async Task<object> DoExecuteJS(string js, object defaultValue = null)
        {
            object result = null;
            // When the main frame cannot run script, the result is null rather than defaultValue.
            if (CanExecuteJavascriptInMainFrame)
            {
                result = defaultValue;
                if (IsBrowserInitialized && !IsDisposed)
                {
                    try
                    {
                        // Evaluation is limited by refreshInterval. On fault or timeout, result
                        // keeps defaultValue.
                        await this.EvaluateScriptAsync(js, refreshInterval)
                        .ContinueWith(task =>
                        {
                            if (!task.IsFaulted && !task.IsCanceled)
                            {
                                var response = task.Result;
                                // A successful null result becomes the string "null". A failed
                                // evaluation keeps defaultValue, like a fault or timeout.
                                result = response.Success ? (response.Result ?? "null") : defaultValue;
                            }
                        })
                        .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are only written to the console, and the caller receives
                        // defaultValue.
                        Console.WriteLine((ex.InnerException ?? ex).Message);
                    }
                }
            }
            return result;
        }

        internal Task<object> ExecuteJS(string js, object defaultValue = null)
        {
            return DoExecuteJS(js, defaultValue);
        }

        internal async Task<bool?> DoExecuteJSAsBool(string js, object defaultValue = null)
        {
            return await DoExecuteJS(js, defaultValue) as bool?;
        }

        /// <summary>
        /// Does the set zoom percentage.
        /// </summary>
        /// <param name="percentage">The percentage.</param>
        public void DoSetZoomPercentage(double percentage)
        {
            if (!IsBrowserInitialized || IsDisposed) // throws Cef is not initialized exception if not initialized
                return;



            // Chromium zoom levels are powers of 1.2, so the percentage maps to log base 1.2 of
            // the scale factor. For example, 144% gives 2, 100% gives 0, and 50% gives about -3.8.
            // A percentage of 0 gives negative infinity, and a negative one gives NaN.
            ZoomLevel = Math.Log((percentage / 100), 1.2);
        }

        /// <summary>
        /// Handles the Tick event of the imageTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void imageTimer_Tick(object sender, EventArgs e)
        {
            lock (imageTimer)
            {
                // The timer stays stopped while capturing and while ImageTaken handlers run, so
                // ticks cannot pile up. The next interval counts from the end of this capture.
                imageTimer.Stop();
                // This can be null when there is no project, the control has zero width, or
                // rendering fails.
                LastImage = CaptureStageImage();
                if (ImageTaken != null)
                    ImageTaken(this, new EventArgs());

                imageTimer.Start();
            }
        }

        /// <summary>
        /// Captures the stage part of the browser as a bitmap.
        /// </summary>
        /// <returns></returns>
        internal BitmapSource CaptureStageImage()
        {
            // A zero width would make a zero-size bitmap, so no capture is taken.
            if (project == null || (int)ActualWidth == 0) return null;
            try
            {
                // At 96 DPI, one pixel equals one device-independent unit.
                var rtb = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96d, 96d, PixelFormats.Pbgra32);
                rtb.Render(this);

                // The stage is centered in the control. For example, a 1000x800 control with an
                // 800x600 stage gives offset (100, 100). Fractions are truncated.
                var offsetX = (int)((ActualWidth - project.StageRect.Width) / 2);
                var offsetY = (int)((ActualHeight - project.StageRect.Height) / 2);

                //Crop the BitmapSource
                CroppedBitmap croppedBitmap = new CroppedBitmap(rtb, new Int32Rect(offsetX, offsetY, (int)project.StageRect.Width, (int)project.StageRect.Height));
                return croppedBitmap;
            }
            catch (Exception)
            {
                // Any failure, including a crop rectangle outside the rendered area, yields null.
                return null;
            }
        }

        #endregion Beavior

        internal async Task<string> GetInnerHtml(System.Guid selectID)
        {
            object response = await ExecuteJS(String.Format("document.getElementById('{0}').innerHTML", selectID));
            // Null when nothing was read: no element with this id, a failed script or no page.
            if (response == null) return null;
            string result = response.ToString();

            // Only CRLF pairs are removed; a lone \n stays.
            return result.Trim().Replace("\r\n", "");
        }

        public void SaveBitmapThumbnail(string filename, bool v)
        {
            BitmapSource bitmapSource = CaptureStageImage();
            if (bitmapSource == null) return;
            // save the snapshot to disk
            using (var filestream = new FileStream(filename, FileMode.Create))
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.Save(filestream);
            }
        }

        internal async Task<bool> SetInnerHtml(Guid selectID, string value)
        {
            // This is true only when the script returns boolean true. The Guid needs no escaping,
            // but the value is escaped to fit inside a single-quoted literal.
            return (await DoExecuteJSAsBool(String.Format("MySetInnerHtml('{0}', '{1}')", selectID, EscapeJsString(value)))) == true;
        }

        private static string EscapeJsString(string value)
        {
            // A null value becomes an empty literal.
            if (value == null) return "";
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default:
                        if (c < 0x20 || c == '\u2028' || c == '\u2029')
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        internal void OpenDevTools()
        {
            // This opens the Chromium developer tools for this browser.
            CefSharp.WebBrowserExtensions.ShowDevTools(this);
        }
    }
}
