using Animator.Action;
using Animator.Events;
using Animator.Extensions;
using Animator.Handler;
using Animator.Interfaces;
using Animator.Manager;
using Animator.Misc;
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
    private async void OnStoryboardsChanged(NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        bool currentSbDeleted = false;
        foreach (Storyboard sb in e.OldItems)
        {
          if (this.CurrentStoryboard == sb) currentSbDeleted = true;
        }
        // Falls back to the first remaining storyboard only when the current one was removed. If
        // none is left, the old reference stays.
        if (currentSbDeleted && this.currentScene.Storyboards.Count > 0)
          await this.SetCurrentStoryboard(this.currentScene.Storyboards[0], true);
      }
    }

    private async void CurrentStoryboard_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Changes to the preview image are ignored. Redrawing the scene for them would probably
      // cause the image to be updated again.
      if ((e.PropertyName != "PreviewImage") && (e.PropertyName != "HasImage"))
      {
        await this.DisplayScene(this.activeLog.CurrentTime);
        this.AddSymbol();
      }
    }

    private async void OnElementChanged(object sender, EventArgs e)
    {
      await this.DisplayScene(this.activeLog.CurrentTime);
      this.AddSymbol();
    }

    private async void OnAnimationChanged(object sender, EventArgs e)
    {
      await this.DisplayScene(this.activeLog.CurrentTime);
      this.AddSymbol();
    }

    private async Task<bool> SetCurrentStoryboard(Storyboard storyboard, bool clearSelection)
    {
      // Handlers on the previous storyboard are removed first. Otherwise a storyboard that is no
      // longer shown would still trigger redraws and list updates.
      if (this.rootMessage != null)
      {
        // Abmelden des "Handler" um auf Änderungen der CurrentStoryboard.Duration zu reagieren !
        this.rootMessage.PropertyChanged -= this.CurrentStoryboard_PropertyChanged;
        this.rootMessage.Animations.CollectionChanged -= this.Animations_CollectionChanged;
      }
      // A null storyboard detaches and unloads the view model and returns false. rootMessage stays
      // null, so the next call skips unsubscribing.
      if (storyboard == null)
      {
        this.propStoreList.CurrentStoryboard = null;
        this.rootMessage = null;
        if (this.categoryCache != null)
        {
          // AniCollectionViewModel abmelden
          this.categoryCache.SelectionService.ElementSelectionChanged -= this.Acvm_SelectionChanged;
          this.categoryCache.Unload();
          this.categoryCache = null;
        }
        return false;
      }

      // Only storyboards of currentScene are accepted. The ids in the message use null-conditional
      // access, so a missing scene gives an empty id instead of a NullReferenceException.
      if (storyboard.Scene != this.currentScene)
      {
        throw new Exception("Das Storyboard gehört nicht zur aktuellen Szene. Sb.Scene: " + storyboard.Scene?.Id.ToString() + ", currentScene: " + this.currentScene?.Id.ToString());
      }
      this.rootMessage = storyboard;
      this.propStoreList.CurrentStoryboard = this.rootMessage;

      this.categoryCache = new AnimationCollectionViewModel();
      this.categoryCache.LoadCollection(this.rootMessage, this.rootMessage.Animations, this.rootMessage.Scene);
      this.categoryCache.SelectionService.ElementSelectionChanged += this.Acvm_SelectionChanged;

      ListCollectionView activityCount = this.categoryCache.GetListCollectionView();

      this.lineCount.ItemsSource = activityCount;
      this.currentCaption.ItemsSource = activityCount;
      this.ViewMethod();
      this.FormatAssembly(this.propStoreList.SelectionService, this.currentScene, this.rootMessage, this.activeLog, this.queryCache);

      if (clearSelection)
      {
        await this.DisplayScene(this.activeLog.CurrentTime);
      }

      // Copies the selection before clearing it, because ClearSelection empties CurrentSelection.
      // Re-adding each element then raises selection events against the new storyboard's views.
      // This runs even when clearSelection is true, so the selection is kept either way.
      System.Collections.Generic.List<ISelectable> oldSelection = new System.Collections.Generic.List<ISelectable>(this.propStoreList.SelectionService.CurrentSelection);
      this.propStoreList.SelectionService.ClearSelection();
      foreach (ISelectable el in oldSelection)
      {
        this.propStoreList.SelectionService.AddToSelection(el);
      }

      // Anmelden des "Handler" um auf Änderungen der RootElement.Duration zu reagieren !
      this.rootMessage.PropertyChanged += this.CurrentStoryboard_PropertyChanged;
      this.rootMessage.Animations.CollectionChanged += this.Animations_CollectionChanged;

      // The timeline end only grows, never shrinks. A 12 s storyboard on a 10 s timeline sets
      // TimeEnd to 12; an 8 s one leaves it at 10.
      if (this.rootMessage.Duration > this.nextUri.TimeEnd)
      {
        this.nextUri.TimeEnd = this.rootMessage.Duration;
        this.nextUri.ManualRefresh();
      }
      return true;
    }

    private async void OnModelChanged(object sender, EventArgs e)
    {
      // Outside undo or redo, the scene is not redrawn; only the symbol display is refreshed.
      if (UndoService.Current[MyUndoRoot.Instance].IsUndoingOrRedoing)
      {
        await this.DisplayScene(this.activeLog.CurrentTime);
      }
      this.AddSymbol();
    }

    private async void Elements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Remove)
      {
        foreach (Element el in e.OldItems)
        {
          this.TestMemory(el);
        }
      }
      else if (e.Action == NotifyCollectionChangedAction.Add)
      {
        foreach (Element el in e.NewItems)
        {
          this.ExtractActivator(el);
        }
      }
      await this.DisplayScene(this.activeLog.CurrentTime);
      this.AddSymbol();
    }
    #endregion Methoden

    #region Felder
    #endregion Felder
  }
}
