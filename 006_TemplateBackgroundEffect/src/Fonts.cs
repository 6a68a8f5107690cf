/*
 * Lazily builds one shared list of fifteen font choices and hands the same object to every caller.
 * Each entry uses one string for both its font key and its displayed name, and no entry is checked
 * against the fonts installed on the machine.
 */
using System;
using System.Collections.Generic;

namespace TemplateBackgroundEffect
{
    public class Fonts
    {
        static Fonts instance = null;
        /// <summary>
        /// Private, so instances come only from the Instance getter.
        /// </summary>
        Fonts()
        {

        }
        public static Fonts Instance
        {
            get
            {
                // Filled on the first read only; items later added or removed through AllFonts
                // remain for all later readers.
                if (instance == null)
                {
                    instance = new Fonts();
                    instance.AllFonts = new List<Font>();
                    instance.AllFonts.Add(new Font { FontType = "Arial", DisplayName = "Arial" });
                    instance.AllFonts.Add(new Font { FontType = "Arial Black", DisplayName = "Arial Black" });
                    instance.AllFonts.Add(new Font { FontType = "Courier New", DisplayName = "Courier New" });
                    instance.AllFonts.Add(new Font { FontType = "Times New Roman", DisplayName = "Times New Roman" });
                    instance.AllFonts.Add(new Font { FontType = "Verdana", DisplayName = "Verdana" });
                    instance.AllFonts.Add(new Font { FontType = "Trebuchet MS", DisplayName = "Trebuchet MS" });
                    instance.AllFonts.Add(new Font { FontType = "Impact", DisplayName = "Impact" });
                    instance.AllFonts.Add(new Font { FontType = "Comic Sans MS", DisplayName = "Comic Sans MS" });
                    instance.AllFonts.Add(new Font { FontType = "Georgia", DisplayName = "Georgia" });
                    instance.AllFonts.Add(new Font { FontType = "Tahoma", DisplayName = "Tahoma" });
                    instance.AllFonts.Add(new Font { FontType = "Microsoft Sans Serif", DisplayName = "Microsoft Sans Serif" });
                    instance.AllFonts.Add(new Font { FontType = "Lucida Console", DisplayName = "Lucida Console" });
                    instance.AllFonts.Add(new Font { FontType = "Lucida Console Unicode", DisplayName = "Lucida Console Unicode" });
                    instance.AllFonts.Add(new Font { FontType = "Palatino Linotype", DisplayName = "Palatino Linotype" });
                    instance.AllFonts.Add(new Font { FontType = "Franklin Gothic Medium", DisplayName = "Franklin Gothic Medium" });

                }
                return instance;
            }
        }

        /// <summary>
        /// Has a public setter, so replacing it swaps the list that every later reader of Instance
        /// sees.
        /// </summary>
        public List<Font> AllFonts { get; set; }

    }
}
