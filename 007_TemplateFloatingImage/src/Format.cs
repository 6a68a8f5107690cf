/*
 * Describes one banner size: a pixel Size, a shape category and an English display name.
 * FormatTypeName turns the category into a localized label from the project resources.
 * DispNameTrans maps each known English display name to a localized string from A5Model and passes
 * any other name through unchanged. All properties here are plain auto-properties, so changing
 * them never raises PropertyChanged.
 */
using System;
using System.Windows;
using System.ComponentModel;



namespace TemplateFloatingImage
{
    public class Format :  INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// The category is assigned by hand for each format in FormatChooserViewModel and is not
        /// derived from Size; Rect (180 x 150), for instance, is classed as Square.
        /// </summary>
        public enum FormatTypes { Landscape, Square, Portrait }
        
        public FormatTypes FormatType { get; set; }

        public String FormatTypeName
        {
            get
            {
                // The empty-string default is reached only for an enum value outside the three
                // named members.
                switch (FormatType)
                {
                    case FormatTypes.Landscape:
                       return TemplateFloatingImage.Properties.Resources.FormatLandscape;
                    case FormatTypes.Square:
                      return  TemplateFloatingImage.Properties.Resources.FormatSquare;
                    case FormatTypes.Portrait:
                     return  TemplateFloatingImage.Properties.Resources.FormatPortrait;
                    default:
                     return "";
                }
            }
        }

        /// <summary>
        /// The display name, e.g. "Large rect (336 x 280)"
        /// </summary>
        public string DisplayName { get; set; }

        public Size Size { get; set; }

        public string DispNameTrans
        {
            get
            {
                // Matching uses the exact English text, spaces and case included, so a format
                // whose name changes in FormatChooserViewModel falls through to the untranslated
                // DisplayName. For example, "Large rect (336 x 280)" maps to
                // BANNER_SIZE_Large_rect.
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



        #endregion
    }
}
