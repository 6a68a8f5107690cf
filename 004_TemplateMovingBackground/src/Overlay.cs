/*
 * Holds the editable text properties of one overlay: link, font, size, colour, text, display time
 * and a selection flag. Each setter compares the new value with the stored one and returns early
 * when they are equal, so bindings see one PropertyChanged per real change and repeated
 * assignments raise nothing. Slide.SelectedOverlay sets IsSelected. DiskModel.DOverlay copies
 * every other property to and from JSON, so a loaded overlay starts unselected.
 */
using System.ComponentModel;

namespace TemplateMovingBackground
{
    /// <summary>
    /// A text shown over a slide for DisplayDuration seconds, one after another. Every setter raises
    /// PropertyChanged only on a real change.
    /// </summary>
    public class Overlay : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string klickURL;
        private string font;
        private double fontSize;
        private string text;
        private string foreColor;
        private int displayDuration;
        private bool isSelected;

        /// <summary>
        /// The defaults go through the setters, but no handler can be attached yet, so no event
        /// fires. DoAddOverlay starts from these values (10-point Arial, three seconds) unless it
        /// copies a selected overlay's style over them.
        /// </summary>
        public Overlay()
        {
            // "#AARRGGBB"; opaque white text.
            this.ForeColor = "#ffffffff";
            this.Font = "Arial";
            this.FontSize = 10;
            this.DisplayDuration = 3;
        }

        public string KlickURL
        {
            get { return this.klickURL; }
            set
            {
                if (this.klickURL == value) return;
                this.klickURL = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("KlickURL"));
            }
        }

        public string Font
        {
            get { return this.font; }
            set
            {
                if (this.font == value) return;
                this.font = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Font"));
            }
        }

        public double FontSize
        {
            get { return this.fontSize; }
            set
            {
                // This is an exact double comparison: 10 and 10.0 are equal, but any tiny
                // difference coming from a binding raises the event.
                if (this.fontSize == value) return;
                this.fontSize = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("FontSize"));
            }
        }

        public string Text
        {
            get { return this.text; }
            set
            {
                if (this.text == value) return;
                this.text = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Text"));
            }
        }

        public string ForeColor
        {
            get { return this.foreColor; }
            set
            {
                if (this.foreColor == value) return;
                this.foreColor = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("ForeColor"));
            }
        }

        /// <summary>
        /// Display time in seconds; the slide lasts as long as its texts together.
        /// </summary>
        public int DisplayDuration
        {
            get { return this.displayDuration; }
            set
            {
                if (this.displayDuration == value) return;
                this.displayDuration = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("DisplayDuration"));
            }
        }

        /// <summary>
        /// DiskModel does not save this flag. Slide.SelectedOverlay sets it true only for the
        /// chosen overlay.
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected == value) return;
                this.isSelected = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
    }
}
