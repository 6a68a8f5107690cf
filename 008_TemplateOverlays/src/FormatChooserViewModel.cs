/*
 * Holds the ten banner formats the wizard offers and the one currently selected. The constructor
 * creates each Format, exposes it through its own property, adds all of them to AllFormats and
 * preselects Large rect. Setting SelectedFormat recomputes IsLandscape and IsSquare from the pixel
 * size and raises change notifications. DiskModel reads SelectedFormat when saving and, when
 * loading, looks formats up in AllFormats by exact size.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;

namespace TemplateOverlays
{
    public class FormatChooserViewModel : INotifyPropertyChanged
    {
        public FormatChooserViewModel()
        {
            // The DisplayName strings double as lookup keys for Format.DispNameTrans, so editing
            // one here drops its translation.
            this.Skyscraper = new Format() { 
                FormatType = Format.FormatTypes.Portrait, 
                DisplayName = "Skyscraper (120 x 600)", 
                Size = new Size(120, 600) };
            this.WideSkyscraper = new Format() { 
                FormatType = Format.FormatTypes.Portrait, 
                DisplayName = "Wide skyscraper (160 x 600)", 
                Size = new Size(160, 600) };
            this.HalfPageAd = new Format() { 
                FormatType = Format.FormatTypes.Portrait, 
                DisplayName = "Half page ad (300 x 600)", 
                Size = new Size(300, 600) };
            this.Rect = new Format() { 
                FormatType = Format.FormatTypes.Square, 
                DisplayName = "Rect (180 x 150)", 
                Size = new Size(180, 150) };
            this.SquareButton = new Format() { 
                FormatType = Format.FormatTypes.Square, 
                DisplayName = "Square button (125 x 125)", 
                Size = new Size(125, 125) };
            this.LargeRect = new Format() { 
                FormatType = Format.FormatTypes.Square, 
                DisplayName = "Large rect (336 x 280)", 
                Size = new Size(336, 280) };
            this.SuperBanner = new Format() { 
                FormatType = Format.FormatTypes.Landscape, 
                DisplayName = "Super banner (728 x 90)", 
                Size = new Size(728, 90) };
            this.SuperBannerExp = new Format() { 
                FormatType = Format.FormatTypes.Landscape, 
                DisplayName = "Super banner expanded (728 x 300)", 
                Size = new Size(728, 300) };
            this.FullBanner = new Format() { 
                FormatType = Format.FormatTypes.Landscape, 
                DisplayName = "Full banner (468 x 60)", 
                Size = new Size(468, 60) };
            this.HalfBanner = new Format() { 
                FormatType = Format.FormatTypes.Landscape, 
                DisplayName = "Half banner (234 x 60)", 
                Size = new Size(234, 60) };

            // Added grouped by FormatType rather than in creation order: three Portrait, then
            // three Square, then four Landscape.
            this.AllFormats = new ObservableCollection<Format>();
            this.AllFormats.Add(HalfPageAd);
            this.AllFormats.Add(Skyscraper);
            this.AllFormats.Add(WideSkyscraper);
            this.AllFormats.Add(Rect);
            this.AllFormats.Add(SquareButton);
            this.AllFormats.Add(LargeRect);
            this.AllFormats.Add(FullBanner);
            this.AllFormats.Add(HalfBanner);
            this.AllFormats.Add(SuperBannerExp);
            this.AllFormats.Add(SuperBanner);

            // Runs the setter before any listener can subscribe, so IsLandscape starts true (336 >
            // 280) and IsSquare starts false.
            this.SelectedFormat = this.LargeRect;

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each named format is also in AllFormats; these properties give direct access, as the
        /// constructor's use of LargeRect for the default shows.
        /// </summary>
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

        Format selectedFormat;
        public Format SelectedFormat 
        {
            get { return selectedFormat; }
            set
            {
                if (selectedFormat == value) return;
                selectedFormat = value;
                // A null selection leaves IsLandscape and IsSquare at their previous values. The
                // flags come from Size alone: Square button (125 x 125) gives IsSquare true and
                // IsLandscape false, Skyscraper (120 x 600) gives both false, and Rect (180 x 150)
                // gives IsLandscape true even though its FormatType is Square.
                if (selectedFormat != null)
                {
                    this.IsLandscape = selectedFormat.Size.Width > selectedFormat.Size.Height;
                    this.IsSquare = selectedFormat.Size.Width == selectedFormat.Size.Height;
                }
                // Raised after the flags are set, so a listener to SelectedFormat already sees
                // matching IsLandscape and IsSquare values.
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("SelectedFormat"));
            }
        }

        bool isLandscape;
        /// <summary>
        /// true if size of selected format is landscape
        /// </summary>
        public bool IsLandscape
        {
            get { return isLandscape; }
            set
            {
                if (isLandscape == value) return;
                isLandscape = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsLandscape"));
            }
        }

        bool isSquare;
        /// <summary>
        /// true if size of selected format is square
        /// </summary>
        public bool IsSquare
        {
            get { return isSquare; }
            set
            {
                if (isSquare == value) return;
                isSquare = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsSquare"));
            }
        }

    }
}
