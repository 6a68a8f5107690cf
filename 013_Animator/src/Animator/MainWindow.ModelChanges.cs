/*
 * Keeps the main window's views in step with changes to the scene, its storyboards, elements and
 * animations. Most handlers redraw the scene at the time cursor's current time and then call
 * AddSymbol. Element adds and removes first create or drop the matching element views.
 * SetCurrentStoryboard switches the active storyboard: it moves the event subscriptions from the
 * old storyboard to the new one, rebuilds the animation view model behind both timeline lists,
 * re-injects the properties control and widens the time ruler if needed.
 */
using Animator.Events;
using Animator.Interfaces;
using Animator.Model;
using Animator.View;
using MonitoredUndo;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Animator
{
  public partial class MainWindow
  {
    #region Methoden
    /// <summary>
    /// Only removals matter here. When the current storyboard was removed and the scene still has
    /// storyboards, the first remaining one becomes current, with the selection cleared.
    /// </summary>
    private async void OnStoryboardsChanged(NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        bool currentSbDeleted = false;
        foreach (Storyboard sb in e.OldItems)
        {
          if (this.CurrentStoryboard == sb) currentSbDeleted = true;
        }
        if (currentSbDeleted && this.currentScene.Storyboards.Count > 0)
          await this.SetCurrentStoryboard(this.currentScene.Storyboards[0], true);
      }
    }

    private async void OnElementChanged(object sender, EventArgs e)
    {
      await this.DisplayScene(this.myTimeCursor.CurrentTime);
      this.AddSymbol();
    }

    private async void OnAnimationChanged(object sender, EventArgs e)
    {
      await this.DisplayScene(this.myTimeCursor.CurrentTime);
      this.AddSymbol();
    }

    /// <summary>
    /// Returns true once the storyboard is active and false after a null storyboard detaches
    /// everything. The storyboard must belong to currentScene.
    /// </summary>
    internal async Task<bool> SetCurrentStoryboard(Storyboard storyboard, bool clearSelection)
    {
      if (this.currentStoryboard != null)
      {
        // Abmelden des "Handler" um auf Änderungen der CurrentStoryboard.Duration zu reagieren !
        this.currentStoryboard.PropertyChanged -= this.CurrentStoryboard_PropertyChanged;
        this.currentStoryboard.Animations.CollectionChanged -= this.Animations_CollectionChanged;
      }
      // A null storyboard detaches and unloads the view model and returns false. currentStoryboard stays
      // null, so the next call skips unsubscribing.
      if (storyboard == null)
      {
        this.designerCanvas.CurrentStoryboard = null;
        this.currentStoryboard = null;
        if (this.animationCollectionViewModel != null)
        {
          // AniCollectionViewModel abmelden
          this.animationCollectionViewModel.SelectionService.ElementSelectionChanged -= this.Acvm_SelectionChanged;
          this.animationCollectionViewModel.Unload();
          this.animationCollectionViewModel = null;
        }
        return false;
      }

      // Any storyboard whose Scene differs from currentScene throws, including when currentScene
      // is null but the storyboard's Scene is set.
      if (storyboard.Scene != this.currentScene)
      {
        throw new Exception("Das Storyboard gehört nicht zur aktuellen Szene. Sb.Scene: " + storyboard.Scene?.Id.ToString() + ", currentScene: " + this.currentScene?.Id.ToString());
      }
      this.currentStoryboard = storyboard;
      this.designerCanvas.CurrentStoryboard = this.currentStoryboard;
      this.storyboardsComboBox.SelectedItem = this.currentStoryboard;

      this.animationCollectionViewModel = new AnimationCollectionViewModel();
      this.animationCollectionViewModel.LoadCollection(this.currentStoryboard, this.currentStoryboard.Animations, this.currentStoryboard.Scene);
      this.animationCollectionViewModel.SelectionService.ElementSelectionChanged += this.Acvm_SelectionChanged;

      // Both timeline lists share this one view, so they show the same items in the same order.
      ListCollectionView animationsView = this.animationCollectionViewModel.GetListCollectionView();

      this.timelineLeftListBox.ItemsSource = animationsView;
      this.listBoxTimelines.ItemsSource = animationsView;
      // Dependencies are removed before new ones are injected, so the properties control drops its
      // links to the previous storyboard.
      this.propertiesControl.RemoveDependencies();
      this.propertiesControl.InjectDependencies(this.designerCanvas.SelectionService, this.currentScene, this.currentStoryboard, this.myTimeCursor, this.webControl);

      if (clearSelection)
      {
        await this.DisplayScene(this.myTimeCursor.CurrentTime);
      }

      // The selection is copied first because ClearSelection empties CurrentSelection. Re-adding
      // each element lets the selection service handle the same elements again with the new
      // storyboard in place.
      System.Collections.Generic.List<ISelectable> oldSelection = new System.Collections.Generic.List<ISelectable>(this.designerCanvas.SelectionService.CurrentSelection);
      this.designerCanvas.SelectionService.ClearSelection();
      foreach (ISelectable el in oldSelection)
      {
        this.designerCanvas.SelectionService.AddToSelection(el);
      }

      // Anmelden des "Handler" um auf Änderungen der RootElement.Duration zu reagieren !
      this.currentStoryboard.PropertyChanged += this.CurrentStoryboard_PropertyChanged;
      // The handlers are removed at the top of this method, so calling it twice with the same
      // storyboard does not subscribe them twice.
      this.currentStoryboard.Animations.CollectionChanged += this.Animations_CollectionChanged;

      // The ruler only grows. With Duration 12 and TimeEnd 10, TimeEnd becomes 12; a Duration of 8
      // leaves it at 10.
      if (this.currentStoryboard.Duration > this.timeRuler.TimeEnd)
      {
        this.timeRuler.TimeEnd = this.currentStoryboard.Duration;
        this.timeRuler.ManualRefresh();
      }
      return true;
    }

    private async void OnModelChanged(object sender, EventArgs e)
    {
      // The scene is redrawn only during undo or redo; ordinary model edits only call AddSymbol.
      if (UndoService.Current[MyUndoRoot.Instance].IsUndoingOrRedoing)
      {
        await this.DisplayScene(this.myTimeCursor.CurrentTime);
      }
      this.AddSymbol();
    }

    /// <summary>
    /// Only Add and Remove change element views. Other actions such as Replace, Move or Reset add
    /// or remove no views but still redraw the scene.
    /// </summary>
    private async void Elements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Remove)
      {
        foreach (Element el in e.OldItems)
        {
          this.RemoveElementView(el);
        }
      }
      else if (e.Action == NotifyCollectionChangedAction.Add)
      {
        foreach (Element el in e.NewItems)
        {
          this.AddElementView(el);
        }
      }
      await this.DisplayScene(this.myTimeCursor.CurrentTime);
      this.AddSymbol();
    }
    #endregion Methoden

    #region Felder
    #endregion Felder
  }
}
