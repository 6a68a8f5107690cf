using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Animator.Classes;

namespace Animator.Model
{
    /// <summary>
    /// The files of one kind in a library folder (FilePath).
    /// </summary>
    [Serializable]
    public class DateiListe : ObservableCollection<Datei>
    {
        public enum ListType
        {
            Image,
            Video,
            Sound
        }

        public string FilePath { get; set; }

        public ListType FileType { get; set; }

        /// <summary>
        /// Fills the list with the files of FilePath whose ending fits FileType, sorted by name.
        /// A missing folder gives an empty list.
        /// </summary>
        public void LoadListe()
        {
            Clear();
            if (string.IsNullOrEmpty(FilePath) || !Directory.Exists(FilePath))
                return;
            string[] endings;
            if (FileType == ListType.Image)
                endings = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".svg", Constants.ImageFileEnding };
            else if (FileType == ListType.Video)
                endings = new[] { ".mp4", ".ogv", ".ogg", ".webm" };
            else
                endings = new[] { ".mp3", ".ogg", ".wav" };
            foreach (string file in Directory.GetFiles(FilePath).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                if (endings.Contains(Path.GetExtension(file).ToLowerInvariant()))
                    Add(new Datei(this, file));
            }
        }
    }
}
