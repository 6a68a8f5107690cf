/*
 * Supplies one shared list of fifteen font choices. Instance builds the list on its first read and
 * hands back the same object on every later read. In every entry FontType and DisplayName hold the
 * same name, so either field can serve as the font name.
 */
using System;
using System.Collections.Generic;

namespace TemplateZoomRotate
{
    public class Fonts
    {
        private static Fonts instance;

        /// <summary>
        /// Private so that Instance is the only way to obtain an object.
        /// </summary>
        private Fonts()
        {
        }

        public static Fonts Instance
        {
            get 
            {
                // Runs on first access only. It creates the object and fills AllFonts, and the add
                // order below is the list order.
                if (instance == null)
                {
                    instance = new Fonts();
                    // AllFonts has a public setter, so a caller can replace this list; Instance
                    // never refills it once instance is set.
                    instance.AllFonts = new List<Font>();
                    // Arial comes first, and it is also the font a new Overlay starts with.
                    instance.AllFonts.Add(new Font() 
                        { FontType = "Arial", DisplayName = "Arial" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Arial Black", DisplayName = "Arial Black" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Courier New", DisplayName = "Courier New" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Times New Roman", DisplayName = "Times New Roman" });
                    instance.AllFonts.Add(new Font()
                    { FontType = "Verdana", DisplayName = "Verdana" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Trebuchet MS", DisplayName = "Trebuchet MS" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Impact", DisplayName = "Impact" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Comic Sans MS", DisplayName = "Comic Sans MS" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Georgia", DisplayName = "Georgia" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Tahoma", DisplayName = "Tahoma" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Microsoft Sans Serif", DisplayName = "Microsoft Sans Serif" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Lucida Console", DisplayName = "Lucida Console" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Lucida Console Unicode", DisplayName = "Lucida Console Unicode" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Palatino Linotype", DisplayName = "Palatino Linotype" });
                    instance.AllFonts.Add(new Font()
                        { FontType = "Franklin Gothic Medium", DisplayName = "Franklin Gothic Medium" });
                }
                return instance; 
            }
        }

        public List<Font> AllFonts { get; set; }
    }
}
