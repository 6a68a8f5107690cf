/*
 * Runs the main window's commands for enabling playback and stepping, for nudging selected
 * elements, and for copy, cut and paste of elements, of elements with their animations, and of key
 * frames. Copying clones the selected items, detaches them from the scene, maps group parent ids
 * to the ids of the cloned groups and puts a typed list on the clipboard under a format name.
 * Paste checks the formats in a fixed order: animations, then key frames, then elements.
 * PasteAnimations calls PasteElements to place the clones, then rebuilds each animation on its
 * clone and shifts position values by how far the clone moved. Copy, cut and paste each run inside
 * an UndoBatch.
 */
using A5Model.ClipboardClasses;
using Animator.Properties;
using CefSharp;
using MonitoredUndo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Animator
{
  public partial class MainWindow : INotifyPropertyChanged
  {
    private void PlayPause_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void Rewind_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void Forward_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void StepBackward_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      // Enabled only when the cursor is at least one TimeRasterMillis step past zero; with a
      // raster of 40 ms, a cursor at 30 ms disables the command and a cursor at 40 ms enables it.
      e.CanExecute = this.myTimeCursor.CurrentTime >= TimeSpan.FromMilliseconds(Model.Configuration.Instance.TimeRasterMillis);
    }

    private void StepForward_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void MoveLeft_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      this.MoveSelectionBy(-1.0, 0.0);
    }

    /// <summary>
    /// Moves every selected ElementView by (x, y) through DragBy, between StartDrag and
    /// CompleteDrag on the first selected view, and passes the bounding box of the new positions to
    /// SetNewSelectionBounds.
    /// </summary>
    private void MoveSelectionBy(double x, double y)
    {
      var selection = this.designerCanvas.SelectionService.CurrentSelection.OfType<View.ElementView>();
      // An empty selection returns here, before First() below, which throws on an empty sequence.
      if (selection.Count() == 0)
      {
        return;
      }
      selection.First().StartDrag();
      double maxRight = 0.0;
      double minLeft = double.MaxValue;
      double maxBottom = 0.0;
      double minTop = double.MaxValue;
      // These replace the 0.0 start values, so a selection lying wholly at negative coordinates
      // still gets its true right and bottom edges.
      maxRight = double.MinValue;
      maxBottom = double.MinValue;
      foreach (View.ElementView elementView in selection)
      {
        // The position is read before DragBy and the delta is added here, so the bounds describe
        // the new positions whether or not DragBy has already updated Canvas.Left and Canvas.Top.
        double currentLeft = Canvas.GetLeft(elementView);
        double currentTop = Canvas.GetTop(elementView);
        double elementLeft = currentLeft + x;
        double elementTop = currentTop + y;
        elementView.DragBy(x, y);
        if (elementLeft < minLeft)
        {
          minLeft = elementLeft;
        }
        if (elementTop < minTop)
        {
          minTop = elementTop;
        }
        // An element at left 10 with width 50 moved by +1 has a new left of 11 and a right edge of
        // 61.
        if (elementLeft + elementView.ActualWidth > maxRight)
        {
          maxRight = elementLeft + elementView.ActualWidth;
        }
        if (elementTop + elementView.ActualHeight > maxBottom)
        {
          maxBottom = elementTop + elementView.ActualHeight;
        }
      }
      // Passes the four edges (left, top, right, bottom), not a width and height.
      this.designerCanvas.SetNewSelectionBounds(minLeft, minTop, maxRight, maxBottom);
      selection.First().CompleteDrag();
    }

    private void MoveLeft_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void MoveRight_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      this.MoveSelectionBy(1.0, 0.0);
    }

    private void MoveRight_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void MoveUp_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      this.MoveSelectionBy(0.0, -1.0);
    }

    private void MoveUp_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void MoveDown_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      this.MoveSelectionBy(0.0, 1.0);
    }

    private void MoveDown_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      using (new UndoBatch(Model.MyUndoRoot.Instance, Properties.Resources.Elementekopieren, true))
      {
        // While text is being edited, Copy acts on the browser's text selection and not on
        // elements.
        if (this.IsEditingText())
        {
          WebBrowserExtensions.Copy(this.webControl);
        }
        else
        {
          // The copies are no change of the document: no undo step, the project stays unchanged.
          Model.MyUndoRoot.IsCopying = true;
          try
          {
            this.CopyElementsToClipboard();
          }
          finally
          {
            Model.MyUndoRoot.IsCopying = false;
          }
        }
      }
    }

    /// <summary>
    /// Works in two passes. The first clones each selected element and records each original group
    /// id with its clone's id. The second points cloned children at the cloned groups. The lookup
    /// requires each child's parent group to be in the selection, because the Dictionary indexer
    /// throws KeyNotFoundException for a missing key.
    /// </summary>
    private void CopyElementsToClipboard()
    {
      List<Model.Element> clones = new List<Model.Element>();
      Dictionary<Guid, Guid> groupIds = new Dictionary<Guid, Guid>();
      using (IEnumerator<View.ElementView> enumerator = this.designerCanvas.SelectionService.CurrentSelection.OfType<View.ElementView>().GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          View.ElementView elementView = enumerator.Current;
          // The clone leaves edit mode, gets a placeholder name and has no scene, so the clipboard
          // copy holds no reference to the live scene.
          Model.Element clone = (Model.Element)elementView.Element.Clone();
          if (clone is Model.ElementGroup)
          {
            groupIds.Add(elementView.Element.Id, clone.Id);
          }
          clone.IsInEditMode = false;
          clone.Name = "Clone";
          clone.Scene = null;
          clones.Add(clone);
        }
      }
      // Runs only after all groups are cloned, because a child can come before its group in
      // selection order.
      foreach (Model.Element item in clones)
      {
        if (item.ParentId != Guid.Empty)
        {
          item.ParentId = groupIds[item.ParentId];
        }
      }
      // The format is the runtime type name of List<Model.Element>. Paste_Executed's last branch
      // reads it back under the matching literal name.
      Clipboard.SetData(clones.GetType().ToString(), clones);
    }

    private void Copy_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = this.HasSelectedElements();
    }

    private bool HasSelectedElements()
    {
      // Counts only ElementView entries; other selected items are ignored, and a null
      // SelectionService gives false.
      return this.designerCanvas.SelectionService != null && this.designerCanvas.SelectionService.CurrentSelection.OfType<View.ElementView>().Count() > 0;
    }

    private void CopyElementsWithAnimation_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      using (new UndoBatch(Model.MyUndoRoot.Instance, Properties.Resources.Elementekopieren, true))
      {
        if (this.IsEditingText())
        {
          WebBrowserExtensions.Copy(this.webControl);
        }
        else
        {
          // The copies are no change of the document: no undo step, the project stays unchanged.
          Model.MyUndoRoot.IsCopying = true;
          try
          {
            this.CopyElementsWithAnimationsToClipboard();
          }
          finally
          {
            Model.MyUndoRoot.IsCopying = false;
          }
        }
      }
    }

    /// <summary>
    /// Clones the selected elements as CopyElementsToClipboard does, then clones each animation in
    /// CurrentStoryboard that targets an original element. Each cloned animation is pointed at the
    /// clone. Only the animation list goes to the clipboard, and element clones travel inside it
    /// through animation.Element, so a selected element with no animation in this storyboard is not
    /// copied.
    /// </summary>
    private void CopyElementsWithAnimationsToClipboard()
    {
      List<Model.Animation> animations = new List<Model.Animation>();
      Dictionary<Guid, Guid> groupIds = new Dictionary<Guid, Guid>();
      using (IEnumerator<View.ElementView> enumerator = this.designerCanvas.SelectionService.CurrentSelection.OfType<View.ElementView>().GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          View.ElementView item = enumerator.Current;
          Model.Element element = (Model.Element)item.Element.Clone();
          if (element is Model.ElementGroup)
          {
            groupIds.Add(item.Element.Id, element.Id);
          }
          element.IsInEditMode = false;
          element.Name = "Clone";
          element.Scene = null;
          IEnumerable<Model.Animation> elementAnimations = from x in CurrentStoryboard.Animations
                                                           where x.Element == item.Element
                                                           select x;
          if (elementAnimations.Any())
          {
            foreach (Model.Animation sourceAnimation in elementAnimations)
            {
              Model.Animation animation = (Model.Animation)sourceAnimation.Clone();
              animation.Element = element;
              // A new collection replaces the key frame list taken from the source.
              // DeepClone(animation) ties each copied frame to the new animation.
              animation.KeyFrames = new System.Collections.ObjectModel.ObservableCollection<Model.KeyFrame>();
              foreach (Model.KeyFrame keyFrame in sourceAnimation.KeyFrames)
              {
                Model.KeyFrame clonedKeyFrame = keyFrame.DeepClone(animation);
                animation.KeyFrames.Add(clonedKeyFrame);
              }
              animations.Add(animation);
            }
          }
        }
      }
      // Grouping by Element yields each cloned element once, so each ParentId is remapped only
      // once. A cloned group with no animations sits in groupIds but is not in the list.
      IEnumerable<IGrouping<Model.Element, Model.Animation>> groupedByElement = from anim in animations
                                                                                group anim by anim.Element;
      foreach (IGrouping<Model.Element, Model.Animation> group in groupedByElement)
      {
        if (group.Key.ParentId != Guid.Empty)
        {
          group.Key.ParentId = groupIds[group.Key.ParentId];
        }
      }
      // The type name of List<Model.Animation>; Paste_Executed checks this format first.
      Clipboard.SetData(animations.GetType().ToString(), animations);
    }

    private void CopyElementsWithAnimation_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = this.HasSelectedElements();
    }

    private void CopyKeyFrames_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      // False when there is no key frame selection service, no selection, or no selected KeyFrame.
      e.CanExecute = (this.keyFrameSelectionService?.CurrentSelection?.OfType<Model.KeyFrame>()?.Any() ?? false);
    }

    private void CopyKeyFrames_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // The earliest key time among the selected frames; each ClipKeyFrame is built with it. On
      // paste, the stored KeyTime is added to the time cursor.
      TimeSpan? minKeyTime = this.keyFrameSelectionService?.CurrentSelection?.OfType<Model.KeyFrame>()?.Min((Model.KeyFrame x) => x.KeyTime);
      // Frames of the Bézier property are filtered out, so copied key frames never carry path
      // values.
      List<ClipKeyFrame> clone = this.keyFrameSelectionService?.CurrentSelection?.OfType<Model.KeyFrame>()?.Select((Model.KeyFrame x) => new ClipKeyFrame(x, minKeyTime ?? TimeSpan.Zero))?.Where((ClipKeyFrame x) => x.PropName != "Bézier")?.ToList();
      // A fixed format name, separate from the type-name formats; paste checks it second.
      Clipboard.SetData("Animator_Key_Frame_List", clone);
    }

    private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // Text cut goes to the browser and returns before any UndoBatch is opened.
      if (this.IsEditingText())
      {
        WebBrowserExtensions.Cut(this.webControl);
        return;
      }
      using (new UndoBatch(Model.MyUndoRoot.Instance, Properties.Resources.Elementeausschneiden, true))
      {
        // Copy reads the current selection, so it runs before the selected elements are deleted.
        // Both steps share one undo batch.
        this.CopyElementsToClipboard();
        this.DeleteSelectedElements();
      }
    }

    private void Cut_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      if (this.IsEditingText())
      {
        e.CanExecute = true;
      }
      else
      {
        // Needs both checks to pass when no text is being edited.
        e.CanExecute = this.IsAnyElementViewSelected() && this.HasSelectedElements();
      }
    }

    private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.IsEditingText())
      {
        WebBrowserExtensions.Paste(this.webControl);
        return;
      }
      using (new UndoBatch(Model.MyUndoRoot.Instance, Properties.Resources.Elementeeinfügen, true))
      {
        // Priority order: an animation list, then key frames, and otherwise the element list,
        // which is read without a ContainsData check.
        if (Clipboard.ContainsData("System.Collections.Generic.List`1[Animator.Model.Animation]"))
        {
          List<Model.Animation> animationList = (List<Model.Animation>)Clipboard.GetData("System.Collections.Generic.List`1[Animator.Model.Animation]");
          this.PasteAnimations(animationList);
        }
        else if (Clipboard.ContainsData("Animator_Key_Frame_List"))
        {
          List<ClipKeyFrame> source = (List<ClipKeyFrame>)Clipboard.GetData("Animator_Key_Frame_List");
          this.PasteKeyFrames(source);
        }
        else
        {
          List<Model.Element> list = (List<Model.Element>)Clipboard.GetData("System.Collections.Generic.List`1[Animator.Model.Element]");
          this.PasteElements(list);
        }
      }
    }

    /// <summary>
    /// Returns on null data. Target elements are the selected elements, or if there are none, the
    /// element of the first selected key frame. A group target passes the frames to its direct
    /// children in the current scene and gets none itself.
    /// </summary>
    private void PasteKeyFrames(List<ClipKeyFrame> data)
    {
      if (data == null)
      {
        return;
      }
      // One group per animated property, so each property's animation is resolved once per target.
      IEnumerable<IGrouping<Model.AnimatableProperty, ClipKeyFrame>> grouped = from x in data
                                                                               group x by x.Property;
      List<Model.Element> targets = (from x in this.designerCanvas.SelectionService.CurrentSelection.OfType<View.ElementView>()
                                     select x.Element).ToList();
      if (!targets.Any())
      {
        // Fallback when no element is selected: the element of the first selected key frame, if it
        // has one.
        Model.Element element = this.keyFrameSelectionService?.CurrentSelection?.OfType<Model.KeyFrame>().Select(x => x.Animation?.Element).FirstOrDefault();
        if (element != null)
        {
          targets.Add(element);
        }
      }
      foreach (Model.Element target in targets)
      {
        if (target is Model.ElementGroup)
        {
          // Only elements whose ParentId equals the group's Id, which means direct children only.
          IEnumerable<Model.Element> children = from x in this.currentScene.Elements
                                                where x.ParentId == target.Id
                                                select x;
          foreach (Model.Element child in children)
          {
            this.PasteKeyFramesToElement(child, grouped);
          }
        }
        else
        {
          this.PasteKeyFramesToElement(target, grouped);
        }
      }
    }

    /// <summary>
    /// For each property, finds or creates the animation on the current storyboard, with a start
    /// value taken at StaticTimePointer.CurrentTime. Each frame is then placed at cursor time plus
    /// its KeyTime; a KeyTime of 500 ms with the cursor at 2 s lands at 2.5 s.
    /// </summary>
    private void PasteKeyFramesToElement(Model.Element elem, IEnumerable<IGrouping<Model.AnimatableProperty, ClipKeyFrame>> grouped)
    {
      foreach (IGrouping<Model.AnimatableProperty, ClipKeyFrame> item in grouped)
      {
        // Looks the property up by name in the AnimatableProperties registry instead of using the
        // instance read from the clipboard.
        Model.AnimatableProperty animatableProperty = Model.AnimatableProperties.Instance.GetPropertyByName(item.Key.PropName);
        object startValue = Classes.AnimationHelper.GetStartValueForSecondaryStoryboards(StaticTimePointer.CurrentTime, this.CurrentStoryboard, elem, animatableProperty);
        Model.Animation animation = Classes.AnimationHelper.GetOrCreateAnimation(this.currentStoryboard, elem, item.Key.PropName, true, startValue);
        foreach (ClipKeyFrame clipKeyFrame in item)
        {
          TimeSpan timeSpan = clipKeyFrame.KeyTime + this.myTimeCursor.CurrentTime;
          Model.KeyFrame existingKeyFrame = Classes.AnimationHelper.GetExistingKeyFrame(animation, timeSpan);
          if (existingKeyFrame != null)
          {
            // A frame already at that exact time is kept, and the pasted one is dropped.
            continue;
          }
          existingKeyFrame = Classes.AnimationHelper.GetOrCreateKeyFrame(animation, timeSpan, false);
          clipKeyFrame.ToKeyFrame(existingKeyFrame, this.myTimeCursor.CurrentTime);
        }
      }
    }

    /// <summary>
    /// Pastes each distinct source element once through PasteElements, then rebuilds that element's
    /// animations on its clone in the current storyboard. Left, Top and Bézier values are shifted
    /// by the clone's position minus the source's resolved position at time zero.
    /// </summary>
    private void PasteAnimations(IEnumerable<Model.Animation> animationList)
    {
      IEnumerable<Model.Element> value = from anim in animationList
                                         group anim by anim.Element into g
                                         select g.Key;
      Dictionary<Model.Element, Model.Element> dictionary = this.PasteElements(value);
      foreach (KeyValuePair<Model.Element, Model.Element> item in dictionary)
      {
        Model.Element key = item.Key;
        Model.Element clone = item.Value;
        IEnumerable<Model.Animation> enumerable = from x in animationList
                                                  where x.Element == key
                                                  select x;
        if (!enumerable.Any())
        {
          continue;
        }
        foreach (Model.Animation sourceAnimation in enumerable)
        {
          // A resolved position of (100, 50) with the clone at (300, 80) gives an offset of (200,
          // 30), so a Left frame of 120 becomes 320.
          Point resolvedPosition = sourceAnimation.Storyboard.GetResolvedPosition(TimeSpan.Zero, key, true, true);
          double offsetX = clone.Left - resolvedPosition.X;
          double offsetY = clone.Top - resolvedPosition.Y;
          object startValue = null;
          // The Bézier start is the element's BezierStart. Outside the main storyboard it is the
          // first key frame that holds a value. It is cloned and moved by the offset, and stays
          // null if there is none.
          if (sourceAnimation.Property.PropName == "Bézier")
          {
            Model.BezierPoint bezierStart = key.BezierStart;
            if (!sourceAnimation.Storyboard.IsMainStoryboard)
            {
              IEnumerable<Model.KeyFrame> keyFrames = sourceAnimation.KeyFrames.Where((Model.KeyFrame x) => x.KeyValue != null);
              if (keyFrames.Any())
              {
                bezierStart = keyFrames.First().KeyValue as Model.BezierPoint;
              }
            }
            if (bezierStart != null)
            {
              startValue = bezierStart.Clone();
              ((Model.BezierPoint)startValue).MoveBy(offsetX, offsetY);
            }
          }
          Model.Animation animation = Classes.AnimationHelper.GetOrCreateAnimation(this.currentStoryboard, clone, sourceAnimation.Property.PropName, true, startValue);
          // For effect animations, the source's effect settings are copied onto the target as
          // well.
          if (animation is Model.Effect effect)
          {
            effect.CopyEffectProperties((Model.Effect)sourceAnimation);
          }
          foreach (Model.KeyFrame sourceKeyFrame in sourceAnimation.KeyFrames)
          {
            // Key times are kept as they are, unlike PasteKeyFrames, which offsets them by the
            // cursor.
            Model.KeyFrame orCreateKeyFrame = Classes.AnimationHelper.GetOrCreateKeyFrame(animation, sourceKeyFrame.KeyTime, false);
            object keyValue = sourceKeyFrame.KeyValue;
            // Only Left, Top and Bézier values are shifted. Bézier points are cloned before MoveBy
            // so the source frame stays unchanged, and all other values are assigned as they are.
            if (sourceKeyFrame.KeyValue != null && animation.Property.PropName == "Left")
            {
              keyValue = (double)sourceKeyFrame.KeyValue + offsetX;
            }
            else if (sourceKeyFrame.KeyValue != null && animation.Property.PropName == "Top")
            {
              keyValue = (double)sourceKeyFrame.KeyValue + offsetY;
            }
            else if (sourceKeyFrame.KeyValue != null && animation.Property.PropName == "Bézier")
            {
              keyValue = ((Model.BezierPoint)sourceKeyFrame.KeyValue).Clone();
              ((Model.BezierPoint)keyValue).MoveBy(offsetX, offsetY);
            }
            orCreateKeyFrame.KeyValue = keyValue;
          }
        }
      }
    }

    /// <summary>
    /// Places a clone of each element at the paste position plus that element's offset from the
    /// set's top-left corner, which keeps the layout. Returns a map from each original to its
    /// clone.
    /// </summary>
    private Dictionary<Model.Element, Model.Element> PasteElements(IEnumerable<Model.Element> elements)
    {
      Point pastePosition = this.GetPastePosition();
      List<Model.Element> clones = new List<Model.Element>();
      Dictionary<Guid, Guid> groupIds = new Dictionary<Guid, Guid>();
      Point origin = this.GetTopLeftCorner(elements);
      // With offsets (0, 0) and (60, 30) and a paste position of (200, 200), the clones land at
      // (200, 200) and (260, 230).
      Dictionary<Model.Element, Point> offsets = this.GetOffsetsFrom(origin, elements);
      Dictionary<Model.Element, Model.Element> originalToClone = new Dictionary<Model.Element, Model.Element>();
      // Elements are cloned in ascending ZIndex. Each clone gets one more than the value
      // GetHighestZIndex returns at that moment, so the pasted set keeps its relative stacking above
      // what is there.
      IOrderedEnumerable<Model.Element> orderedEnumerable = from x in elements
                                                            orderby x.ZIndex
                                                            select x;
      foreach (Model.Element item in orderedEnumerable)
      {
        Model.Element element = (Model.Element)item.Clone();
        // PasteAnimations later matches animations to these original instances by comparing
        // x.Element with the key.
        originalToClone.Add(item, element);
        if (element is Model.ElementGroup)
        {
          groupIds.Add(item.Id, element.Id);
        }
        Point? hoverOffset = null;
        Point? pressedOffset = null;
        // The hover and pressed state copies take the button's Id and listen to the new button.
        // Their offset from the button is recorded before it moves and applied again afterwards,
        // so the states move with it.
        if (element is Model.EButton)
        {
          if (((Model.EButton)element).HasButtonStateHover)
          {
            ((Model.EButton)element).HoverState.Id = element.Id;
            ((Model.EButton)element).HoverState.ListenToParentChanges((Model.EButton)element);
            hoverOffset = new Point(((Model.EButton)element).HoverState.Left - element.Left, ((Model.EButton)element).HoverState.Top - element.Top);
          }
          if (((Model.EButton)element).HasButtonStatePressed)
          {
            ((Model.EButton)element).PressedState.Id = element.Id;
            ((Model.EButton)element).PressedState.ListenToParentChanges((Model.EButton)element);
            pressedOffset = new Point(((Model.EButton)element).PressedState.Left - element.Left, ((Model.EButton)element).PressedState.Top - element.Top);
          }
        }
        // Uses the scene count before the add: with 4 elements the clone is named "#5", and the
        // next clone in the loop sees 5 and gets "#6".
        element.Name = element.TypeDisplayname + " #" + (currentScene.Elements.Count + 1);
        Point offset = offsets[item];
        element.Left = pastePosition.X + offset.X;
        element.Top = pastePosition.Y + offset.Y;
        element.ZIndex = this.GetHighestZIndex(TimeSpan.Zero) + 1;
        if (hoverOffset.HasValue)
        {
          ((Model.EButton)element).HoverState.Left = element.Left + hoverOffset.Value.X;
          ((Model.EButton)element).HoverState.Top = element.Top + hoverOffset.Value.Y;
        }
        if (pressedOffset.HasValue)
        {
          ((Model.EButton)element).PressedState.Left = element.Left + pressedOffset.Value.X;
          ((Model.EButton)element).PressedState.Top = element.Top + pressedOffset.Value.Y;
        }
        clones.Add(element);
        // The clone joins the scene before AddDefaultAnimations runs on it.
        currentScene.Elements.Add(element);
        this.AddDefaultAnimations(element);
      }
      // Parent ids are remapped after all clones exist. The clone's view is found by Id and its
      // ParentID is set to match the model.
      foreach (Model.Element clone in clones)
      {
        if (clone.ParentId != Guid.Empty)
        {
          clone.ParentId = groupIds[clone.ParentId];
          View.ElementView elementView = this.FindElementView(clone.Id);
          elementView.ParentID = clone.ParentId;
        }
      }
      return originalToClone;
    }
  }
}
