/*
 * Holds the editable state of one text overlay: text, font, size, colours, an alignment key, a
 * click link and a selection flag. Each setter returns early when the new value equals the old
 * one; otherwise it raises PropertyChanged with the property's name. Slide.SelectedOverlay drives
 * IsSelected, and DiskModel copies all eight properties to and from its file form.
 */
using System.ComponentModel;
using System.Windows;


namespace TemplateZoomRotate
{
    public class Overlay : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string klickURL;
        private string alignment;
        private string font;
        private double fontSize;
        private string text;
        private string backColor;
        private string foreColor;
        private bool isSelected;

        /// <summary>
        /// Colours are strings in #AARRGGBB form; the defaults here are opaque white text on opaque
        /// black. Alignment, Text and KlickURL start null.
        /// </summary>
        public Overlay()
        {
            this.ForeColor = "#ffffffff";
            this.BackColor = "#ff000000";
            this.Font = "Arial";
            // These go through the properties, which raise PropertyChanged, but no handler can be
            // attached during construction.
            this.FontSize = 10;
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

        public string Alignment 
        { 
            get { return this.alignment; }
            set 
            {
                // String == compares content, so assigning an equal string does nothing and raises
                // no event.
                if (this.alignment == value) return;

                this.alignment = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Alignment"));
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
                // This is an exact comparison. NaN never equals itself, so assigning NaN raises an
                // event every time.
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

        public string BackColor
        {
            get { return this.backColor; }
            set
            {
                if (this.backColor == value) return;

                this.backColor = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("BackColor"));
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

        public bool IsSelected
        { 
            get { return this.isSelected; }
            set
            {
                // Normally set by Slide.SelectedOverlay, which marks only the chosen overlay.
                // Setting this directly does not update that property.
                if (this.isSelected == value) return;
                this.isSelected = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

    }
}
