/*
 * Holds the slide show being edited: the background and floating image URIs, the floating image's
 * pixel size, a click URL, the overlay list and the selected overlay. Each setter stores only a
 * changed value and then raises PropertyChanged. Setting FloatingImage to a non-null URI also
 * reads that image's pixel size through ImageHelper. Setting SelectedOverlay marks that overlay as
 * selected and clears the flag on all the others.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using A5Model.Helper;
using A5Model.Properties;
using System.Windows;

namespace TemplateFloatingImage
{
    public class SlideShow : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public SlideShow()
        {
            // Starts with an empty collection, so Overlays is not null unless a caller assigns
            // null.
            this.Overlays = new ObservableCollection<Overlay>();
        }


        #region Properties

        private Uri backgroundImage;
        public Uri BackgroundImage
        {
            get { return backgroundImage; }
            set
            {
                if (backgroundImage == value)
                    return;
                backgroundImage = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("BackgroundImage"));
            }
        }

        private Uri floatingImage;
        public Uri FloatingImage
        {
            get { return floatingImage; }
            set
            {
                if (floatingImage == value)
                    return;
                floatingImage = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("FloatingImage"));
                // The FloatingImage event fires before the pixel size is updated, so a listener
                // reacting to it still sees the old ImagePixelSize. Setting the image to null
                // leaves ImagePixelSize at the previous image's size.
                if (floatingImage != null)
                    ImagePixelSize = ImageHelper.GetImagePixelSize(floatingImage.OriginalString);
            }
        }

        private Size imagePixelSize;
        public Size ImagePixelSize
        {
            get { return imagePixelSize; }
            set
            {
                if (imagePixelSize == value)
                    return;
                imagePixelSize = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ImagePixelSize"));
            }
        }

        ObservableCollection<Overlay> overlays;
        public ObservableCollection<Overlay> Overlays
        {
            get { return overlays; }
            set
            {
                // Replacing the collection raises only this property's event; SelectedOverlay is
                // not reset and may point to an overlay that is no longer in the list.
                if (overlays == value)
                    return;
                overlays = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Overlays"));
            }
        }
        
        private Overlay selectedOverlay;
        public Overlay SelectedOverlay
        {
            get
            {
                return selectedOverlay;
            }
            set
            {
                if (selectedOverlay == value)
                    return;
                
                selectedOverlay = value;

                // Compares each overlay by reference with the new value. With null, or with an
                // overlay that is not in the list, every overlay ends up with IsSelected false.
                foreach(var o in Overlays)
                {
                    o.IsSelected = o == value;
                }

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedOverlay"));
            }
        }

        #endregion


        #region Properties
        String klickURL;
        public String KlickURL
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

        #endregion
    }
}
