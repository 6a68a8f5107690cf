/*
 * Builds, on first access, one shared list of the nine overlay positions. Each position pairs a
 * fixed AlignType key with a display name read from the project resources.
 */
using System.Collections.Generic;

namespace TemplateTransText
{
  public class Alignment 
  {
    public string AlignType { get; set; }
    public string DisplayName { get; set; }
  }

  public class Alignments
  {
    private static Alignments instance;

    public List<Alignment> AllAlignments { get; set; }

    private Alignments(){}

    /// <summary>
    /// Lazily creates the single instance, and the display names are read only at that moment, so
    /// they stay as they were at first access. Each AlignType string must exactly match a name that
    /// Slide compares against Overlay.Alignment, or overlays set to it fall into none of the
    /// slide's nine groups.
    /// </summary>
    public static Alignments Instance 
    {
      get 
      {
        if (instance == null)
        {
          instance = new Alignments();
          instance.AllAlignments = new List<Alignment>();
          instance.AllAlignments.Add(new Alignment { AlignType = "LeftTop", DisplayName = Properties.Resources.LeftTop });
          instance.AllAlignments.Add(new Alignment { AlignType = "LeftMiddle", DisplayName = Properties.Resources.LeftMiddle });
          instance.AllAlignments.Add(new Alignment { AlignType = "LeftBottom", DisplayName = Properties.Resources.LeftBottom });
          instance.AllAlignments.Add(new Alignment { AlignType = "CenterTop", DisplayName = Properties.Resources.CenterTop });
          instance.AllAlignments.Add(new Alignment { AlignType = "CenterMiddle", DisplayName = Properties.Resources.CenterMiddle });
          instance.AllAlignments.Add(new Alignment { AlignType = "CenterBottom", DisplayName = Properties.Resources.CenterBottom });
          instance.AllAlignments.Add(new Alignment { AlignType = "RightTop", DisplayName = Properties.Resources.RightTop });
          instance.AllAlignments.Add(new Alignment { AlignType = "RightMiddle", DisplayName = Properties.Resources.RightMiddle });
          instance.AllAlignments.Add(new Alignment { AlignType = "RightBottom", DisplayName = Properties.Resources.RightBottom });
        }
        return instance; 
      }
    }
  }
}
