/*
 * Builds the ten fixed banner formats, lists them in AllFormats and tracks the chosen one. Setting
 * SelectedFormat also recomputes IsLandscape from the format's width and height and raises change
 * notifications for both properties. The constructor starts with Large rect (336 x 280) selected,
 * which makes IsLandscape true. DiskModel.Load picks a format from AllFormats by exact size and
 * assigns it here.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace TemplateFloatingImage
{
    public class FormatChooserViewModel : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Fields

        private Format selectedFormat = null;
        private bool isLandscape = false;

        #endregion
               
        #region Properties

        /// <summary>
        /// The named properties and AllFormats refer to the same Format objects, so a selection can
        /// be compared with them by reference.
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


        public Format SelectedFormat
        {
            get
            {
                return this.selectedFormat;
            }
            set
            {
                // This is a reference comparison: assigning the already selected Format does
                // nothing and raises no events.
                if (this.selectedFormat == value)
                    return;

                this.selectedFormat = value;
                // IsLandscape uses width greater than height, not FormatType. Rect (180 x 150) is
                // classed Square yet gives true, while SquareButton (125 x 125) gives false. With
                // null, IsLandscape keeps its previous value.
                if (selectedFormat != null)
                this.IsLandscape = selectedFormat.Size.Width > selectedFormat.Size.Height;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedFormat"));
                    // IsLandscape is announced here even if it did not change, so a listener may
                    // receive it twice for one selection.
                    PropertyChanged(this, new PropertyChangedEventArgs("IsLandscape"));
                }
                
                 
            }
        }

        /// <summary>
        /// Can also be set directly; doing so leaves SelectedFormat alone, so the two can disagree
        /// until the next selection.
        /// </summary>
        public bool IsLandscape
        {
            get
            {
                return isLandscape;
            }
            set
            {
                if (isLandscape == value)
                    return;
                isLandscape = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsLandscape"));
            }

        }


        #endregion
    
        #region Constructor

        public FormatChooserViewModel()
        {
            Skyscraper = new Format() { FormatType = Format.FormatTypes.Portrait, DisplayName = "Skyscraper (120 x 600)", Size = new Size(120, 600) };
            WideSkyscraper = new Format() { FormatType = Format.FormatTypes.Portrait, DisplayName = "Wide skyscraper (160 x 600)", Size = new Size(160, 600) };
            HalfPageAd = new Format() { FormatType = Format.FormatTypes.Portrait, DisplayName = "Half page ad (300 x 600)", Size = new Size(300, 600) };
            Rect = new Format() { FormatType = Format.FormatTypes.Square, DisplayName = "Rect (180 x 150)", Size = new Size(180, 150) };
            SquareButton = new Format() { FormatType = Format.FormatTypes.Square, DisplayName = "Square button (125 x 125)", Size = new Size(125, 125) };
            LargeRect = new Format() { FormatType = Format.FormatTypes.Square, DisplayName = "Large rect (336 x 280)", Size = new Size(336, 280) };
            SuperBanner = new Format() { FormatType = Format.FormatTypes.Landscape, DisplayName = "Super banner (728 x 90)", Size = new Size(728, 90) };
            SuperBannerExp = new Format() { FormatType = Format.FormatTypes.Landscape, DisplayName = "Super banner expanded (728 x 300)", Size = new Size(728, 300) };
            FullBanner = new Format() { FormatType = Format.FormatTypes.Landscape, DisplayName = "Full banner (468 x 60)", Size = new Size(468, 60) };
            HalfBanner = new Format() { FormatType = Format.FormatTypes.Landscape, DisplayName = "Half banner (234 x 60)", Size = new Size(234, 60) };

            // The collection lists the portrait formats first, then the square ones, then the
            // landscape banners, which is not the order in which they were built above.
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

            // Set through the property, so IsLandscape becomes true (336 > 280). PropertyChanged
            // has no subscribers yet, so no events fire.
            SelectedFormat = LargeRect;
            
        }
        #endregion
    }
}
