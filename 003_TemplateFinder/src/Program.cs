/*
 * Reads the first line of a request file in the temp directory, a directory and a file search
 * pattern separated by a tab, then loads each matching assembly and creates its Template type.
 * Each template that loads is appended back to the same file as a tab-separated record of path,
 * display name, interface level and last-write ticks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using A5Interfaces;

namespace TemplateFinder
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                string path = Path.Combine(Path.GetTempPath(), "WAResolve");

                if (!File.Exists(path))
                {
                    return;
                }

                var command = File.ReadAllLines(path);
                // An empty file or a first line without a tab throws here, and the exception is
                // printed by the catch below.
                string dir_wa = command[0].Split('\t')[0];
                string dllExtension = command[0].Split('\t')[1];

                FindTemplateInDir(path, dir_wa, dllExtension);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private static void FindTemplateInDir(string resolverFile, string dir_wa, string dllExtension)
        {
            if (!Directory.Exists(dir_wa))
            {
                return;
            }

            // The second field is used as a search pattern, so it needs wildcards such as "*.dll".
            foreach (var file in Directory.GetFiles(dir_wa, dllExtension, SearchOption.TopDirectoryOnly))
            {

                try
                {
                    Assembly assembly = Assembly.LoadFile(file);
                    var assemblyName = Path.GetFileNameWithoutExtension(assembly.ManifestModule.ScopeName);
                    // The expected type name comes from the module file name, so a module named
                    // Foo.dll is searched for Foo.Template.
                    var type = assembly.GetType($"{assemblyName}.Template");
                    if (type is null)
                    {
                        continue;
                    }

                    // Needs a public parameterless constructor; if there is none, or the cast
                    // fails, the empty catch skips this file.
                    ITemplate template = (ITemplate)type.GetConstructor(Type.EmptyTypes).Invoke(null);

                    StringBuilder builder = new StringBuilder();
                    builder.Append(file).Append("\t");
                    builder.Append(template.DisplayName).Append("\t");

                    // ITemplate_3 is tested first, so a template implementing both ITemplate_3 and
                    // ITemplate_2 is recorded as level 3.
                    if (template is ITemplate_3)
                    {
                        builder.Append(3).Append("\t");
                    }
                    else if (template is ITemplate_2)
                    {
                        builder.Append(2).Append("\t");
                    }
                    else if (template is ITemplate)
                    {
                        builder.Append(1).Append("\t");
                    }
                    else
                    {
                        continue;
                    }


                    FileInfo fi = new FileInfo(file);
                    builder.Append(fi.LastWriteTime.Ticks);

                    // The leading line break puts each record on its own line after the request
                    // line, which stays first.
                    File.AppendAllText(resolverFile, "\r\n" + builder.ToString());
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
