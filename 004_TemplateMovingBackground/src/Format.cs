using System;
using System.ComponentModel;
using System.Windows;

namespace TemplateMovingBackground
{
    /// <summary>
    /// One selectable banner size together with its orientation category.
    /// </summary>
    public class Format : INotifyPropertyChanged
    {
        public enum FormatTypes { Landscape, Square, Portrait }

        public event PropertyChangedEventHandler PropertyChanged;

        public FormatTypes FormatType { get; set; }
        public string FormatTypeName
        {
            get
            {
                // Values outside the enum give an empty name.
                switch (FormatType)
                {
                    case FormatTypes.Landscape:
                        return Properties.Resources.FormatLandscape;
                    case FormatTypes.Square:
                        return Properties.Resources.FormatSquare;
                    case FormatTypes.Portrait:
                        return Properties.Resources.FormatPortrait;
                    default:
                        return "";
                }
            }
        }
        public string DisplayName { get; set; }
        public Size Size { get; set; }

        /// <summary>
        /// Maps the English DisplayName to a localized string by exact text. A DisplayName changed
        /// in FormatChooserViewModel without a matching case here falls through and shows the
        /// English name unchanged.
        /// </summary>
        public string DispNameTrans
        {
            get
            {
                switch (DisplayName)
                {
                    case "Skyscraper (120 x 600)":
                        return A5Model.Properties.Strings.BANNER_SIZE_Skyscraper;
                    case "Wide skyscraper (160 x 600)":
                        return A5Model.Properties.Strings.BANNER_SIZE_Wide_skyscraper;
                    case "Half page ad (300 x 600)":
                        return A5Model.Properties.Strings.BANNER_SIZE_Half_page_ad;
                    case "Rect (180 x 150)":
                        return A5Model.Properties.Strings.BANNER_SIZE_Rect;
                    case "Square button (125 x 125)":
                        return A5Model.Properties.Strings.BANNER_SIZE_Square_button;
                    case "Large rect (336 x 280)":
                        return A5Model.Properties.Strings.BANNER_SIZE_Large_rect;
                    case "Super banner (728 x 90)":
                        return A5Model.Properties.Strings.BANNER_SIZE_Super_banner;
                    case "Super banner expanded (728 x 300)":
                        return A5Model.Properties.Strings.BANNER_SIZE_Super_banner_expanded;
                    case "Full banner (468 x 60)":
                        return A5Model.Properties.Strings.BANNER_SIZE_Full_banne;
                    case "Half banner (234 x 60)":
                        return A5Model.Properties.Strings.BANNER_SIZE_Half_banner;
                    default:
                        return DisplayName;
                }
            }
        }
    }
}
