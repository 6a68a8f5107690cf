/*
 * Observable model of one slide: display duration, transition name, selection flag and an
 * ObservableCollection of Overlay objects. SelectedOverlay holds the chosen overlay and keeps
 * every overlay's IsSelected flag in line with it. DiskModel.DSlide copies these values to and
 * from disk.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace TemplateOverlays
{
    /// <summary>
    /// Defines one slide of a slideShow
    /// </summary>
    public class Slide : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Slide()
        {
            // The default display time is 20 tenths of a second (2 s), following DisplayDuration's
            // unit.
            this.DisplayDuration = 20;
            this.Overlays = new ObservableCollection<Overlay>();
            this.Overlays.CollectionChanged += new NotifyCollectionChangedEventHandler(Overlays_CollectionChanged);
        }

        void Overlays_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        void ov_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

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

        /// <summary>
        /// in tenths of a second
        /// </summary>
        int displayDuration;
        public int DisplayDuration
        {
            get { return displayDuration; }
            set
            {
                if (displayDuration == value) return;
                displayDuration = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("DisplayDuration"));
            }
        }

        /// <summary>
        /// Holds a transition key string; Transitions.AllTransitions lists TransitionType values
        /// such as StripesHorz, but this setter accepts any string, including null.
        /// </summary>
        string transition;
        public string Transition
        {
            get { return transition; }
            set
            {
                if (transition == value) return;
                transition = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Transition"));
            }
        }



        ObservableCollection<Overlay> overlays;
        public ObservableCollection<Overlay> Overlays
        {
            get { return overlays; }
            set
            {
                // Compares by reference, so assigning the same collection object raises nothing.
                if (overlays == value) return;
                overlays = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Overlays"));
            }
        }

        Overlay selectedOverlay;
        public Overlay SelectedOverlay
        {
            get { return selectedOverlay; }
            set
            {
                // Returns before the loop when the same overlay is reassigned, so IsSelected flags
                // changed directly on overlays are not brought back in line in that case.
                if (selectedOverlay == value) return;
                selectedOverlay = value;

                // Walks every overlay, so exactly one ends up selected when value is in the
                // collection, and none when value is null or belongs to another slide. Example:
                // with overlays A, B and C and value B, A and C get IsSelected false and B gets
                // true.
                foreach (Overlay overVM in this.Overlays)
                {
                    if (value == overVM)
                    {
                        overVM.IsSelected = true;
                    }
                    else
                    {
                        overVM.IsSelected = false;
                    }
                }
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("SelectedOverlay"));
            }
        }
    }
}
