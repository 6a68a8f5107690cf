/*
 * Models one slide: a source file Uri, a display duration, a click link and an observable list of
 * overlays with one selected overlay. Choosing SelectedOverlay writes IsSelected on every overlay
 * so only the chosen one is marked. Each setter raises PropertyChanged only when the value really
 * changes.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace TemplateZoomRotate
{
    /// <summary>
    /// A slide has zero or more Overlays.
    /// </summary>
    public class Slide : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private System.Uri sourceFileName;
        private bool isSelected;
        private int displayDuration;
        private ObservableCollection<Overlay> overlays;
        private Overlay selectedOverlay;
        private string klickURL;

        public Slide()
        {
            this.Overlays = new ObservableCollection<Overlay>();
            // Assigned through the property, so the backing field moves from 0 to 5;
            // DiskModel.Load later overwrites it with the stored value.
            DisplayDuration = 5;
        }


        /// <summary>
        /// Refills the caller's collection with this slide's overlays whose Alignment equals the
        /// given key, keeping their order. A null key matches overlays that have no alignment. The
        /// target is cleared first, so it must not be Overlays itself.
        /// </summary>
        private void GetOverlays(ObservableCollection<Overlay> overlays, string alignment)
        {
            overlays.Clear();
            foreach (Overlay overlay in this.Overlays)
            {
                if (overlay.Alignment == alignment)
                    overlays.Add(overlay);
            }

        }

        public Uri SourceFileName
        {
            get { return this.sourceFileName; }
            set 
            {
                // Uri's == compares by value, so an equal address in a new Uri object raises
                // nothing.
                if (this.sourceFileName == value) return;
                this.sourceFileName = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("SourceFileName"));
            }
        }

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

        public ObservableCollection<Overlay> Overlays
        {
            get { return this.overlays; }
            set 
            {
                // Replacing the collection does not reset SelectedOverlay or touch any IsSelected
                // flags.
                if (this.overlays == value) return;
                this.overlays = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Overlays"));
            }
        }

        public Overlay SelectedOverlay
        {
            get { return this.selectedOverlay; }
            set
            {
                if (this.selectedOverlay == value) return;
                this.selectedOverlay = value;
                // Every overlay gets a write, so a null value, or an overlay from another slide,
                // clears all marks.
                foreach (Overlay overlay in this.Overlays)
                {
                    overlay.IsSelected = value == overlay;
                }

                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedOverlay"));
            }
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
    }
}
