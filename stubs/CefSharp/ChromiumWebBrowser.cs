// Stand-in for CefSharp.Wpf (the Chromium browser control), written from its callers in this
// solution (not the vendor's code). A plain white surface: Load reports loading and then loaded,
// as a browser does, but no page is rendered and no script runs.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public ChromiumWebBrowser()
        {
            Background = Brushes.White;
        }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public IContextMenuHandler MenuHandler { get; set; }

        /// <summary>True: the stand-in needs no engine start.</summary>
        public bool IsBrowserInitialized
        {
            get { return true; }
        }

        public bool IsDisposed
        {
            get { return false; }
        }

        /// <summary>False: the stand-in has no script engine.</summary>
        public bool CanExecuteJavascriptInMainFrame
        {
            get { return false; }
        }

        public double ZoomLevel { get; set; }

        /// <summary>No script runs, so nothing can reach the object; it is not kept.</summary>
        public void RegisterJsObject(string name, object objectToBind, BindingOptions options)
        {
        }

        /// <summary>Raises LoadingStateChanged with IsLoading true now and false once the dispatcher is free.</summary>
        public void Load(string url)
        {
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false))));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }
    }
}
