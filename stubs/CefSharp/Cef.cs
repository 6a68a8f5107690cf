// Stand-in for CefSharp (the Chromium browser engine), written from its callers in this
// solution (not the vendor's code). It has no engine: it starts nothing, keeps no registered
// scheme, and evaluates no script.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CefSharp
{
    public static class Cef
    {
        /// <summary>The stand-in has no engine to start and always succeeds.</summary>
        public static bool Initialize(CefSettings settings)
        {
            return true;
        }
    }

    public class CefSettings
    {
        public bool MultiThreadedMessageLoop { get; set; }

        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();

        /// <summary>The stand-in loads no pages through a scheme, so it keeps none.</summary>
        public void RegisterScheme(CefCustomScheme scheme)
        {
        }
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }

        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }

    public interface ISchemeHandlerFactory
    {
        IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
    }

    public interface IResourceHandler
    {
        bool ProcessRequestAsync(IRequest request, ICallback callback);
    }

    /// <summary>Answers a request with a stream, its MIME type and a status code.</summary>
    public class ResourceHandler : IResourceHandler
    {
        private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
            { ".json", "application/json" }, { ".xml", "text/xml" }, { ".txt", "text/plain" }, { ".svg", "image/svg+xml" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" },
            { ".bmp", "image/bmp" }, { ".ico", "image/x-icon" }, { ".webp", "image/webp" }, { ".mp3", "audio/mpeg" },
            { ".wav", "audio/wav" }, { ".ogg", "audio/ogg" }, { ".mp4", "video/mp4" }, { ".webm", "video/webm" },
            { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".ttf", "font/ttf" }, { ".otf", "font/otf" }
        };

        public Stream Stream { get; set; }

        public string MimeType { get; set; }

        public int StatusCode { get; set; }

        /// <summary>The MIME type of a file extension (with or without the dot); application/octet-stream when unknown.</summary>
        public static string GetMimeType(string extension)
        {
            string mimeType;
            if (string.IsNullOrEmpty(extension))
                return "application/octet-stream";
            return mimeTypes.TryGetValue(extension.StartsWith(".") ? extension : "." + extension, out mimeType) ? mimeType : "application/octet-stream";
        }

        public virtual bool ProcessRequestAsync(IRequest request, ICallback callback)
        {
            return false;
        }
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface ICallback
    {
        void Continue();
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IWebBrowser
    {
    }

    public interface IContextMenuParams
    {
    }

    public interface IRunContextMenuCallback
    {
    }

    public interface IMenuModel
    {
        void Clear();
    }

    public enum CefMenuCommand
    {
    }

    [Flags]
    public enum CefEventFlags
    {
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);

        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);

        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);

        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public class BindingOptions
    {
        public bool CamelCaseJavascriptNames { get; set; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        internal LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public object Result { get; set; }

        public string Message { get; set; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>The stand-in runs no script: every evaluation fails with a message.</summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string script, TimeSpan? timeout = null)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "No script engine in the CefSharp stand-in." });
        }

        /// <summary>The stand-in has no developer tools; nothing is shown.</summary>
        public static void ShowDevTools(this IWebBrowser browser)
        {
        }

        /// <summary>The stand-in shows no page, so there is no page selection to copy.</summary>
        public static void Copy(this IWebBrowser browser)
        {
        }

        /// <summary>The stand-in shows no page, so there is no page selection to cut.</summary>
        public static void Cut(this IWebBrowser browser)
        {
        }

        /// <summary>The stand-in shows no page to paste into.</summary>
        public static void Paste(this IWebBrowser browser)
        {
        }
    }
}
