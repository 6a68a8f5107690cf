/*
 * Holds one lazily built, shared list of fifteen font choices, each a FontType string paired with
 * a display name. In every entry the two strings are identical, and none is read from resources,
 * so the names are not translated.
 */
using System.Collections.Generic;

namespace TemplateTransText
{
  public class Font 
  {
    public string FontType { get; set; }
    public string DisplayName { get; set; }
 }

  public class Fonts
  {
    private static Fonts instance;

    public List<Font> AllFonts { get; set; }

    private Fonts() { }

    /// <summary>
    /// The first read of Instance creates the list, and later reads return the same object, so
    /// changes one caller makes to AllFonts are seen by all. Overlay starts with Font "Arial",
    /// which is the first entry here.
    /// </summary>
    public static Fonts Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new Fonts();
          instance.AllFonts = new List<Font>();
          // Callers receive the entries in this order.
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
  }
}
