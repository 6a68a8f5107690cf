/*
 * Holds one template line as TemplateFinder wrote it, unchanged after construction, and combines
 * its fields into a display text.
 */
using System;
using System.IO;

namespace Animator.Templates
{
    /// <summary>
    /// One template as TemplateFinder reported it.
    /// </summary>
    public class TemplateDescription
    {
        public TemplateDescription(string filePath, string displayName, int interfaceVersion, DateTime lastWriteTime)
        {
            this.FilePath = filePath;
            this.DisplayName = displayName;
            this.InterfaceVersion = interfaceVersion;
            this.LastWriteTime = lastWriteTime;
        }

        public string FilePath { get; }

        public string DisplayName { get; }

        /// <summary>
        /// 3 for ITemplate_3, 2 for ITemplate_2, 1 for a plain ITemplate.
        /// </summary>
        public int InterfaceVersion { get; }

        public DateTime LastWriteTime { get; }

        public string FullInfoName
        {
            // Gives, for example, "Foo (TemplateFoo.dll, date)"; the date format follows the
            // current culture.
            get { return this.DisplayName + " (" + Path.GetFileName(this.FilePath) + ", " + this.LastWriteTime.ToShortDateString() + ")"; }
        }
    }
}
