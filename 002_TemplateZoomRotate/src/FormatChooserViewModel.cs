/*
 * Builds the fixed catalogue of ten banner formats, exposes them in AllFormats for a chooser and
 * tracks the chosen one. Setting SelectedFormat also derives IsLandscape from the format's width
 * and height, and both properties raise PropertyChanged so bindings follow. DiskModel.Load looks
 * formats up here by size and assigns SelectedFormat; if two formats share a size, the first one
 * in AllFormats wins.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TemplateZoomRotate
{
    public class FormatChooserViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing field; it stays null until the constructor selects LargeRect.
        /// </summary>
        private Format selectedFormat;
        /// <summary>
        /// Kept as named properties so code can reach a specific format, as the constructor does
        /// with LargeRect.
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

        public FormatChooserViewModel()
        {
            Skyscraper = new Format() { FormatType = Format.FormatTypes.Portrait, 
                DisplayName = "Skyscraper (120 x 600)", Size = new Size(120, 600) };
            WideSkyscraper = new Format() { FormatType = Format.FormatTypes.Portrait, 
                DisplayName = "Wide skyscraper (160 x 600)", Size = new Size(160, 600) };
            HalfPageAd = new Format() { FormatType = Format.FormatTypes.Portrait, 
                DisplayName = "Half page ad (300 x 600)", Size = new Size(300, 600) };

            // The category is set by hand: Rect (180 x 150) and LargeRect (336 x 280) are in
            // Square yet are wider than tall, so IsLandscape comes out true for them.
            Rect = new Format() { FormatType = Format.FormatTypes.Square, 
                DisplayName = "Rect (180 x 150)", Size = new Size(180, 150) };
            SquareButton = new Format() { FormatType = Format.FormatTypes.Square, 
                DisplayName = "Square button (125 x 125)", Size = new Size(125, 125) };
            LargeRect = new Format() { FormatType = Format.FormatTypes.Square, 
                DisplayName = "Large rect (336 x 280)", Size = new Size(336, 280) };

            SuperBanner = new Format() { FormatType = Format.FormatTypes.Landscape, 
                DisplayName = "Super banner (728 x 90)", Size = new Size(728, 90) };
            SuperBannerExp = new Format() { FormatType = Format.FormatTypes.Landscape, 
                 DisplayName = "Super banner expanded (728 x 300)", Size = new Size(728, 300) };
            FullBanner = new Format() {FormatType= Format.FormatTypes.Landscape, 
                DisplayName="Full banner (468 x 60)", Size = new Size(468, 60) };
            HalfBanner = new Format() {FormatType = Format.FormatTypes.Landscape, 
                DisplayName="Half banner (234 x 60)", Size = new Size(234, 60) };

            // The add order here, not the construction order above, is the order of AllFormats:
            // the portrait sizes, then the two rects and the button, then the landscape ones.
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

          
            // Set through the property, not the field, so IsLandscape is computed: 336 > 280 gives
            // true. No handler can be attached yet, so no event reaches anyone.
            SelectedFormat = LargeRect;
        }

        public Format SelectedFormat
        {
            get
            {
                return selectedFormat;
            }
            set
            {
                // This is a reference comparison, because Format does not override equality; only
                // the very same instance counts as unchanged.
                if (this.selectedFormat == value) return;
                this.selectedFormat = value;

                // Landscape means strictly wider than tall, so 125 x 125 gives false. A null
                // selection leaves IsLandscape at its previous value.
                if (this.selectedFormat != null) this.IsLandscape =
                    this.selectedFormat.Size.Width > this.selectedFormat.Size.Height;

                
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedFormat"));
            }
        }

        private bool isLandscape;

        public bool IsLandscape
        {
            get 
            {
                return this.isLandscape;
            }
            set
            {
                if (this.isLandscape == value) return;

                this.isLandscape = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("IsLandscape"));
            }
        }
    }
}
