/*
 * A bindable record for one slide: its order, selection state, source image, generated image and
 * thumbnail paths, the generated size, and its title. Each setter returns early when the new value
 * equals the stored one. Otherwise it stores the value and raises PropertyChanged with the
 * property's name, so bound views refresh only on real changes. For example, setting SortNum to 0
 * on a new slide raises nothing, because the field already starts at 0. String properties compare
 * contents, so assigning an equal string copy is also silent.
 */
using System.ComponentModel;
using System.Windows;


namespace TemplateSlideShow
{
    public class Slide : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int SortNum { get { return sortNum; } set { if (sortNum == value) return; sortNum = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("SortNum")); } }
        private int sortNum = 0;

        public bool IsSelected { get { return isSelected; } set { if (isSelected == value) return; isSelected = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsSelected")); } }
        private bool isSelected = false;

        public string SourceFileName { get { return sourceFileName; } set { if (sourceFileName == value) return; sourceFileName = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("SourceFileName")); } }
        private string sourceFileName = null;

        public string FileName {
            get { return fileName; }
            set { if (fileName == value) return; fileName = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("FileName")); }
        }
        private string fileName = null;

        public Size ResultingSize { get { return resultingSize; } set { if (resultingSize == value) return; resultingSize = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ResultingSize")); } }
        /// <summary>
        /// A slide that has not been resized reports 0 by 0.
        /// </summary>
        private Size resultingSize = new Size(0, 0);

        public string ThumbName { get { return thumbName; } set { if (thumbName == value) return; thumbName = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ThumbName")); } }
        private string thumbName = null;

        public string Title { get { return title; } set { if (title == value) return; title = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Title")); } }
        private string title = null;

    }
}
