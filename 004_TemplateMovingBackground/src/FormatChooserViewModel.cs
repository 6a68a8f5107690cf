using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;

namespace TemplateMovingBackground
{
    public class FormatChooserViewModel : INotifyPropertyChanged
    {
        Format selectedFormat;
        public FormatChooserViewModel()
        {

            // Each DisplayName must match a case in Format.DispNameTrans character for character,
            // or it is shown untranslated.
            Skyscraper = new Format
            {
                FormatType = Format.FormatTypes.Portrait,
                DisplayName = "Skyscraper (120 x 600)",
                Size = new Size(120, 600)
            };
            WideSkyscraper = new Format { 
                FormatType = Format.FormatTypes.Portrait,
                DisplayName = "Wide skyscraper (160 x 600)",
                Size = new Size(160, 600) };
            HalfPageAd = new Format { 
                FormatType = Format.FormatTypes.Portrait,
                DisplayName = "Half page ad (300 x 600)", 
                Size = new Size(300, 600) };
            Rect = new Format { 
                FormatType = Format.FormatTypes.Square,
                DisplayName = "Rect (180 x 150)", 
                Size = new Size(180, 150) };
            SquareButton = new Format { 
                FormatType = Format.FormatTypes.Square,
                DisplayName = "Square button (125 x 125)", 
                Size = new Size(125, 125) };
            LargeRect = new Format
            {
                FormatType = Format.FormatTypes.Square,
                DisplayName = "Large rect (336 x 280)",
                Size = new Size(336, 280)
            };
            SuperBanner = new Format { 
                FormatType = Format.FormatTypes.Landscape,
                DisplayName = "Super banner (728 x 90)", 
                Size = new Size(728, 90) };
            SuperBannerExp = new Format
            {
                FormatType = Format.FormatTypes.Landscape,
                DisplayName = "Super banner expanded (728 x 300)",
                Size = new Size(728, 300)
            };
            FullBanner = new Format { 
                FormatType = Format.FormatTypes.Landscape,
                DisplayName = "Full banner (468 x 60)", 
                Size = new Size(468, 60) };
            HalfBanner = new Format { 
                FormatType = Format.FormatTypes.Landscape,
                DisplayName = "Half banner (234 x 60)", 
                Size = new Size(234, 60) };
            // The insertion order here is the order the list shows, not the order the formats were
            // created in.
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

            // Default selection. 336 > 280, so IsLandscape starts out true.
            SelectedFormat = LargeRect;
        }

        public event PropertyChangedEventHandler PropertyChanged;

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
            get { return selectedFormat; }
            set
            {
                // Reference comparison, so a different Format with the same size still counts as a
                // change.
                if (selectedFormat == value) return;
                selectedFormat = value;
                // IsLandscape depends only on Size, not FormatType: Rect (180 x 150) gives true
                // even though it is Square, and Square button (125 x 125) gives false. A null
                // selection leaves IsLandscape unchanged.
                if (selectedFormat != null)
                    IsLandscape = (selectedFormat.Size.Width > selectedFormat.Size.Height);
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedFormat"));
                    // Also raised when the value did not change, and a second time when the
                    // IsLandscape setter has already raised it, so listeners can get it twice.
                    PropertyChanged(this, new PropertyChangedEventArgs("IsLandscape"));
                }
            }
        }

        bool isLandscape;
        public bool IsLandscape
        {
            get
            {
                return isLandscape;
            }
            set
            {
                if (isLandscape == value) return;
                isLandscape = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsLandscape"));
            }
        }
    }
}
