/*
 * Holds the ordered slides of a show and which one is selected. It keeps each slide's IsSelected
 * flag and a position text in step with the selection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TemplateTransText
{
  public class SlideShow : INotifyPropertyChanged
  {
    public SlideShow()
    {
      Slides = new ObservableCollection<Slide>();
    }

    private ObservableCollection<Slide> slides;
    public ObservableCollection<Slide> Slides
    {
      get { return slides; }
      set 
      {
        if (slides == value)
          return;
        slides = value;
        NotifyPropertyChanged("Slides");
      }
    }

    private Slide selectedSlide;
    public Slide SelectedSlide
    {
      get { return selectedSlide; }
      set 
      {
        if (selectedSlide == value)
          return;
        selectedSlide = value;
        // Flags the chosen slide and clears the rest. CurrentSlideText is computed, so it is
        // announced here along with SelectedSlide.
        foreach (Slide sl in Slides)
        {
          sl.IsSelected = (sl == value);
        }

        NotifyPropertyChanged("SelectedSlide");
        NotifyPropertyChanged("CurrentSlideText");
      }
    }

    public String CurrentSlideText 
    { 
      get 
      {
        // IndexOf(SelectedSlide) + 1 is added as numbers before the string join, so the third of
        // five slides gives "3 / 5". A selected slide not in Slides gives "0 / 5".
        if (Slides == null || SelectedSlide == null)
          return "-";
        else
          return Slides.IndexOf(SelectedSlide) + 1 + " / " + Slides.Count;
      } 
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
