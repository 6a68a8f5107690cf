using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A video clip; each file holds the clip in one format (a file name in the project's media directory).
    /// </summary>
    [Serializable()]
    public class EVideo : Element
    {
        public override string TypeDisplayname
        {
            get { return "Video"; }
        }

        private string fileOgg;
        public string FileOgg
        {
            get { return fileOgg; }
            set
            {
                if (fileOgg == value) return;
                DefaultChangeFactory.OnChanging(this, "FileOgg", fileOgg, value);
                fileOgg = value;
                FirePropertyChanged("FileOgg");
            }
        }

        private string fileMp4;
        public string FileMp4
        {
            get { return fileMp4; }
            set
            {
                if (fileMp4 == value) return;
                DefaultChangeFactory.OnChanging(this, "FileMp4", fileMp4, value);
                fileMp4 = value;
                FirePropertyChanged("FileMp4");
            }
        }
    }
}
