using System.Collections.ObjectModel;
using System.Linq;
using A5Model.Model.GoogleWebFontApi;

namespace Animator.View
{
    /// <summary>
    /// One entry of the font list. The load-more entry is no font: choosing it opens the web font
    /// loader.
    /// </summary>
    public class FontViewModel
    {
        public FontViewModel(string name, bool isLoadMoreDummy)
        {
            Name = name;
            IsLoadMoreDummy = isLoadMoreDummy;
        }

        public string Name { get; private set; }

        public bool IsLoadMoreDummy { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The fonts offered for text elements: the fonts every browser has, the web fonts the user
    /// loaded, and last an entry that opens the web font loader.
    /// </summary>
    public class FontCollectionViewModel
    {
        private static readonly string[] StandardFonts =
        {
            "Arial", "Arial Black", "Comic Sans MS", "Courier New", "Georgia", "Impact",
            "Lucida Console", "Tahoma", "Times New Roman", "Trebuchet MS", "Verdana"
        };

        public FontCollectionViewModel()
        {
            Fonts = new ObservableCollection<FontViewModel>();
            foreach (string name in StandardFonts)
                Fonts.Add(new FontViewModel(name, false));
            foreach (WebFont font in WebFontManager.Instance.AllFonts)
            {
                if (!Fonts.Any(f => f.Name == font.Name))
                    Fonts.Add(new FontViewModel(font.Name, false));
            }
            Fonts.Add(new FontViewModel(Properties.Resources.CHOOSE_FONTS, true));
        }

        public ObservableCollection<FontViewModel> Fonts { get; private set; }

        /// <summary>
        /// The entry of the font with this name; a font not in the list yet is added before the
        /// load-more entry.
        /// </summary>
        public FontViewModel GetViewModelForWebFont(string name)
        {
            FontViewModel font = Fonts.FirstOrDefault(f => !f.IsLoadMoreDummy && f.Name == name);
            if (font == null && !string.IsNullOrEmpty(name))
            {
                font = new FontViewModel(name, false);
                Fonts.Insert(Fonts.Count - 1, font);
            }
            return font;
        }
    }
}
