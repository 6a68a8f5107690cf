/*
 * View model for choosing a banner format. The constructor builds ten fixed Format objects,
 * exposes each as a property and through AllFormats in display order, then selects one.
 * SelectedFormat keeps IsLandscape in step with the chosen size, and both raise PropertyChanged so
 * bound views update. DiskModel reads SelectedFormat.Size on save and looks up AllFormats by size
 * on load.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace TemplateTransText
{
  public class FormatChooserViewModel : INotifyPropertyChanged
  {
    #region Formats

    public Format HalfPageAd { get; set; }
    public Format Skyscraper { get; set; }
    public Format WideSkyscraper { get; set; }

    public Format Rect { get; set; }
    public Format SquareButton { get; set; }
    public Format LargeRect { get; set; }

    public Format SuperBanner { get; set; }
    public Format SuperBannerExp { get; set; }
    public Format FullBanner { get; set; }
    public Format HalfBanner { get; set; }

    public ObservableCollection<Format> AllFormats { get; set; }

    public FormatChooserViewModel()
    {
      Skyscraper = new Format { FormatType = Format.FormatTypes.Portrait, DisplayName = "Skyscraper (120 x 600)", Size = new Size(120, 600) };
      WideSkyscraper = new Format { FormatType = Format.FormatTypes.Portrait, DisplayName = "Wide skyscraper (160 x 600)", Size = new Size(160, 600) };
      HalfPageAd = new Format { FormatType = Format.FormatTypes.Portrait, DisplayName = "Half page ad (300 x 600)", Size = new Size(300, 600) };

      Rect = new Format { FormatType = Format.FormatTypes.Square, DisplayName = "Rect (180 x 150)", Size = new Size(180, 150) };
      SquareButton = new Format { FormatType = Format.FormatTypes.Square, DisplayName = "Square button (125 x 125)", Size = new Size(125, 125) };
      LargeRect = new Format { FormatType = Format.FormatTypes.Square, DisplayName = "Large rect (336 x 280)", Size = new Size(336, 280) };

      SuperBanner = new Format { FormatType = Format.FormatTypes.Landscape, DisplayName = "Super banner (728 x 90)", Size = new Size(728, 90) };
      SuperBannerExp = new Format { FormatType = Format.FormatTypes.Landscape, DisplayName = "Super banner expanded (728 x 300)", Size = new Size(728, 300) };
      FullBanner = new Format { FormatType = Format.FormatTypes.Landscape, DisplayName = "Full banner (468 x 60)", Size = new Size(468, 60) };
      HalfBanner = new Format { FormatType = Format.FormatTypes.Landscape, DisplayName = "Half banner (234 x 60)", Size = new Size(234, 60) };

      // A bound view shows this list order: portrait formats, then square, then landscape. The
      // landscape ones are in a different order from their creation above.
      AllFormats = new ObservableCollection<Format>();

      AllFormats.Add(HalfPageAd);
      AllFormats.Add(Skyscraper);
      AllFormats.Add(WideSkyscraper);

      AllFormats.Add(Rect);
      AllFormats.Add(SquareButton);
      AllFormats.Add(LargeRect);

      AllFormats.Add(FullBanner);
      AllFormats.Add(HalfBanner);
      AllFormats.Add(SuperBannerExp);
      AllFormats.Add(SuperBanner);

      // SuperBannerExp is 728 x 300, so IsLandscape starts as true.
      SelectedFormat = SuperBannerExp;
    }
    #endregion

    #region Format selection & IsLandscape
    private Format selectedFormat;
    public Format SelectedFormat
    { //Not an ObservableCollection, so not CollectionChanged, but if new value is selected the notification to the listbox is sent in the setter
      get
      {
        return selectedFormat;
      }
      set
      {
        // Re-selecting the current format returns without raising any notification.
        if (selectedFormat == value)
          return;
        selectedFormat = value;
        // IsLandscape comes from the size, not from FormatType: it is true only when width is
        // strictly greater than height. Rect (180 x 150) and Large rect (336 x 280) give true
        // although their type is Square, while Square button (125 x 125) gives false. Selecting
        // null leaves IsLandscape as it was.
        if (selectedFormat != null)
          IsLandscape = selectedFormat.Size.Width > selectedFormat.Size.Height;
        NotifyPropertyChanged("SelectedFormat");
      }
    }

    private bool isLandscape;
    /// <summary>
    /// Can also be set directly; the value then holds until the next non-null SelectedFormat change
    /// recomputes it.
    /// </summary>
    public bool IsLandscape
    {
      get { return isLandscape; }
      set
      {
        if (isLandscape == value)
          return;
        isLandscape = value;
        NotifyPropertyChanged("IsLandscape");
      }
    }
    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
