/*
 * Observable model of one text or image overlay on a slide, for the editor's data binding. Every
 * setter compares the new value with its field and returns on equality; otherwise it stores the
 * value and raises PropertyChanged with the property's name. IsText and IsImage are kept opposite
 * by setting each other, and assigning a non-null ImageSource also fills ImagePixelSize through
 * ImageHelper. DiskModel.DOverlay copies these properties to and from disk one by one.
 */
using System;
using System.ComponentModel;
using System.Windows;
using A5Model.Helper;

namespace TemplateOverlays
{
    /// <summary>
    /// Defines an image or text overlay in a slide
    /// </summary>
    public class Overlay : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Overlay()
        {
            // Starts as a text overlay; because isImage is already false, the coupled IsImage
            // assignment inside the setter returns at once.
            this.IsText = true;
            // Opaque white in the #AARRGGBB form that ForeColor documents.
            this.ForeColor = "#ffffffff";
            this.Margin = new Thickness(5);
            // Two tenths of a second, in the unit documented on aniDurationIn.
            this.AniDurationIn = 2;
            this.Font = "Arial";
            this.FontSize = 10;

        }

        /// <summary>
        /// URL where the user gets redirected if he clicks on the clickThrough
        /// </summary>
        string klickURL;
        public string KlickURL
        {
            get { return klickURL; }
            set
            {
                if (klickURL == value) return;
                klickURL = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("KlickURL"));
            }
        }

        bool isText;
        public bool IsText
        {
            get { return isText; }
            set
            {
                // The equality check ends the mutual calls: setting IsText to true sets IsImage to
                // false, which sets IsText back to true, finds it unchanged and returns. Without
                // the check the two setters would recurse until the stack overflows.
                if (isText == value) return;
                isText = value;
                // The notification for IsImage is raised before the one for IsText, because this
                // nested call finishes first.
                this.IsImage = !value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsText"));
            }
        }

        bool isImage;
        public bool IsImage
        {
            get { return isImage; }
            set
            {
                if (isImage == value) return;
                isImage = value;
                this.IsText = !value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsImage"));
            }
        }



        Uri imageSource;
        public Uri ImageSource
        {
            get { return imageSource; }
            set
            {
                if (imageSource == value) return;
                imageSource = value;
                // Notifies before the pixel size is computed, so a listener to ImageSource may
                // still read the old ImagePixelSize.
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ImageSource"));

                // Setting the source to null leaves ImagePixelSize at its last value.
                if (imageSource != null)
                {
                    // Passes the text the Uri was built from to ImageHelper.
                    this.ImagePixelSize = ImageHelper.GetImagePixelSize(imageSource.OriginalString);
                }
            }
        }

        Size imagePixelSize;
        public Size ImagePixelSize
        {
            get { return imagePixelSize; }
            set
            {
                // Size equality compares Width and Height, so assigning an equal size raises
                // nothing.
                if (imagePixelSize == value) return;
                imagePixelSize = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ImagePixelSize"));
            }
        }


        /// <summary>
        /// the duration of the AfterEffect transition, in tenths of a second
        /// </summary>
        int aniDurationIn;
        public int AniDurationIn
        {
            get { return aniDurationIn; }
            set
            {
                if (aniDurationIn == value) return;
                aniDurationIn = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("AniDurationIn"));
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
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Font"));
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
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("FontSize"));
            }
        }

        Thickness margin;
        public Thickness Margin
        {
            get { return margin; }
            set
            {
                // Thickness equality compares all four sides, so a margin of 5 on every side, as
                // the constructor sets, counts as unchanged when assigned again.
                if (margin == value) return;
                margin = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Margin"));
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
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Text"));
            }
        }

        string foreColor;
        /// <summary>
        /// color in #AARRGGBB notation
        /// </summary>
        public string ForeColor
        {
            get { return foreColor; }
            set
            {
                if (foreColor == value) return;
                foreColor = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ForeColor"));
            }
        }

        /// <summary>
        /// field to bind the selection in the VisualEditor
        /// </summary>
        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

    }
}
