using Animator.Classes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace A5Model.Model.GoogleWebFontApi
{
    /// <summary>
    /// The web fonts known to the program, kept in webfonts.json in the data folder.
    /// </summary>
    public class WebFontManager
    {
        private static WebFontManager instance;

        private WebFontManager()
        {
            this.AllFonts = new List<WebFont>();
            if (File.Exists(FilePath))
                this.AllFonts = JsonConvert.DeserializeObject<List<WebFont>>(File.ReadAllText(FilePath)) ?? new List<WebFont>();
        }

        public static WebFontManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new WebFontManager();
                return instance;
            }
        }

        static string FilePath
        {
            get { return Path.Combine(StorageHelper.GetDataDir(), "webfonts.json"); }
        }

        public List<WebFont> AllFonts { get; private set; }

        public static bool ContainsFont(List<WebFont> fonts, WebFont font)
        {
            return fonts.Any(f => f.Name == font.Name);
        }

        /// <summary> Replaces the fonts of the given type with the list and saves all fonts. </summary>
        public void UpdateUserWebFonts(List<WebFont> fonts, WebFontTypes type)
        {
            this.AllFonts.RemoveAll(f => f.Type == type);
            foreach (var font in fonts)
            {
                font.Type = type;
                this.AllFonts.Add(font);
            }
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this.AllFonts, Formatting.Indented));
        }
    }
}
