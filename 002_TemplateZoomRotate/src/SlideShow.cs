/*
 * Holds the ordered slides and the selected one. It marks the selection on each slide and
 * publishes a "current / total" text for display.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;


namespace TemplateZoomRotate
{
    public class SlideShow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public SlideShow()
        {
            this.Slides = new ObservableCollection<Slide>();
        }

        private ObservableCollection<Slide> slides;
       
        public ObservableCollection<Slide> Slides
        {
            get { return this.slides; }
            set
            {
                if (this.slides == value) return;
                this.slides = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Slides"));
            }
        }

        private Slide selectedSlide;

        public Slide SelectedSlide
        {
            get { return this.selectedSlide; }
            set
            {
                if (this.selectedSlide == value) return;
                this.selectedSlide = value;
                // Each slide is written, so only the new selection stays marked; this also
                // replaces any flags loaded from a file.
                foreach (Slide slide in this.Slides)
                {
                    slide.IsSelected = slide == value;
                }

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedSlide"));
                    // Raised as well because CurrentSlideText depends on the selection and has no
                    // setter of its own.
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentSlideText"));
                }
            }
        }

        public string CurrentSlideText
        {
            get
            {
                if (this.Slides == null || this.SelectedSlide == null)
                    return "-";

                // Uses a 1-based position, so the third of five slides gives "3 / 5". A selected
                // slide that is missing from Slides gives "0 / n".
                return (this.Slides.IndexOf(this.SelectedSlide) + 1) + " / " + this.Slides.Count();
            }
        }

        public void UpdateCurrentSlideText()
        {
            // Adding or removing slides raises nothing here, so callers use this method to refresh
            // the count shown.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("CurrentSlideText"));
        }

    }
}
