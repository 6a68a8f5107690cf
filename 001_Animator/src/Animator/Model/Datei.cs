using System;

namespace Animator.Model
{
    /// <summary>
    /// A file of a library list (see DateiListe).
    /// </summary>
    [Serializable]
    public class Datei
    {
        public Datei(DateiListe parentList, string fullPath)
        {
            ParentList = parentList;
            FullPath = fullPath;
        }

        public string FullPath { get; set; }

        /// <summary>The list this file belongs to; its FileType tells the kind of file.</summary>
        public DateiListe ParentList { get; set; }

        public override string ToString()
        {
            return System.IO.Path.GetFileName(FullPath);
        }
    }
}
