/*
 * Checks that the private CopyRuntimeFiles step of StorageHelper writes the runtime scripts, the
 * stylesheet and the video image into a fresh temporary folder.
 */
using System;
using System.IO;
using System.Reflection;
using Animator.Classes;
using Xunit;

namespace Animator.Tests
{
    public class HtmlOutputTests
    {
        [Fact]
        public void RuntimeFilesAreWrittenAndTheExportPlaceholderIsReplaced()
        {
            string dir = Path.Combine(Path.GetTempPath(), "a5html_" + Guid.NewGuid().ToString("N"));
            try
            {
                // The path of CopyOutputFilesToProject without a demo mark (a Project needs
                // PresentationCore, so the private step is called directly).
                MethodInfo copy = typeof(StorageHelper).GetMethod("CopyRuntimeFiles", BindingFlags.NonPublic | BindingFlags.Static);
                copy.Invoke(null, new object[] { dir, false, false });

                foreach (string name in new[] { "jquery-3.3.1.min.js", "spin.min.js", "jquery.textualizer.js", "modernizr.js", "wa_runtime.css", "wa_runtime.js" })
                    Assert.True(new FileInfo(Path.Combine(dir, name)).Length > 0, name);
                byte[] png = File.ReadAllBytes(Path.Combine(dir, "media", "video.png"));
                // 0x89 followed by 'P' is how the PNG signature begins.
                Assert.Equal(0x89, png[0]);
                Assert.Equal((byte)'P', png[1]);

                string runtime = File.ReadAllText(Path.Combine(dir, "wa_runtime.js"));
                Assert.Contains("WA._nap = [];", runtime);
                Assert.StartsWith("/*! jQuery v3.3.1", File.ReadAllText(Path.Combine(dir, "jquery-3.3.1.min.js")));
            }
            finally
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }
    }
}
