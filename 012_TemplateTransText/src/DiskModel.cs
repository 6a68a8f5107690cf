/*
 * Saves and restores a slide show as JSON. Save copies the chosen format size and every Slide with
 * its Overlays into the plain DSlide and DOverlay classes, serializes the whole DiskModel and
 * writes it as UTF-8. Load parses such text into a fresh DiskModel, reselects the format with the
 * same size, and rebuilds Slide and Overlay objects into the given SlideShow. The
 * WizardWindowViewModel overloads only pass on that view model's format chooser and slide show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using A5Model.Model;
using Newtonsoft.Json;
using System.IO;
using System.Windows;

namespace TemplateTransText
{
  public class DiskModel : DiskModelBase
  {
    #region DSlide

    /// <summary>
    /// Plain copy of a Slide that holds only the values written to disk, with no overlay groups and
    /// no change events.
    /// </summary>
    public class DSlide
    {
      public List<DOverlay> Overlays { get; set; }
      public int DisplayDuration { get; set; }
      public bool IsSelected { get; set; }
      public string KlickURL { get; set; }
      public Uri SourceFileName { get; set; }
      public string Transition { get; set; }

      public static List<DOverlay> DOverlayFromOverlays(ObservableCollection<Overlay> overlays)
      {
        List<DOverlay> doverlayList = new List<DOverlay>();
        foreach (Overlay ov in overlays)
        {
          doverlayList.Add(DOverlay.FromOverlay(ov));
        }
        return doverlayList;
      }

      /// <summary>
      /// Adding each overlay to the new Slide's Overlays raises that collection's change event,
      /// which files the overlay into the slide's nine alignment groups.
      /// </summary>
      public Slide ToSlide()
      {
        Slide slide = new Slide();
        foreach (DOverlay doverlay in this.Overlays)
        {
          slide.Overlays.Add(doverlay.ToOverlay());
        }
        slide.DisplayDuration = DisplayDuration;
        slide.IsSelected = IsSelected;
        slide.KlickURL = KlickURL;
        slide.SourceFileName = SourceFileName;
        slide.Transition = this.Transition;
        return slide;
      }

    }
    #endregion

    #region DOverlay
    /// <summary>
    /// Property-for-property copy of an Overlay. A property added to Overlay must also be added
    /// here and in both FromOverlay and ToOverlay, or it is lost on a save and load.
    /// </summary>
    public class DOverlay
    {
      public string Alignment { get; set; }
      public int AniDurationIn { get; set; }
      public string BackColor { get; set; }
      public bool FadeIn { get; set; }
      public string Font { get; set; }
      public double FontSize { get; set; }
      public string ForeColor { get; set; }
      public bool IsSelected { get; set; }
      public string KlickURL { get; set; }
      public bool SlideIn { get; set; }
      public string Text { get; set; }

      public static DOverlay FromOverlay(Overlay ov)
      {
        DOverlay dov = new DOverlay();
        dov.Alignment = ov.Alignment;
        dov.AniDurationIn = ov.AniDurationIn;
        dov.BackColor = ov.BackColor;
        dov.FadeIn = ov.FadeIn;
        dov.Font = ov.Font;
        dov.FontSize = ov.FontSize;
        dov.ForeColor = ov.ForeColor;
        dov.IsSelected = ov.IsSelected;
        dov.KlickURL = ov.KlickURL;
        dov.SlideIn = ov.SlideIn;
        dov.Text = ov.Text;
        return dov;
      }


      public Overlay ToOverlay()
      {
        Overlay ov = new Overlay();
        ov.Alignment = this.Alignment;
        ov.AniDurationIn = AniDurationIn;
        ov.BackColor = BackColor;
        ov.FadeIn = FadeIn;
        ov.Font = this.Font;
        ov.FontSize = FontSize;
        ov.ForeColor = ForeColor;
        ov.IsSelected = IsSelected;
        ov.KlickURL = KlickURL;
        ov.SlideIn = SlideIn;
        ov.Text = Text;
        return ov;
      }
    }

    #endregion

    public DiskModel()
    {
      dSlides = new List<DSlide>();
      // Sets the inherited TypeName to this class's namespace name.
      this.TypeName = this.GetType().Namespace;
    }

    public void Save(string filename, WizardWindowViewModel vm)
    {
      Save(filename, vm.FormatChooserViewModel, vm.SlideShow);
    }

    /// <summary>
    /// Also used by the PreviewSlider template, whose view model holds the same two parts.
    /// </summary>
    public void Save(string filename, FormatChooserViewModel formatChooserViewModel, SlideShow slideShow)
    {
      // SelectedFormat must not be null here; FormatChooserViewModel starts with one selected.
      dFormat = formatChooserViewModel.SelectedFormat.Size;
      // dSlides is not cleared first, so each call appends to whatever the list already holds.
      foreach (Slide slide in slideShow.Slides)
      {
        DSlide ds = new DSlide();
        ds.Overlays = DSlide.DOverlayFromOverlays(slide.Overlays);
        ds.DisplayDuration = slide.DisplayDuration;
        ds.IsSelected = slide.IsSelected;
        ds.KlickURL = slide.KlickURL;
        ds.SourceFileName = slide.SourceFileName;
        ds.Transition = slide.Transition;
        dSlides.Add(ds);
      }
      string json = JsonConvert.SerializeObject(this);
      File.WriteAllText(filename, json, Encoding.UTF8);
    }

    public void Load(string json, WizardWindowViewModel vm)
    {
      Load(json, vm.FormatChooserViewModel, vm.SlideShow);
    }

    public void Load(string json, FormatChooserViewModel formatChooserViewModel, SlideShow slideShow)
    {
      // The parsed DiskModel is a separate object, and Load leaves this instance's own fields
      // unchanged.
      DiskModel dm = JsonConvert.DeserializeObject<DiskModel>(json);
      // If no format has the saved size, the current format and IsLandscape keep their previous
      // values.
      var format = formatChooserViewModel.AllFormats
        .Where(f => f.Size.Width == dm.dFormat.Width && f.Size.Height == dm.dFormat.Height).FirstOrDefault();
      if (format != null)
        formatChooserViewModel.SelectedFormat = format;
      // Slides are appended, in saved order, after any slides already in slideShow.
      foreach(DSlide ds in dm.dSlides)
      {
        Slide slide = ds.ToSlide();
        slideShow.Slides.Add(slide);
      }
      // Selects whichever slide is first in the list, which is a pre-existing one if the show was
      // not empty.
      if(slideShow.Slides.Count > 0)
        slideShow.SelectedSlide = slideShow.Slides[0];
    }

    public Size dFormat { get; set; }
    public List<DSlide> dSlides { get; set; }
  }
}
