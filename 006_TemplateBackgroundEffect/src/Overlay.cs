/*
 * Holds one text overlay: its text, font, colors, margin, timings, click link and selection flag.
 * Each setter stores a value only when it differs from the current one and then raises
 * PropertyChanged with the property's name, so bindings refresh without repeated events.
 * BackColorResolved is derived from BackColor and HasBackground, and the setters of both announce
 * it. DiskModel.DOverlay copies the stored properties to and from the saved file.
 */
using System.ComponentModel;
using System.Windows;

namespace TemplateBackgroundEffect
{
    public class Overlay : INotifyPropertyChanged
    {
        string klickURL;
        public string KlickURL
        {
            get { return klickURL; }
            set
            {
                if (klickURL == value) return;
                klickURL = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("KlickURL"));
            }
        }

        int displayDuration;
        public int DisplayDuration
        {
            get { return displayDuration; }
            set
            {
                if (displayDuration == value) return;
                displayDuration = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("DisplayDuration"));
            }
        }

        int aniDurationIn;

        public int AniDurationIn
        {
            get { return aniDurationIn; }
            set
            {
                if (aniDurationIn == value) return;
                aniDurationIn = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AniDurationIn"));
            }
        }


        string font;
        public string Font
        {
            get { return font; }
            set
            {
                if (font == value) return;
                font = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Font"));
            }
        }

        double fontSize;
        public double FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize == value) return;
                fontSize = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("FontSize"));
            }
        }

        Thickness margin;
        public Thickness Margin
        {
            get { return margin; }
            set
            {
                // Thickness equality compares all four sides, so a margin that differs on any one
                // side counts as a change.
                if (margin == value) return;
                margin = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Margin"));
            }
        }

        string text;
        public string Text
        {
            get { return text; }
            set
            {
                if (text == value) return;
                text = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Text"));
            }
        }

        /// <summary>
        /// Colors are hex strings in alpha-red-green-blue order; the defaults are opaque white text
        /// on an opaque black background.
        /// </summary>
        string foreColor = "#ffffffff";
        string backColor = "#ff000000";

        public string ForeColor
        {
            get { return foreColor; }
            set
            {
                if (foreColor == value) return;
                foreColor = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ForeColor"));
            }
        }
        /// <summary>
        /// Read-only display value: the stored back color while a background is on, otherwise fully
        /// transparent black with alpha 00. Turning HasBackground off keeps BackColor, so turning
        /// it back on restores the earlier color.
        /// </summary>
        public string BackColorResolved
        {
            get
            {
                if (hasBackground)
                    return backColor;
                else
                    return "#00000000";
            }
        }
        public string BackColor
        {
            get { return backColor; }
            set
            {
                if (backColor == value) return;
                backColor = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("BackColor"));
                    // BackColorResolved has no setter, so its change is announced from each setter
                    // it depends on.
                    PropertyChanged(this, new PropertyChangedEventArgs("BackColorResolved"));
                }
            }
        }

        /// <summary>
        /// Starts true, so a new overlay shows its background until this is turned off.
        /// </summary>
        bool hasBackground = true;
        public bool HasBackground
        {
            get { return hasBackground; }
            set
            {
                if (hasBackground == value) return;
                hasBackground = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("HasBackground"));
                    PropertyChanged(this, new PropertyChangedEventArgs("BackColorResolved"));
                }
            }
        }

        /// <summary>
        /// SlideShow.SelectedOverlay sets this to true on the selected overlay and to false on
        /// every other overlay in its collection.
        /// </summary>
        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
        /// <summary>
        /// Defaults go through the setters, but no handler can be attached during construction, so
        /// no events fire. A new overlay has a uniform margin of 5, DisplayDuration 3,
        /// AniDurationIn 10 and Arial at size 10, with no text and no link.
        /// </summary>
        public Overlay()
        {
            Margin = new Thickness(5);
            DisplayDuration = 3;
            AniDurationIn = 10;
            Font = "Arial";
            FontSize = 10;
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
