/*
 * Holds the ordered slide list and the selected slide. Setting SelectedSlide marks only that
 * slide's IsSelected true, and null clears every flag. Both setters return early on an unchanged
 * value.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace TemplateMovingBackground
{
    /// <summary>
    /// The slides in show order; each becomes one scene.
    /// </summary>
    public class SlideShow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<Slide> slides;
        private Slide selectedSlide;

        public SlideShow()
        {
            this.Slides = new ObservableCollection<Slide>();
        }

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

        public Slide SelectedSlide
        {
            get { return this.selectedSlide; }
            set
            {
                if (this.selectedSlide == value) return;
                // The field is set before the loop, so IsSelected handlers already see the new
                // selection. A slide that is not in Slides leaves every flag false.
                this.selectedSlide = value;
                foreach (Slide slide in this.Slides)
                {
                    slide.IsSelected = slide == value;
                }
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("SelectedSlide"));
            }
        }
    }
}
