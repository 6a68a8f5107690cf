/*
 * Supplies a fixed list of font families for overlay text, each with a FontType name and an
 * identical DisplayName. Fonts builds the list lazily on the first read of Instance and returns
 * the same object afterwards, so every caller shares one list. The constructor is private by
 * default, so no other class can create a second instance.
 */
using System;
using System.Collections.Generic;


namespace TemplateFloatingImage
{
    public class Font 
    {

        /// <summary>
        /// The family name as a string. Overlay.Font defaults to "Arial", which is also the first
        /// entry in this list.
        /// </summary>
        public String FontType
        {
            get;
            set; 
        }

        public string DisplayName
        {
            get;
            set;
        }
    }

    public class Fonts 
    {
        Fonts() { }

        static Fonts instance;

        public static Fonts Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Fonts();
                    instance.AllFonts = new List<Font>();
                    // Unlike Alignments, both names are the same literal text and are not read
                    // from resources, so they are never translated.
                    instance.AllFonts.Add(new Font() { FontType = "Arial", DisplayName = "Arial" });
                    instance.AllFonts.Add(new Font() { FontType = "Arial Black", DisplayName = "Arial Black" });
                    instance.AllFonts.Add(new Font() { FontType = "Courier New", DisplayName = "Courier New" });
                    instance.AllFonts.Add(new Font() { FontType = "Times New Roman", DisplayName = "Times New Roman" });
                    instance.AllFonts.Add(new Font() { FontType = "Verdana", DisplayName = "Verdana" });
                    instance.AllFonts.Add(new Font() { FontType = "Trebuchet MS", DisplayName = "Trebuchet MS" });
                    instance.AllFonts.Add(new Font() { FontType = "Impact", DisplayName = "Impact" });
                    instance.AllFonts.Add(new Font() { FontType = "Comic Sans MS", DisplayName = "Comic Sans MS" });
                    instance.AllFonts.Add(new Font() { FontType = "Georgia", DisplayName = "Georgia" });
                    instance.AllFonts.Add(new Font() { FontType = "Tahoma", DisplayName = "Tahoma" });
                    instance.AllFonts.Add(new Font() { FontType = "Microsoft Sans Serif", DisplayName = "Microsoft Sans Serif" });
                    instance.AllFonts.Add(new Font() { FontType = "Lucida Console", DisplayName = "Lucida Console" });
                    instance.AllFonts.Add(new Font() { FontType = "Lucida Console Unicode", DisplayName = "Lucida Console Unicode" });
                    instance.AllFonts.Add(new Font() { FontType = "Palatino Linotype", DisplayName = "Palatino Linotype" });
                    instance.AllFonts.Add(new Font() { FontType = "Franklin Gothic Medium", DisplayName = "Franklin Gothic Medium" });

                }
                return instance;        
            }
        }

        /// <summary>
        /// Because the setter is public, any caller can replace or change the shared list after it
        /// is built.
        /// </summary>
        public List<Font> AllFonts { get; set; }

    }
}
