// Stand-in for Awesomium.Core (an HTML rendering engine), written from its callers in this
// solution (not the vendor's code). It has no engine: a load finishes at the next
// WebCore.Update() (DOM ready, then load completed), script is never run, and a render is a
// blank white page.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Awesomium.Core
{
    /// <summary>A view whose page load WebCore.Update() finishes.</summary>
    internal interface IPendingLoad
    {
        void CompleteLoad();
    }

    public static class WebCore
    {
        private static readonly List<IPendingLoad> pendingLoads = new List<IPendingLoad>();

        /// <summary>An offscreen view of the given size.</summary>
        public static WebView CreateWebView(int width, int height)
        {
            return new WebView(width, height);
        }

        /// <summary>Finishes the page loads started since the last update, raising their events on this thread.</summary>
        public static void Update()
        {
            IPendingLoad[] loads;
            lock (pendingLoads)
            {
                loads = pendingLoads.ToArray();
                pendingLoads.Clear();
            }
            foreach (IPendingLoad load in loads)
                load.CompleteLoad();
        }

        internal static void AddPendingLoad(IPendingLoad load)
        {
            lock (pendingLoads)
            {
                if (!pendingLoads.Contains(load))
                    pendingLoads.Add(load);
            }
        }
    }

    /// <summary>An offscreen view; it loads pages but runs no script.</summary>
    public class WebView : IPendingLoad
    {
        internal WebView(int width, int height)
        {
        }

        public bool IsLoadingPage { get; private set; }

        public bool IsDomReady { get; private set; }

        public void LoadHTML(string html)
        {
            IsLoadingPage = true;
            IsDomReady = false;
            WebCore.AddPendingLoad(this);
        }

        /// <summary>Runs no script; the result is undefined.</summary>
        public JSValue ExecuteJavascriptWithResult(string javascript)
        {
            return JSValue.Undefined;
        }

        void IPendingLoad.CompleteLoad()
        {
            IsLoadingPage = false;
            IsDomReady = true;
        }
    }

    /// <summary>A script value; the stand-in runs no script, so every value is undefined.</summary>
    public struct JSValue
    {
        internal static JSValue Undefined
        {
            get { return default(JSValue); }
        }

        /// <summary>Undefined as a number: 0.</summary>
        public double ToDouble()
        {
            return 0;
        }

        public override string ToString()
        {
            return "undefined";
        }
    }

    /// <summary>Pixels of a rendered page: 32-bit BGRA rows of Rowspan bytes, at Buffer.</summary>
    public class RenderBuffer
    {
        private readonly GCHandle pixels;

        internal RenderBuffer(int width, int height)
        {
            Width = width;
            Height = height;
            Rowspan = width * 4;
            byte[] white = new byte[Rowspan * height];
            for (int i = 0; i < white.Length; i++)
                white[i] = 0xFF;
            pixels = GCHandle.Alloc(white, GCHandleType.Pinned);
        }

        ~RenderBuffer()
        {
            pixels.Free();
        }

        public int Width { get; }

        public int Height { get; }

        public int Rowspan { get; }

        public IntPtr Buffer
        {
            get { return pixels.AddrOfPinnedObject(); }
        }
    }

    public enum MouseButton
    {
        Left
    }

    public class ContextMenuEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class JavascriptDialogEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class JSConsoleMessageEventArgs : EventArgs
    {
    }

    public class ResourceResponseEventArgs : EventArgs
    {
    }

    public class ResourceRequest
    {
        internal ResourceRequest(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public class ResourceRequestEventArgs : EventArgs
    {
        internal ResourceRequestEventArgs(ResourceRequest request)
        {
            Request = request;
        }

        public ResourceRequest Request { get; }
    }

    /// <summary>Answers a resource request with the content of a file; the stand-in asks for no resources, so it keeps nothing.</summary>
    public class ResourceResponse
    {
        public ResourceResponse(string filePath)
        {
        }
    }

    /// <summary>Returns the response for a request, or null to leave it to the engine.</summary>
    public delegate ResourceResponse ResourceRequestEventHandler(object sender, ResourceRequestEventArgs e);
}

namespace Awesomium
{
    /// <summary>Keeps the namespace that 012's Template.cs imports; no type of it is used.</summary>
    internal static class NamespaceDoc
    {
    }
}
