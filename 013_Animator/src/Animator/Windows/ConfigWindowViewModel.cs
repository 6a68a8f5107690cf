/*
 * Holds the editable settings for the configuration window: three browser paths, four flags
 * choosing which of browsers 0 to 3 is used, the raster size and the culture index. The flag
 * setters keep at most one flag true by clearing the others. EnsureOneBrowserSelected sets a flag
 * again when a change would leave none set. Changing CultureIndex recomputes RestartRequired
 * against the culture held in the global Configuration. Every setter raises PropertyChanged only
 * when the value actually changes.
 */
using A5Model.Classes;
using Animator.Model;
using System.ComponentModel;

namespace Animator.Windows
{
    public class ConfigWindowViewModel:INotifyPropertyChanged
    {
        private string _browser1;
        private string _browser2;
        private string _browser3;
        private bool _useBrowser0;
        private bool _useBrowser1;
        private bool _useBrowser2;
        private bool _useBrowser3;
        private int _rasterSize;
        private int _cultureIndex;
        private bool _restartRequired;

        public ConfigWindowViewModel(int useBrowser, string browser1, string browser2, string browser3, int rastersize, A5Culture.ProgramCultures culture)
        {
            // Maps the index onto the flags: for useBrowser 2, only UseBrowser2 becomes true. An
            // index outside 0 to 3 leaves all four flags false. Each setter returns early when its
            // value does not change, and EnsureOneBrowserSelected runs only after a change.
            UseBrowser0 = useBrowser == 0;
            UseBrowser1 = useBrowser == 1;
            UseBrowser2 = useBrowser == 2;
            UseBrowser3 = useBrowser == 3;
            Browser1 = browser1;
            Browser2 = browser2;
            Browser3 = browser3;
            RasterSize = rastersize;
            // If culture converts to 0, the setter returns early against the field's default
            // value. RestartRequired then keeps its default of false without any comparison being
            // made.
            CultureIndex = (int)culture;
        }

        public string Browser1
        {
            get => _browser1;
            set
            {
                if (_browser1 == value) return;
                _browser1 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Browser1)));
            }
        }

        public string Browser2
        {
            get => _browser2;
            set
            {
                if (_browser2 == value) return;
                _browser2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Browser2)));
            }
        }

        public string Browser3
        {
            get => _browser3;
            set
            {
                if (_browser3 == value) return;
                _browser3 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Browser3)));
            }
        }

        public bool UseBrowser0
        {
            get => _useBrowser0;
            set
            {
                if (_useBrowser0 == value) return;
                _useBrowser0 = value;
                // Clearing the other flags runs their setters. Their EnsureOneBrowserSelected calls do nothing
                // because this flag is already true.
                if (value) { UseBrowser1 = false; UseBrowser2 = false; UseBrowser3 = false; }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UseBrowser0)));
                EnsureOneBrowserSelected(0);
            }
        }

        /// <summary>
        /// Keeps one flag set. When a setter clears the last true flag, index i is selected again.
        /// For example, with only UseBrowser2 true, setting it false makes EnsureOneBrowserSelected(2) set it back
        /// to true.
        /// </summary>
        private void EnsureOneBrowserSelected(int i)
        {
            if (UseBrowser0 == false && UseBrowser1 == false && UseBrowser2 == false && UseBrowser3 == false)
            {
                UseBrowser0 = i == 0;
                UseBrowser1 = i == 1;
                UseBrowser2 = i == 2;
                UseBrowser3 = i == 3;
            }
        }

        public bool UseBrowser1
        {
            get => _useBrowser1;
            set
            {
                if (_useBrowser1 == value) return;
                _useBrowser1 = value;
                // Example: with UseBrowser2 true, setting this flag to true clears UseBrowser2
                // through its setter, which raises its notification before this one. Its
                // EnsureOneBrowserSelected(2) call finds this flag already true and does nothing.
                if (value) { UseBrowser0 = false; UseBrowser2 = false; UseBrowser3 = false; }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UseBrowser1)));
                EnsureOneBrowserSelected(1);
            }
        }

        public bool UseBrowser2
        {
            get => _useBrowser2;
            set
            {
                if (_useBrowser2 == value) return;
                _useBrowser2 = value;
                if (value) { UseBrowser0 = false; UseBrowser1 = false; UseBrowser3 = false; }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UseBrowser2)));
                EnsureOneBrowserSelected(2);
            }
        }

        public bool UseBrowser3
        {
            get => _useBrowser3;
            set
            {
                if (_useBrowser3 == value) return;
                _useBrowser3 = value;
                if (value) { UseBrowser0 = false; UseBrowser1 = false; UseBrowser2 = false; }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UseBrowser3)));
                EnsureOneBrowserSelected(3);
            }
        }

        /// <summary>
        /// No range check is made here, and the value is stored as given.
        /// </summary>
        public int RasterSize
        {
            get => _rasterSize;
            set
            {
                if (_rasterSize == value) return;
                _rasterSize = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RasterSize)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int CultureIndex
        {
            get => _cultureIndex;
            set
            {
                if (_cultureIndex == value) return;
                _cultureIndex = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CultureIndex)));
                int ci = (int)Configuration.Instance.ProgramCulture;
                // Compared against the culture currently in the global Configuration, not the
                // value passed to the constructor. For example, with configured index 1, choosing
                // 0 sets RestartRequired to true and choosing 1 again sets it back to false.
                RestartRequired = ci != _cultureIndex;
            }
        }

        public bool RestartRequired
        {
            get => _restartRequired;
            set
            {
                if (_restartRequired == value) return;
                _restartRequired = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RestartRequired)));
            }
        }
    }
}
