/*
 * Holds the slide show settings: background and leaf images, leaf count, fall duration, click
 * link, and the overlay collection with its current selection. Each setter skips equal values and
 * raises PropertyChanged for bindings. Selecting an overlay also rewrites the IsSelected flag of
 * every overlay in the collection, so that only the chosen one is marked.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.ComponentModel;

namespace TemplateBackgroundEffect
{
    public class SlideShow : INotifyPropertyChanged
    {
        Uri backgroundImage;
        public Uri BackgroundImage
        {
            get { return backgroundImage; }
            set
            {
                if (backgroundImage == value) return;
                backgroundImage = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("BackgroundImage"));
            }
        }

        int leafCount;
        public int LeafCount
        {
            get { return leafCount; }
            set
            {
                if (leafCount == value) return;
                leafCount = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("LeafCount"));
            }
        }

        Uri leafImage;
        public Uri LeafImage
        {
            get { return leafImage; }
            set
            {
                if (leafImage == value) return;
                leafImage = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("LeafImage"));
            }
        }

        double fallDuration;
        public double FallDuration
        {
            get { return fallDuration; }
            set
            {
                if (fallDuration == value) return;
                fallDuration = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("FallDuration"));
            }
        }

        ObservableCollection<Overlay> overlays;

        public ObservableCollection<Overlay> Overlays
        {
            get { return overlays; }
            set
            {
                // Replacing the collection leaves SelectedOverlay as it was, so it may point to an
                // overlay that is no longer in the list.
                if (overlays == value) return;
                overlays = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Overlays"));
            }
        }

        Overlay selectedOverlay;
        public Overlay SelectedOverlay
        {
            get { return selectedOverlay; }
            set
            {
                if (selectedOverlay == value) return;
                // The field is set before the loop, and the loop reads Overlays, so the collection
                // must be non-null whenever a selection is made.
                selectedOverlay = value;

                foreach (Overlay ol in Overlays)
                {
                    // Marks only the overlay equal to the new value; if the value is null or not
                    // in the collection, every overlay ends up unselected.
                    ol.IsSelected = (ol == value);
                }

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedOverlay"));
            }
        }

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

        /// <summary>
        /// Overlays starts as an empty collection, so SelectedOverlay can be set straight away. A
        /// new show defaults to 20 leaves and a fall duration of 10, while the images, the link and
        /// the selection start null.
        /// </summary>
        public SlideShow()
        {
            Overlays = new ObservableCollection<Overlay>();
            LeafCount = 20;
            FallDuration = 10;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
