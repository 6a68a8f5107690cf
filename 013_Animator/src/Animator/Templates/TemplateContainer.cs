/*
 * Finds the template assemblies in the program folder by running TemplateFinder.exe and talking to
 * it through a file in the temp folder. The container writes the folder and pattern, waits for the
 * process to exit, and reads back the lines it appended. It then loads each listed assembly,
 * creates its "<assembly name>.Template" type, and sorts the templates by group and then by
 * position. Errors are logged rather than thrown, so a failure leaves fewer or no templates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using A5Interfaces;
using Animator.Classes;

namespace Animator.Templates
{
    /// <summary>
    /// The templates installed beside the program. TemplateFinder.exe looks at the template DLLs in
    /// a process of its own; the container then loads the templates it lists.
    /// </summary>
    public class TemplateContainer
    {
        /// <summary>
        /// File in the temp folder: line 1 is "folder\tsearch pattern", TemplateFinder appends one
        /// line "path\tDisplayName\tinterface version\tlast write ticks" per template.
        /// </summary>
        public const string ResolveFileName = "WAResolve";
        /// <summary>
        /// Handed to TemplateFinder through the first line of the resolve file.
        /// </summary>
        public const string SearchPattern = "Template*.dll";

        private static TemplateContainer instance;

        public static TemplateContainer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TemplateContainer();
                    // The search runs once, on first access, and blocks until TemplateFinder
                    // exits.
                    instance.FindTemplates(AppDomain.CurrentDomain.BaseDirectory);
                }
                return instance;
            }
        }

        public List<ITemplate> Templates { get; } = new List<ITemplate>();

        public List<TemplateDescription> TemplateDescriptions { get; } = new List<TemplateDescription>();

        private void FindTemplates(string programDir)
        {
            try
            {
                string resolveFile = Path.Combine(Path.GetTempPath(), ResolveFileName);
                // WriteAllText replaces the whole file, so lines from an earlier run are gone.
                // TrimEnd turns "C:\App\" into "C:\App".
                File.WriteAllText(resolveFile, programDir.TrimEnd('\\', '/') + "\t" + SearchPattern);

                string finder = Path.Combine(programDir, "TemplateFinder.exe");
                if (!File.Exists(finder))
                {
                    // Returning here also skips the loading loop and the sort, so Templates stays
                    // empty.
                    return;
                }
                ProcessStartInfo startInfo = new ProcessStartInfo(finder) { UseShellExecute = false, CreateNoWindow = true };
                using (Process process = Process.Start(startInfo))
                {
                    // There is no timeout; the file is read only after the process has ended.
                    process.WaitForExit();
                }

                // Skip(1) drops the header line written above.
                this.TemplateDescriptions.AddRange(ParseDescriptions(File.ReadAllLines(resolveFile).Skip(1)));
            }
            catch (Exception e)
            {
                // The loop below still runs over whatever descriptions were added, possibly none.
                Logger.LogError(e, false);
            }

            foreach (TemplateDescription description in this.TemplateDescriptions)
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(description.FilePath);
                    // For an assembly named "TemplateFoo" this looks for "TemplateFoo.Template";
                    // an assembly without that type is skipped without a log entry.
                    Type type = assembly.GetType(assembly.GetName().Name + ".Template");
                    if (type != null)
                    {
                        this.Templates.Add((ITemplate)Activator.CreateInstance(type));
                    }
                }
                catch (Exception e)
                {
                    // A failing template is logged, and the remaining ones are still loaded.
                    Logger.LogError(e, false);
                }
            }
            // A template with GroupSortNum 1 and SortNum 5 comes before one with GroupSortNum 2
            // and SortNum 0.
            this.Templates.Sort((a, b) => a.GroupSortNum != b.GroupSortNum ? a.GroupSortNum.CompareTo(b.GroupSortNum) : a.SortNum.CompareTo(b.SortNum));
        }

        /// <summary>
        /// Reads the lines TemplateFinder appended. Empty and malformed lines are skipped.
        /// </summary>
        internal static List<TemplateDescription> ParseDescriptions(IEnumerable<string> lines)
        {
            List<TemplateDescription> result = new List<TemplateDescription>();
            foreach (string line in lines)
            {
                string[] parts = line.Split('\t');
                int interfaceVersion;
                long ticks;
                // A line needs exactly four fields and a non-empty path; the display name may be
                // empty. A tab inside the name gives five fields, so that line is dropped.
                if (parts.Length != 4 || parts[0].Length == 0
                    || !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out interfaceVersion)
                    || !long.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
                {
                    continue;
                }
                // Ticks outside the DateTime range throw here; inside FindTemplates that is caught
                // and logged.
                result.Add(new TemplateDescription(parts[0], parts[1], interfaceVersion, new DateTime(ticks)));
            }
            return result;
        }
    }
}
