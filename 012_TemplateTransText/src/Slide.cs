/*
 * One slide of the show. It owns the full Overlays collection and nine derived collections, each
 * holding the overlays of one alignment, plus duration, transition, source file, click link and
 * selection state. Any add or remove in Overlays, and any Alignment change on a held overlay,
 * rebuilds all nine groups from Overlays; here the groups change only through that rebuild.
 * SelectedOverlay keeps each overlay's IsSelected flag in step.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace TemplateTransText
{
  public class Slide : INotifyPropertyChanged
  {
    #region constructor
    public Slide()
    {
      Overlays = new ObservableCollection<Overlay>();
      Overlays.CollectionChanged += Overlays_CollectionChanged;
      LeftTopOverlays = new ObservableCollection<Overlay>();
      LeftMiddleOverlays = new ObservableCollection<Overlay>();
      LeftBottomOverlays = new ObservableCollection<Overlay>();
      CenterTopOverlays = new ObservableCollection<Overlay>();
      CenterMiddleOverlays = new ObservableCollection<Overlay>();
      CenterBottomOverlays = new ObservableCollection<Overlay>();
      RightTopOverlays = new ObservableCollection<Overlay>();
      RightMiddleOverlays = new ObservableCollection<Overlay>();
      RightBottomOverlays = new ObservableCollection<Overlay>();
      // Default display duration, and the "Slide" transition key, which matches an entry in
      // Transitions.
      DisplayDuration = 10;
      Transition = "Slide";

    }

    /// <summary>
    /// Regrouping runs first, on the collection's current contents, whatever the change was. Then
    /// added overlays are subscribed to and removed ones unsubscribed, so a removed overlay no
    /// longer triggers regrouping of this slide.
    /// </summary>
    void Overlays_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      GetOverlays(LeftTopOverlays, "LeftTop");
      GetOverlays(LeftMiddleOverlays, "LeftMiddle");
      GetOverlays(LeftBottomOverlays, "LeftBottom");
      GetOverlays(CenterTopOverlays, "CenterTop");
      GetOverlays(CenterMiddleOverlays, "CenterMiddle");
      GetOverlays(CenterBottomOverlays, "CenterBottom");
      GetOverlays(RightTopOverlays, "RightTop");
      GetOverlays(RightMiddleOverlays, "RightMiddle");
      GetOverlays(RightBottomOverlays, "RightBottom");

      if (e.NewItems != null)
      {
        foreach (Overlay ov in e.NewItems)
        {
          ov.PropertyChanged += ov_PropertyChanged;
        }
      }
      if (e.OldItems != null)
      {
        foreach (Overlay ov in e.OldItems)
        {
          ov.PropertyChanged -= ov_PropertyChanged;
        }
      }

    }

    void ov_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only Alignment matters: the groups hold the same overlay objects, so other property
      // changes already show through them.
      if (e.PropertyName == "Alignment")
      {
        GetOverlays(LeftTopOverlays, "LeftTop");
        GetOverlays(LeftMiddleOverlays, "LeftMiddle");
        GetOverlays(LeftBottomOverlays, "LeftBottom");
        GetOverlays(CenterTopOverlays, "CenterTop");
        GetOverlays(CenterMiddleOverlays, "CenterMiddle");
        GetOverlays(CenterBottomOverlays, "CenterBottom");
        GetOverlays(RightTopOverlays, "RightTop");
        GetOverlays(RightMiddleOverlays, "RightMiddle");
        GetOverlays(RightBottomOverlays, "RightBottom");
      }

    }

    /// <summary>
    /// Empties the target, then re-adds, in Overlays order, each overlay whose Alignment equals the
    /// key exactly. With Overlays [A LeftTop, B CenterMiddle, C LeftTop], the LeftTop call gives
    /// [A, C]. An overlay whose Alignment is null or not one of the nine keys lands in no group.
    /// </summary>
    private void GetOverlays(ObservableCollection<Overlay> overlays, string alignment)
    {
      overlays.Clear();
      foreach (Overlay ov in Overlays)
      {
        if (ov.Alignment == alignment)
          overlays.Add(ov);
      }

    }

    /// <summary>
    /// A rebuild replaces the contents of these nine collections, not the collections themselves,
    /// so a view bound to one keeps the same object and sees Clear and Add notifications.
    /// </summary>
    public ObservableCollection<Overlay> LeftTopOverlays { get; set; }
    public ObservableCollection<Overlay> LeftMiddleOverlays { get; set; }
    public ObservableCollection<Overlay> LeftBottomOverlays { get; set; }
    public ObservableCollection<Overlay> CenterTopOverlays { get; set; }
    public ObservableCollection<Overlay> CenterMiddleOverlays { get; set; }
    public ObservableCollection<Overlay> CenterBottomOverlays { get; set; }
    public ObservableCollection<Overlay> RightTopOverlays { get; set; }
    public ObservableCollection<Overlay> RightMiddleOverlays { get; set; }
    public ObservableCollection<Overlay> RightBottomOverlays { get; set; }
    #endregion

    #region Properties

    private Uri sourceFileName;
    public Uri SourceFileName
    {
      get { return sourceFileName; }
      set 
      {
        // Uri's == compares by value, so assigning an equal Uri built separately raises no
        // notification.
        if (sourceFileName == value)
          return;
        sourceFileName = value;
        NotifyPropertyChanged("SourceFileName");
      }
    }

    private bool isSelected;
    public bool IsSelected
    {
      get { return isSelected; }
      set 
      {
        if (isSelected == value)
          return;
        isSelected = value;
        NotifyPropertyChanged("IsSelected");
      }
    }

    private int displayDuration;
    public int DisplayDuration
    {
      get { return displayDuration; }
      set 
      {
        if (displayDuration == value)
          return;
        displayDuration = value;
        NotifyPropertyChanged("DisplayDuration");
      }
    }

    private string transition;
    public string Transition
    {
      get { return transition; }
      set 
      {
        if (transition == value)
          return;
        transition = value;
        NotifyPropertyChanged("Transition");
      }
    }

    private ObservableCollection<Overlay> overlays;
    public ObservableCollection<Overlay> Overlays
    {
      get { return overlays; }
      set 
      {
        if (overlays == value)
          return;
        overlays = value;
        NotifyPropertyChanged("Overlays");
      }
    }

    private Overlay selectedOverlay;
    public Overlay SelectedOverlay
    {
      get { return selectedOverlay; }
      set
      {
        if (selectedOverlay == value)
          return;
        selectedOverlay = value;
        // Sets IsSelected true only on the overlay that is the same object as the new selection
        // and false on all others; setting null clears every flag. An overlay not in Overlays can
        // be selected, but then no flag is set.
        foreach (Overlay ov in Overlays)
          ov.IsSelected = (selectedOverlay == ov);
        NotifyPropertyChanged("SelectedOverlay");
      }
    }

    private string klickURL;
    public string KlickURL
    {
      get { return klickURL; }
      set 
      {
        if (klickURL == value)
          return;
        klickURL = value;
        NotifyPropertyChanged("KlickURL");
      }
    }
    #endregion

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
