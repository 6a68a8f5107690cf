/*
 * Tests editor window logic that runs without showing a window: parsing of template description
 * lines, the checks of the licence activation form, the custom scheme handler that serves the
 * preview page and project files, and the presence of every resource text. The form's view models
 * are made without running their constructors, so only the fields each test sets are filled. The
 * scheme handler's ProjectDir is static, so the test resets it to null in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Animator.CEF;
using Animator.CoreScript;
using CefSharp;
using Animator.Templates;
using Animator.Windows;
using Xunit;

namespace Animator.Tests
{
    public class EditorWindowsTests
    {
        [Fact]
        public void TemplateFinderLinesBecomeDescriptionsAndMalformedLinesAreSkipped()
        {
            long ticks = new DateTime(2020, 5, 17).Ticks;
            // Fields are separated by tabs: path, name, interface version, last write time in
            // ticks. The empty line, the line without tabs and the line whose version "three" is
            // not a number are all dropped, which leaves two descriptions.
            var lines = new[]
            {
                "",
                @"C:\Program\TemplateZoomRotate.dll" + "\tZoom and rotate\t3\t" + ticks,
                "broken line without tabs",
                @"C:\Program\TemplateOld.dll" + "\tOld\tthree\t" + ticks,
                @"C:\Program\TemplateOverlays.dll" + "\tOverlays\t1\t" + ticks,
            };

            var descriptions = TemplateContainer.ParseDescriptions(lines);

            Assert.Equal(2, descriptions.Count);
            Assert.Equal(@"C:\Program\TemplateZoomRotate.dll", descriptions[0].FilePath);
            Assert.Equal(3, descriptions[0].InterfaceVersion);
            Assert.Equal(1, descriptions[1].InterfaceVersion);
            Assert.Equal(new DateTime(2020, 5, 17), descriptions[1].LastWriteTime);
            // FullInfoName starts with the name followed by " (" and includes the file name.
            Assert.StartsWith("Overlays (", descriptions[1].FullInfoName);
            Assert.Contains("TemplateOverlays.dll", descriptions[1].FullInfoName);
        }

        static ActivateLicenseViewModel Form(string code, string email)
        {
            // The constructor reads the stored input and the licence state; the checks need neither.
            var vm = (ActivateLicenseViewModel)FormatterServices.GetUninitializedObject(typeof(ActivateLicenseViewModel));
            vm.Lizenz = code;
            vm.Email = email;
            return vm;
        }

        [Fact]
        public void LicenceCodeNeeds29CharactersWithAHyphen()
        {
            // Five groups of five characters joined by four hyphens make 29 characters; one
            // character fewer, no hyphens at all, or null each count as an error.
            Assert.False(Form("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", "a@b.de").HasLicenseError);
            Assert.True(Form("ABCDE-FGHIJ-KLMNO-PQRST-UVWX", "a@b.de").HasLicenseError);
            Assert.True(Form("ABCDEFGHIJKLMNOPQRSTUVWXYZ123", "a@b.de").HasLicenseError);
            Assert.True(Form(null, "a@b.de").HasLicenseError);
        }

        [Fact]
        public void EmailMustParseAndErrorsShowOnlyWhileValidating()
        {
            Assert.True(Form("x", "").HasEmailError);
            Assert.True(Form("x", "no address").HasEmailError);
            var vm = Form("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", "user@example.org");
            Assert.False(vm.HasEmailError);

            // Both fields are wrong, but neither error is shown until IsValidating is set.
            vm = Form("short", "no address");
            Assert.False(vm.ShowLicenseError);
            Assert.False(vm.ShowEmailError);
            vm.IsValidating = true;
            Assert.True(vm.ShowLicenseError);
            Assert.True(vm.ShowEmailError);
        }

        /// <summary>
        /// Minimal request and callback types; Continue does nothing, and the tests read the
        /// handler's result straight after ProcessRequestAsync returns.
        /// </summary>
        class Request : IRequest { public string Url { get; set; } }
        class Callback : ICallback { public void Continue() { } }

        static CefSharpSchemeHandler Serve(string url)
        {
            var handler = new CefSharpSchemeHandler();
            handler.ProcessRequestAsync(new Request { Url = url }, new Callback());
            return handler;
        }

        [Fact]
        public void PreviewSchemeServesCurrentHtmlAndOnlyFilesOfTheProject()
        {
            // secret.txt sits one level above the project folder, outside what the handler may
            // serve.
            string root = Path.Combine(Path.GetTempPath(), "eb-scheme-" + Guid.NewGuid().ToString("N"));
            string project = Path.Combine(root, "project");
            Directory.CreateDirectory(Path.Combine(project, "img"));
            File.WriteAllBytes(Path.Combine(project, "img", "a b.png"), new byte[] { 1, 2, 3 });
            File.WriteAllText(Path.Combine(root, "secret.txt"), "no");
            try
            {
                CefSharpSchemeHandler.ProjectDir = project;
                CurrentContent.Instance.SetCurrentHtml("<p>stage</p>");

                // current.html is served from the text last given to CurrentContent, not from
                // disk.
                var page = Serve("custom://cefsharp/current.html");
                Assert.Equal(200, page.StatusCode);
                Assert.Equal("<p>stage</p>", new StreamReader(page.Stream).ReadToEnd());

                // %20 has to be decoded to a space to find "a b.png".
                var image = Serve("custom://cefsharp/img/a%20b.png");
                Assert.Equal(200, image.StatusCode);
                Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)image.Stream).ToArray());

                // %2e%2e%2f decodes to "../", which would reach secret.txt outside the project, so
                // a 404 is expected.
                Assert.Equal(404, Serve("custom://cefsharp/%2e%2e%2fsecret.txt").StatusCode);
                Assert.Equal(404, Serve("custom://cefsharp/missing.js").StatusCode);

                // Without a project folder, even a file that exists gives 404.
                CefSharpSchemeHandler.ProjectDir = null;
                Assert.Equal(404, Serve("custom://cefsharp/img/a%20b.png").StatusCode);
            }
            finally
            {
                CefSharpSchemeHandler.ProjectDir = null;
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Every key of the editor's resource class is in the embedded .resx.
        /// </summary>
        [Fact]
        public void EveryEditorResourceKeyHasAText()
        {
            var keys = typeof(Animator.Properties.Resources)
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string))
                .ToList();

            // Requiring more than 550 keys keeps the null check from passing on an empty list.
            Assert.True(keys.Count > 550);
            Assert.Empty(keys.Where(p => p.GetValue(null) == null).Select(p => p.Name));
        }
    }
}
