/*
 * Observable model of a whole slide show: its slides, the selected slide, the source file Uri and
 * a show-wide click URL. CurrentSlideText is computed on read and has no field, so each change
 * that can alter it (the Slides property, its contents or the selection) raises a PropertyChanged
 * for it explicitly. DiskModel reads and fills these members when saving and loading.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Specialized;

namespace TemplateOverlays
{
    /// <summary>
    /// Viewmodel representing a SlideShow
    /// </summary>
    public class SlideShow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public SlideShow()
        {
            this.Slides = new ObservableCollection<Slide>();
            this.Slides.CollectionChanged += new NotifyCollectionChangedEventHandler(Slides_CollectionChanged);
        }

        void Slides_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // if the collection changed, the display text of the current selected page may have changed (x of y pages)
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("CurrentSlideText"));
            }
        }

        Uri sourceFileName;
        public Uri SourceFileName
        {
            get { return sourceFileName; }
            set
            {
                if (sourceFileName == value) return;
                sourceFileName = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("SourceFileName"));
            }
        }


        ObservableCollection<Slide> slides;
        public ObservableCollection<Slide> Slides
        {
            get { return slides; }
            set
            {
                if (slides == value) return;
                slides = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Slides"));
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentSlideText"));
                }
            }
        }

        Slide selectedSlide;
        public Slide SelectedSlide
        {
            get { return selectedSlide; }
            set
            {
                if (selectedSlide == value) return;
                selectedSlide = value;

                // Sets IsSelected on every slide so that only the chosen one is true; a null value
                // or a slide outside Slides clears them all.
                foreach (Slide vm in this.Slides)
                {
                    if (value == vm)
                    {
                        vm.IsSelected = true;
                    }
                    else
                    {
                        vm.IsSelected = false;
                    }
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedSlide"));
                    // Raised after SelectedSlide, so readers recomputing the position text see the
                    // new selection.
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentSlideText"));
                } 
            }
        }

        /// <summary>
        /// shows eg "2 / 7", the number of the current slide and the overall number of slides
        /// </summary>
        public string CurrentSlideText
        {
            get
            {
                // Example: with 7 slides and the third selected, IndexOf gives 2 and the text is
                // "3 / 7"; a selected slide no longer in Slides gives -1 and so "0 / 7".
                if (this.Slides == null || this.SelectedSlide == null) return "-";
                return (this.Slides.IndexOf(this.SelectedSlide) + 1) + " / " + this.Slides.Count;
            }
        }

        string klickURL;
        /// <summary>
        /// The show-wide click target, saved and loaded by DiskModel alongside the KlickURL values
        /// of the individual overlays.
        /// </summary>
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

    }

}
