/*
 * Compiles small template assemblies at test time, lists them in a WAResolve file in a private
 * temp directory, then runs TemplateFinder.exe as a separate process and checks the lines it
 * appends to that file. CompileTemplate and NewDir prepare the inputs. RunFinder points the
 * child's temp variables at that directory and reads the result back, so a test must write
 * WAResolve before calling it.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using Xunit;

namespace Animator.Tests
{
    public class TemplateFinderTests
    {
        /// <summary>
        /// The ITemplate members other than DisplayName, spliced into each compiled class body so
        /// that it satisfies the interface.
        /// </summary>
        const string Members = @"
            public string GroupName => ""G""; public int GroupSortNum => 0; public int SortNum => 0; public int Version => 1;
            public object Project { get; set; } public bool IsGeneratingScenes => true; public bool IsGeneratingFunctions => false;
            public System.Collections.IEnumerable ShowTemplateDialog(string json) => null; public object CreatedJavaScriptProject => null;
            public void CleanUp() { } public object Dummy1 { get; set; } public object Dummy2 { get; set; } public object Dummy3 { get; set; }
            public void Save(string filename) { }";

        static void CompileTemplate(string dir, string name, string body)
        {
            var options = new CompilerParameters { OutputAssembly = Path.Combine(dir, name + ".dll") };
            options.ReferencedAssemblies.Add(typeof(A5Interfaces.ITemplate).Assembly.Location);
            // Wraps the body in a namespace named after the assembly, so each class compiles to
            // name.Template, for example TemplateOne.Template.
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options, "namespace " + name + " { " + body + " }");
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
        }

        /// <summary>Runs TemplateFinder.exe with TMPDIR set to tmp and returns the lines it appended.</summary>
        static string[] RunFinder(string tmp)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TemplateFinder.exe");
            // Under Mono the exe is started through the mono launcher with its path quoted;
            // elsewhere it runs directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var psi = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "") { UseShellExecute = false };
            // All three variables are set so that Path.GetTempPath in the child resolves to tmp on
            // both Unix and Windows.
            psi.EnvironmentVariables["TMPDIR"] = tmp;
            psi.EnvironmentVariables["TEMP"] = tmp;
            psi.EnvironmentVariables["TMP"] = tmp;
            // WaitForExit returns false after 60 seconds, which fails the test instead of hanging
            // it.
            using (var p = Process.Start(psi)) Assert.True(p.WaitForExit(60000));
            string resolve = Path.Combine(tmp, "WAResolve");
            // Skip(1) drops the input line the test wrote, and the remaining non-blank lines are
            // the finder's results; a missing file yields null.
            return File.Exists(resolve) ? File.ReadAllLines(resolve).Skip(1).Where(l => l.Length > 0).ToArray() : null;
        }

        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tf" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void AppendsOneLinePerTemplateWithItsInterfaceLevel()
        {
            string tmp = NewDir(), plugins = NewDir();
            CompileTemplate(plugins, "TemplateOne", "public class Template : A5Interfaces.ITemplate { public string DisplayName => \"One\"; " + Members + " }");
            CompileTemplate(plugins, "TemplateTwo", "public class Template : A5Interfaces.ITemplate, A5Interfaces.ITemplate_2 { public string DisplayName => \"Two\"; public int ProductNr => 7; " + Members + " }");
            // This assembly has no template class, so the finder must write no line for it.
            CompileTemplate(plugins, "TemplateNone", "public class Other { }");
            // The input line is the directory, a tab, then the file pattern.
            File.WriteAllText(Path.Combine(tmp, "WAResolve"), plugins + "\tTemplate*.dll");

            // Sorting on the display name fixes the order, whatever order the finder appends in.
            var lines = RunFinder(tmp).Select(l => l.Split('\t')).OrderBy(f => f[1]).ToArray();

            Assert.Equal(2, lines.Length);
            // The fields are path, display name and interface level: 1 for ITemplate alone, 2 when
            // ITemplate_2 is also implemented.
            Assert.Equal(new[] { Path.Combine(plugins, "TemplateOne.dll"), "One", "1" }, lines[0].Take(3));
            Assert.Equal(new[] { Path.Combine(plugins, "TemplateTwo.dll"), "Two", "2" }, lines[1].Take(3));
            // The fourth field is the DLL's last write time in ticks.
            Assert.Equal(new FileInfo(Path.Combine(plugins, "TemplateTwo.dll")).LastWriteTime.Ticks, long.Parse(lines[1][3]));
        }

        [Fact]
        public void DoesNothingWithoutInputFile()
        {
            string tmp = NewDir();
            Assert.Null(RunFinder(tmp));
            // Without an input file the finder must leave the directory empty.
            Assert.Empty(Directory.GetFiles(tmp));
        }
    }
}
