/*
 * Holds one slide: its image URI, an optional link, its ordered overlays and which overlay is
 * selected. SlideShow.SelectedSlide drives IsSelected, and SelectedOverlay keeps the overlays'
 * IsSelected flags in step with itself. Setters raise PropertyChanged only when the value changes.
 * DiskModel.DSlide saves SourceFileName, KlickURL and the overlays, but neither selection.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace TemplateMovingBackground
{
    /// <summary>
    /// One image, panned behind its texts, with an optional link.
    /// </summary>
    public class Slide : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Uri sourceFileName;
        private bool isSelected;
        private ObservableCollection<Overlay> overlays;
        private Overlay selectedOverlay;
        private string klickURL;

        public Slide()
        {
            // The collection starts empty, so DSlide.ToSlide and DoAddOverlay can add to it
            // straight away.
            this.Overlays = new ObservableCollection<Overlay>();
        }

        public Uri SourceFileName
        {
            get { return this.sourceFileName; }
            set
            {
                // Uri's == compares by value, so the same path given as a new Uri raises no event.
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

        public ObservableCollection<Overlay> Overlays
        {
            get { return this.overlays; }
            set
            {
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
                // The field is set before the loop, so handlers reacting to IsSelected already
                // read the new SelectedOverlay. A value that is not in Overlays leaves every flag
                // false.
                this.selectedOverlay = value;
                // Only the chosen overlay keeps IsSelected, and null clears them all.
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
