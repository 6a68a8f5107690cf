/*
 * Holds the settings of one text overlay: text, font, size, colours, margin, click URL, two
 * durations and a selection flag. Each setter stores a new value only if it differs, then raises
 * PropertyChanged with the property's name. BackColorResolved is computed, not stored: it gives
 * BackColor when HasBackground is set and a fully transparent colour otherwise. Both of those
 * setters therefore also announce BackColorResolved. SlideShow sets IsSelected on every overlay
 * whenever its selection changes.
 */
using System.ComponentModel;
using System.Windows;

namespace TemplateFloatingImage
{
    public class Overlay : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// The defaults give white text on a black background, a margin of 5 on all sides, and
        /// Arial at size 10. The values pass through the setters, but with no subscribers yet no
        /// events fire.
        /// </summary>
        public Overlay()
        {
            this.ForeColor = "#ffffffff";
            this.BackColor = "#ff000000";
            this.HasBackground = true;
            this.Margin = new Thickness(5);
            this.DisplayDuration = 3;
            this.AniDurationIn = 10;
            this.Font = "Arial";
            this.FontSize = 10;
        }

        #region Properties

        private string klickURL;
        public string KlickURL
        {
            get { return klickURL; }
            set
            {
                if (klickURL == value)
                    return;
                klickURL = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("KlickURL"));
            }
        }

        /// <summary>
        /// DisplayDuration and AniDurationIn are whole numbers with defaults of 3 and 10; the
        /// setters accept any int, including zero or negative values.
        /// </summary>
        private int displayDuration;
        public int DisplayDuration
        {
            get { return displayDuration; }
            set
            {
                if (displayDuration == value)
                    return;
                displayDuration = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("DisplayDuration"));
            }
        }

        private int aniDurationIn;
        public int AniDurationIn
        {
            get { return aniDurationIn; }
            set
            {
                if (aniDurationIn == value)
                    return;
                aniDurationIn = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AniDurationIn"));
            }
        }

        private string font;
        public string Font
        {
            get { return font; }
            set
            {
                // Strings compare by value, so assigning an equal string raises no event.
                if (font == value)
                    return;
                font = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Font"));
            }
        }

        private double fontSize;
        public double FontSize
        {
            get { return fontSize; }
            set
            {
                // Uses exact double equality, so any fractional difference counts as a change and
                // raises the event.
                if (fontSize == value)
                    return;
                fontSize = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("FontSize"));
            }
        }

        private Thickness margin;
        public Thickness Margin
        {
            get { return margin; }
            set
            {
                // Thickness compares all four sides, so changing just one side still raises the
                // event.
                if (margin == value)
                    return;
                margin = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Margin"));
            }
        }

        private string text;
        public string Text
        {
            get { return text; }
            set
            {
                if (text == value)
                    return;
                text = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Text"));
            }
        }

        /// <summary>
        /// Colours are strings in #AARRGGBB form, as the defaults show; the setter does not check
        /// that form.
        /// </summary>
        private string foreColor;
        public string ForeColor
        {
            get { return foreColor; }
            set
            {
                if (foreColor == value)
                    return;
                foreColor = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ForeColor"));
            }
        }

        /// <summary>
        /// Example: with BackColor "#ff000000" and HasBackground false this returns "#00000000",
        /// whose alpha of 00 makes it transparent; once HasBackground becomes true it returns
        /// "#ff000000".
        /// </summary>
        public string BackColorResolved
        {
            get 
            { 
                if (hasBackground)
                    return BackColor;
                else
                    return "#00000000";
            }
        }

        private string backColor;
        public string BackColor
        {
            get { return backColor; }
            set
            {
                if (backColor == value)
                    return;
                backColor = value;
                if (PropertyChanged != null){
                    PropertyChanged(this, new PropertyChangedEventArgs("BackColor"));
                    // BackColorResolved is announced alongside BackColor even when HasBackground
                    // is false and the resolved value did not change.
                    PropertyChanged(this, new PropertyChangedEventArgs("BackColorResolved"));
                }
            }
        }
        
        private bool hasBackground;
        public bool HasBackground
        {
            get 
            { 
                return hasBackground; 
            }
            set 
            { 
                if (hasBackground == value) 
                    return;
                hasBackground = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("HasBackground"));
                    PropertyChanged(this, new PropertyChangedEventArgs("BackColorResolved"));
                }
            }
        }

        private bool isSelected;
        /// <summary>
        /// SlideShow.SelectedOverlay sets this flag on every overlay; setting it directly does not
        /// change SlideShow's selection.
        /// </summary>
        public bool IsSelected 
        {
            get
            {
                return isSelected;
            }
            set 
            { 
                if (isSelected == value)
                    return;
                isSelected = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        #endregion

    }
}
