/*
 * Describes one banner size the user can pick: its Size, an orientation category and an English
 * display name. FormatTypeName turns the category into a resource string. DispNameTrans swaps the
 * known English names for translated strings from A5Model and falls back to the name itself.
 */
using System;
using System.ComponentModel;

namespace TemplateZoomRotate
{
    public class Format : INotifyPropertyChanged
    {

        /// <summary>
        /// Orientation categories used to group formats. FormatChooserViewModel assigns them by
        /// hand, independently of the actual width and height.
        /// </summary>
        public enum FormatTypes { Landscape, Square, Portrait }

        public event PropertyChangedEventHandler PropertyChanged;

        public FormatTypes FormatType { get; set; }

        public string FormatTypeName
        {
            get
            {
                switch (FormatType)
                {
                    case FormatTypes.Landscape:
                        return Properties.Resources.FormatLandscape;
                    case FormatTypes.Square:
                        return Properties.Resources.FormatSquare;
                    case FormatTypes.Portrait:
                        return Properties.Resources.FormatPortrait;
                    default:
                        // Reached only for a value outside the three named members, such as one
                        // cast from an integer.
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
                // Matches on the exact DisplayName strings that FormatChooserViewModel assigns. If
                // one of those strings changes without this switch changing too, the name is shown
                // untranslated instead of causing an error.
                switch(this.DisplayName)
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
                    // Any other name, including null, is returned unchanged.
                    default:
                        return DisplayName;
                }
            }
        }
    }
}
