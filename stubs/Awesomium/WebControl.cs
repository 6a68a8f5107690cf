// Stand-in for Awesomium.Windows.Controls (the WPF control of an HTML rendering engine), written
// from its callers in this solution (not the vendor's code). A white surface: a loaded page is
// reported DOM ready and completed (at the next WebCore.Update(), which the control also runs on
// its dispatcher), Render() gives a blank white page, and no script, resource request or
// input reaches a page.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Awesomium.Core;

namespace Awesomium.Windows.Controls
{
    public class WebControl : Control, IPendingLoad
    {
        // The last render stays referenced, so its pixels live while a caller copies them.
        private RenderBuffer lastRender;

        public WebControl()
        {
            Background = Brushes.White;
        }

        /// <summary>Raised on a right click; the stand-in has no page menu to show either way.</summary>
        public event EventHandler<Core.ContextMenuEventArgs> ShowContextMenu;

        public event EventHandler LoadCompleted;

#pragma warning disable CS0067 // raised by a page's script or resources, which the stand-in never has
        public event EventHandler<JavascriptDialogEventArgs> ShowJavascriptDialog;

        /// <summary>Asked for the resources a page needs; the stand-in loads none, so it is never raised.</summary>
        public event ResourceRequestEventHandler ResourceRequest;
#pragma warning restore CS0067

        public bool IsLoadingPage { get; private set; }

        public void LoadHTML(string html)
        {
            IsLoadingPage = true;
            WebCore.AddPendingLoad(this);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(WebCore.Update));
        }

        /// <summary>Runs no script.</summary>
        public void ExecuteJavascript(string javascript)
        {
        }

        /// <summary>Runs no script; the result is undefined.</summary>
        public JSValue ExecuteJavascriptWithResult(string javascript)
        {
            return JSValue.Undefined;
        }

        /// <summary>No page takes input in the stand-in.</summary>
        public void InjectMouseMove(int x, int y)
        {
        }

        /// <summary>No page takes input in the stand-in.</summary>
        public void InjectMouseDown(MouseButton button)
        {
        }

        /// <summary>No page takes input in the stand-in.</summary>
        public void InjectMouseUp(MouseButton button)
        {
        }

        /// <summary>A blank white page of the control's size; null while the control has no size.</summary>
        public RenderBuffer Render()
        {
            int width = (int)(ActualWidth > 0 ? ActualWidth : double.IsNaN(Width) ? 0 : Width);
            int height = (int)(ActualHeight > 0 ? ActualHeight : double.IsNaN(Height) ? 0 : Height);
            lastRender = width > 0 && height > 0 ? new RenderBuffer(width, height) : null;
            return lastRender;
        }

        protected virtual void OnDomReady(object sender, EventArgs e)
        {
        }

        protected virtual void OnResourceResponse(object sender, ResourceResponseEventArgs e)
        {
        }

        protected virtual void OnJSConsoleMessageAdded(object sender, JSConsoleMessageEventArgs e)
        {
        }

        protected virtual void OnCrashed(object sender, EventArgs e)
        {
        }

        protected override void OnMouseRightButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            ShowContextMenu?.Invoke(this, new Core.ContextMenuEventArgs());
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        void IPendingLoad.CompleteLoad()
        {
            IsLoadingPage = false;
            OnDomReady(this, EventArgs.Empty);
            LoadCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
