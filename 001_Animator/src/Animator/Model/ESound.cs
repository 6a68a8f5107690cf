/*
 * Holds up to three file names for one audio clip, one per format, each as an undoable, observable
 * property. Nothing here requires all three to be set, checks that the files exist, or keeps them
 * naming the same clip.
 */
using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// An audio clip; each file holds the clip in one format (a file name in the project's media directory).
    /// </summary>
    [Serializable()]
    public class ESound : Element
    {
        public override string TypeDisplayname
        {
            get { return "Sound"; }
        }

        private string fileOgg;
        public string FileOgg
        {
            get { return fileOgg; }
            set
            {
                // Ordinal string equality: an unchanged name adds no undo step and fires no
                // notification.
                if (fileOgg == value) return;
                // The change is reported before the field is assigned, so MonitoredUndo sees the
                // old name as well as the new one.
                DefaultChangeFactory.OnChanging(this, "FileOgg", fileOgg, value);
                fileOgg = value;
                FirePropertyChanged("FileOgg");
            }
        }

        private string fileMp3;
        public string FileMp3
        {
            get { return fileMp3; }
            set
            {
                if (fileMp3 == value) return;
                DefaultChangeFactory.OnChanging(this, "FileMp3", fileMp3, value);
                fileMp3 = value;
                FirePropertyChanged("FileMp3");
            }
        }

        private string fileWav;
        public string FileWav
        {
            get { return fileWav; }
            set
            {
                if (fileWav == value) return;
                DefaultChangeFactory.OnChanging(this, "FileWav", fileWav, value);
                fileWav = value;
                FirePropertyChanged("FileWav");
            }
        }
    }
}
