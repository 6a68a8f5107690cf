/*
 * Describes one banner size offered by the format chooser: a pixel Size, a FormatType category and
 * an English DisplayName. FormatTypeName turns the category into a localized label from the
 * TemplateOverlays Resources. DispNameTrans swaps a known English name for its localized string
 * from A5Model's Strings.
 */
using System;
using System.ComponentModel;
using A5Model.Properties;
using TemplateOverlays.Properties;

namespace TemplateOverlays
{
    public class Format : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public enum FormatTypes
        {
            Landscape,
            Square,
            Portrait
        }
        /// <summary>
        /// Set independently of Size; FormatChooserViewModel computes IsLandscape and IsSquare from
        /// Size instead.
        /// </summary>
        public FormatTypes FormatType { get; set; }

        public string FormatTypeName
        {
            get
            {
                // Returns an empty string for any value outside the three enum members, such as
                // one cast from an int.
                switch (this.FormatType)
                {
                    case FormatTypes.Landscape:
                        return Resources.FormatLandscape;
                    case FormatTypes.Square:
                        return Resources.FormatSquare;
                    case FormatTypes.Portrait:
                        return Resources.FormatPortrait;
                    default:
                        return "";
                }
            }
        }


        public string DisplayName { get; set; }
        public System.Windows.Size Size { get; set; }

        public string DispNameTrans
        {
            get
            {
                // The cases must match the DisplayName strings assigned in FormatChooserViewModel
                // character for character; a name with no matching case falls through to the
                // default branch and is shown untranslated.
                switch (this.DisplayName)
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
                        return this.DisplayName;
                }
            }
        }

    }
}
