using System;
using System.IO;
using System.Text;
using Animator.CoreScript;
using CefSharp;

namespace Animator.CEF
{
    /// <summary>
    /// Serves the "custom" scheme: custom://cefsharp/current.html is the HTML held by
    /// CurrentContent, every other path is a file below the current project's folder.
    /// </summary>
    public class CefSharpSchemeHandler : ResourceHandler
    {
        /// <summary>
        /// Storage folder of the project the preview shows; null when there is none.
        /// </summary>
        public static string ProjectDir { get; set; }

        public override bool ProcessRequestAsync(IRequest request, ICallback callback)
        {
            Uri uri = new Uri(request.Url);
            string fileName = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');

            if (fileName.Equals("current.html", StringComparison.OrdinalIgnoreCase))
            {
                Stream = new MemoryStream(Encoding.UTF8.GetBytes(CurrentContent.Instance.GetCurrentHtml()));
                MimeType = "text/html";
                StatusCode = 200;
            }
            else
            {
                string projectDir = ProjectDir;
                string path = projectDir == null ? null : Path.GetFullPath(Path.Combine(projectDir, fileName));
                // Only files inside the project folder are served.
                if (path != null && path.StartsWith(Path.GetFullPath(projectDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) && File.Exists(path))
                {
                    Stream = new MemoryStream(File.ReadAllBytes(path));
                    MimeType = GetMimeType(Path.GetExtension(path));
                    StatusCode = 200;
                }
                else
                {
                    Stream = new MemoryStream();
                    MimeType = "text/html";
                    StatusCode = 404;
                }
            }

            callback.Continue();
            return true;
        }
    }
}
