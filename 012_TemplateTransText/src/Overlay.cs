/*
 * One text overlay on a slide, with a position, fade and slide-in flags, an animation duration, a
 * font, colors, a click link and a selection state. Every setter returns early when the new value
 * equals the old one and otherwise raises PropertyChanged with the property's name. This is how
 * Slide learns that an overlay's Alignment changed.
 */
using System.ComponentModel;

namespace TemplateTransText
{
  public class Overlay : INotifyPropertyChanged
  {
    #region Constructor
    /// <summary>
    /// Colors are #AARRGGBB strings: opaque white text on opaque black. Alignment is left null, so
    /// a new overlay belongs to none of the slide's nine alignment groups until it is set to one of
    /// the Alignments keys.
    /// </summary>
    public Overlay()
    {
      this.ForeColor = "#ffffffff";
      this.BackColor = "#ff000000";
      this.Font = "Arial";
      this.FontSize = 10;
      this.AniDurationIn = 1;
    }
    #endregion

    #region Properties
    private string klickURL;
    public string KlickURL
    {
      get { return klickURL; }
      set 
      {
        if (klickURL == value)
          return;
        klickURL = value;
        NotifyPropertyChanged("KlickURL");
      }
    }

    private string alignment;
    public string Alignment
    {
      get { return alignment; }
      set 
      {
        // This string comparison is ordinal and case-sensitive, as is the match in Slide, so
        // "lefttop" is a different value from "LeftTop".
        if (alignment == value)
          return;
        alignment = value;
        // Slide regroups overlays when it receives this exact property name; renaming the string
        // breaks that.
        NotifyPropertyChanged("Alignment");

      }
    }

    private bool fadeIn;
    public bool FadeIn
    {
      get { return fadeIn; }
      set 
      {
        if (fadeIn == value)
          return;
        fadeIn = value;
        NotifyPropertyChanged("FadeIn");
      }
    }

    private bool slideIn;
    public bool SlideIn
    {
      get { return slideIn; }
      set 
      {
        if (slideIn == value)
          return;
        slideIn = value;
        NotifyPropertyChanged("SlideIn");
      }
    }

    private int aniDurationIn;
    public int AniDurationIn
    {
      get { return aniDurationIn; }
      set 
      {
        if (aniDurationIn == value)
          return;
        aniDurationIn = value;
        NotifyPropertyChanged("AniDurationIn");
      }
    }

    private string font;
    public string Font
    {
      get { return font; }
      set 
      { 
        if (font == value)
          return;
        font = value;
        NotifyPropertyChanged("Font");
      }
    }

    private double fontSize;
    public double FontSize
    {
      get { return fontSize; }
      set 
      {
        // Exact double comparison: 10 and 10.0 are equal and skip the notification, but any tiny
        // difference raises it.
        if (fontSize == value)
          return;
        fontSize = value;
        NotifyPropertyChanged("FontSize");
      }
    }

    private string text;
    public string Text
    {
      get { return text; }
      set 
      {
        if (text == value)
          return;
        text = value;
        NotifyPropertyChanged("Text");
      }
    }

    private string backColor;
    public string BackColor
    {
      get { return backColor; }
      set 
      {
        if (backColor == value)
          return;
        backColor = value;
        NotifyPropertyChanged("BackColor");
      }
    }

    private string foreColor;
    public string ForeColor
    {
      get { return foreColor; }
      set 
      {
        if (foreColor == value)
          return;
        foreColor = value;
        NotifyPropertyChanged("ForeColor");
      }
    }

    private bool isSelected;
    public bool IsSelected
    {
      get { return isSelected; }
      set 
      {
        if (isSelected == value)
          return;
        isSelected = value;
        NotifyPropertyChanged("IsSelected");
      }
    }

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
