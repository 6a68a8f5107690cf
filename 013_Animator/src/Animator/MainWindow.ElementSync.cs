/*
 * Keeps the designer canvas views and the web preview in step with the element model and with
 * playback. Element_OnPropertyChanged reads the value in effect at the time cursor from the
 * storyboard, patches the preview through small scripts and then updates the canvas view; some
 * changes instead mark the whole scene for a reload. The edit-content and button-state handlers
 * work the other way, reading inner HTML back from the preview into the model inside one undo
 * batch. The play timer advances the cursor until the storyboard's duration is reached, then
 * StopPlaybackAsync restores the views and redraws the scene.
 */
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using A5Interfaces;
using Animator.Classes;
using Animator.Events;
using Animator.Interfaces;
using Animator.Model;
using Animator.View;
using MonitoredUndo;
using Xceed.Wpf.Toolkit;
using Animator.Properties;

namespace Animator
{
    /// <summary>
    ///     MainWindow.xaml.
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Methods

        /// <summary>
        /// Only Element senders that have a view on the canvas are handled. Each preview script is
        /// awaited before the matching canvas view changes. The scene HTML is built on every call,
        /// but it is loaded only when a branch below sets reloadHtml.
        /// </summary>
        private async void Element_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Element selectedElement)
            {
                var view = FindElementView(selectedElement.Id);
                if (view == null)
                    return;
                var reloadHtml = false;
                Console.WriteLine(e.PropertyName);
                if (e.PropertyName == "Left")
                {
                    // Only pos.X is read here; the Top branch passes the two flags the other way
                    // round and reads pos.Y.
                    var pos = currentStoryboard.GetResolvedPosition(myTimeCursor.CurrentTime, selectedElement, true, false);
                    var left = pos.X;
                    // ElementGroup views are updated only on the canvas; no script is sent to the
                    // preview for a group.
                    if (!(selectedElement is ElementGroup))
                        await webControl.ExecuteJS(
                            $"document.getElementById('{selectedElement.Id}').style.left = '{(int) left}px'");

                    // The preview gets the value cut to whole pixels, so 12.7 becomes '12px',
                    // while the canvas view keeps 12.7.
                    view.Left = left;
                    Canvas.SetLeft(view, left);
                }
                else if (e.PropertyName == "Top")
                {
                    var pos = currentStoryboard.GetResolvedPosition(myTimeCursor.CurrentTime, selectedElement, false, true);
                    var top = pos.Y;

                    if (!(selectedElement is ElementGroup))
                        await webControl.ExecuteJS(
                            $"document.getElementById('{selectedElement.Id}').style.top = '{(int) top}px'");

                    view.Top = (top);
                    Canvas.SetTop(view, top);
                }
                else if (e.PropertyName == "Width")
                {
                    // Width comes from the storyboard at the cursor time rather than from the
                    // element, so a keyframed width shows the value in effect at that moment.
                    var val = (double) currentStoryboard.GetPropertyValue(myTimeCursor.CurrentTime, selectedElement,
                        AnimatableProperties.Instance.GetPropertyByName("Width"));
                    if (!(selectedElement is ElementGroup))
                        await webControl.ExecuteJS(
                            $"document.getElementById('{selectedElement.Id}').style.width = '{(int) val}px'");

                    view.Width = (val);
                    // A resized geometry has its stored geometry files deleted and its
                    // ChangeCounter raised, the same steps taken when GeometryData changes.
                    if (selectedElement is EGeometry eGeometry)
                    {
                        StorageHelper.Instance.DeleteAllGeometryFiles(eGeometry);
                        eGeometry.ChangeCounter++;
                    }
                }
                else if (e.PropertyName == "Height")
                {
                    // Same steps as the Width branch, applied to the height.
                    var val = (double) currentStoryboard.GetPropertyValue(myTimeCursor.CurrentTime, selectedElement,
                        AnimatableProperties.Instance.GetPropertyByName("Height"));
                    if (!(selectedElement is ElementGroup))
                        await webControl.ExecuteJS(
                            $"document.getElementById('{selectedElement.Id}').style.height = '{(int) val}px'");


                    view.Height = (val);
                    if (selectedElement is EGeometry eGeometry)
                    {
                        StorageHelper.Instance.DeleteAllGeometryFiles(eGeometry);
                        eGeometry.ChangeCounter++;
                    }
                }
                else if (e.PropertyName == "ZIndex")
                {
                    if (!(selectedElement is ElementGroup))
                        await webControl.ExecuteJS(
                            $"document.getElementById('{selectedElement.Id}').style.zIndex = '{selectedElement.ZIndex}'");

                    // Unlike position and size, ZIndex is taken from the element itself, not from
                    // the storyboard.
                    view.ZIndex = selectedElement.ZIndex;
                }
                else if (e.PropertyName == "IsVisibleInProg")
                {
                    if (!(selectedElement is ElementGroup))
                    {
                        // The preview shows the element only when both flags are true; for
                        // example, IsVisibleInProg true with Visible keyframed false at the cursor
                        // gives 'none'. The canvas view below follows IsVisibleInProg alone, so an
                        // element hidden by animation stays visible on the canvas.
                        var animatedVisible = (bool) currentStoryboard.GetPropertyValue(myTimeCursor.CurrentTime, selectedElement,
                            AnimatableProperties.Instance.GetPropertyByName("Visible"));
                        var visibility =
                            (selectedElement.IsVisibleInProg && animatedVisible ? "block" : "none");
                        await webControl.ExecuteJS(
                            $"document.getElementById('{selectedElement.Id}').style.display = '{visibility}'");
                    }

                    view.Visibility = selectedElement.IsVisibleInProg
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
                else if (e.PropertyName == "IsInEditMode")
                {
                    if (!(selectedElement is ElementGroup))
                    {
                        // Entering edit mode disables hit testing on designerCanvas so clicks reach
                        // the content being edited; leaving edit mode does not restore it here.
                        if (selectedElement.IsInEditMode)
                        {
                            isOutputActive = true;
                            designerCanvas.IsHitTestVisible = false;
                        }

                        // The reload is requested both when entering and when leaving edit mode,
                        // but never for groups.
                        reloadHtml = true;
                    }
                }
                else if (e.PropertyName == "CurrentButtonState")
                {
                    // A button state change has no single style property to patch, so the whole
                    // scene is reloaded.
                    reloadHtml = true;
                }
                else if (e.PropertyName == "GeometryData")
                {
                    reloadHtml = true;
                    // The cast assumes that only geometry elements raise GeometryData changes.
                    StorageHelper.Instance.DeleteAllGeometryFiles((EGeometry) selectedElement);
                    ((EGeometry) selectedElement).ChangeCounter++;
                }

                // ZIndex and Name both feed the ordering or labels of the list bound to timelineLeftListBox,
                // so its view has to be re-sorted; the cast yields null when ItemsSource is not a
                // ListCollectionView, and then nothing is refreshed.
                if (e.PropertyName == "ZIndex" || e.PropertyName == "Name")
                {
                    var listView = timelineLeftListBox.ItemsSource as ListCollectionView;
                    listView?.Refresh();
                }

                if (e.PropertyName == "BackgroundImagePath")
                {
                    reloadHtml = true;
                }

                // InnerHtml changes reload the preview only for YouTube and text box elements; for
                // any other kind the preview is left as it is.
                if (e.PropertyName == "InnerHtml" &&
                    (selectedElement is EYoutube || selectedElement is ETextBox))
                {
                    reloadHtml = true;
                }

                // The HTML is built even when no reload follows; it is only loaded when a branch
                // above asked for it.
                var htmlInJs = GetSceneHtml(myTimeCursor.CurrentTime);
                if (reloadHtml)
                {
                    await webControl.DoLoadHTML(htmlInJs);
                }
            }
        }

        /// <summary>
        /// Copies the preview's inner HTML for the single selected element into the model. Nothing
        /// changes when the selection holds zero or several items, or when the preview returns
        /// null. In record mode the value goes through AnimationHelper at the cursor time;
        /// otherwise InnerHtml is set directly.
        /// </summary>
        private async void UpdateSelectedInnerHtml()
        {
            if (designerCanvas.SelectionService.CurrentSelection.Count != 1) return;
            var elementView = designerCanvas.SelectionService.CurrentSelection[0] as ElementView;
            var element = elementView.Element;
            if (element != null)
            {
                var innerHtml = await webControl.GetInnerHtml(element.Id);
                if (innerHtml == null) return;
                if (IsInRecordMode)
                    AnimationHelper.SetValueInRecordMode(currentStoryboard, element, "InnerHtml",
                        innerHtml, myTimeCursor.CurrentTime);
                else
                    element.InnerHtml = innerHtml;
            }
        }

        /// <summary>
        /// Runs on each playback timer tick.
        /// </summary>
        private async void PlayTimer_OnTick(object sender, EventArgs e)
        {
            // Reaching or passing the animation's duration ends playback; otherwise the time is
            // the wall-clock time elapsed since playStartTime, e.g. 2.5 s after start gives a current
            // time of 2.5 s.
            if (myTimeCursor.CurrentTime >= currentStoryboard.Duration)
            {
                await StopPlaybackAsync();
            }
            else
            {
                // The time set here can go past Duration; the next tick then stops playback, which
                // snaps the cursor back onto the raster.
                myTimeCursor.CurrentTime = DateTime.Now - playStartTime;
            }
        }

        /// <summary>
        /// Stores edits made in the preview while the view is in edit mode. For a button shown in
        /// its hover or pressed state, the edit goes to that sub-state element, and its HTML is
        /// read by the sub-state's Id. Only the normal state goes through AnimationHelper at the
        /// cursor time; the other states get InnerHtml assigned directly. The undo batch gathers
        /// the change into one undo step, and an early return on null still disposes it.
        /// </summary>
        private async void ElementView_OnEditContentChanged(object sender, EventArgs e)
        {
            if (sender is ElementView elementView)
            {
                var elem = FindElement(elementView.Id);
                if (elem != null)
                {
                    if (!elementView.IsInEditMode)
                        return;

                    // The EButton cast happens only when the view reports a hover or pressed
                    // state.
                    if (elementView.ButtonState == EButton.ButtonStates.Hover)
                        elem = ((EButton) elem).HoverState;
                    else if (elementView.ButtonState ==
                             EButton.ButtonStates.Pressed)
                        elem = ((EButton) elem).PressedState;

                    using (var undoBatch = new UndoBatch(MyUndoRoot.Instance, Properties.Resources.Inhaltbearbeiten, true))
                    {
                        var innerHtml = await webControl.GetInnerHtml(elem.Id);
                        if (innerHtml == null) return;
                        if (elementView.ButtonState == EButton.ButtonStates.Normal)
                        {
                            if (IsInRecordMode)
                                AnimationHelper.SetValueInRecordMode(
                                    currentStoryboard, elem, "InnerHtml", innerHtml,
                                    myTimeCursor.CurrentTime);
                            else
                                AnimationHelper.SetValueInNormalMode(
                                    currentStoryboard, elem, "InnerHtml", innerHtml,
                                    myTimeCursor.CurrentTime);
                        }
                        else
                        {
                            elem.InnerHtml = innerHtml;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores edits from the state the button is leaving before its new state is shown.
        /// OldState picks the button itself or one of its sub-states, and HTML is read from the
        /// preview only if that element is in edit mode.
        /// </summary>
        private async void ElementView_OnButtonStateChanged(object sender, ButtonStateEventArgs e)
        {
            if (sender is ElementView elementView)
            {
                var elem = FindElement(elementView.Id);
                if (elem != null)
                {
                    // The element is cast to EButton without a check, so this handler expects only
                    // button elements.
                    var elem2 = (EButton) elem;
                    if (e.OldState == EButton.ButtonStates.Hover)
                        elem2 = ((EButton) elem).HoverState;
                    else if (e.OldState == EButton.ButtonStates.Pressed)
                        elem2 = ((EButton) elem).PressedState;
                    if (elem2.IsInEditMode)
                    {
                        using (var undoBatch = new UndoBatch(MyUndoRoot.Instance, Properties.Resources.Inhaltbearbeiten, true))
                        {
                            var innerHtml = await webControl.GetInnerHtml(elem2.Id);
                            if (innerHtml == null) return;
                            // The choice between the animated path and direct assignment follows
                            // the element's own ThisState, not the event's OldState.
                            if (elem2.ThisState == EButton.ButtonStates.Normal)
                            {
                                if (IsInRecordMode)
                                    AnimationHelper.SetValueInRecordMode(currentStoryboard, elem2, "InnerHtml",
                                        innerHtml,
                                        myTimeCursor.CurrentTime);
                                else
                                    AnimationHelper.SetValueInNormalMode(currentStoryboard, elem2, "InnerHtml",
                                        innerHtml,
                                        myTimeCursor.CurrentTime);
                            }
                            else
                            {
                                elem2.InnerHtml = innerHtml;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The timer is stopped first so that no tick moves the cursor while the views are
        /// restored. The cursor is snapped to the raster, every view regains its visibility from
        /// IsVisibleInProg and its bounds for the element, both play buttons show the play glyph
        /// again, and the scene is redrawn at the snapped time. The result is always true.
        /// </summary>
        private async Task<bool> StopPlaybackAsync()
        {
            playTimer.Stop();
            myTimeCursor.CurrentTime = AnimationHelper.SnapTimeToRaster(myTimeCursor.CurrentTime);

            foreach (var elementView in elementViews)
            {
                // Views hidden in the program become Hidden here, while the property handler uses
                // Collapsed for the same flag.
                elementView.Visibility = elementView.Element.IsVisibleInProg
                    ? Visibility.Visible
                    : Visibility.Hidden;
                var elem = FindElement(elementView.Id);
                UpdateElementViewBounds(elementView, elem);
            }

            toolbarPauseGlyph.Visibility = Visibility.Collapsed;
            toolbarPlayGlyph.Visibility = Visibility.Visible;
            timelinePauseGlyph.Visibility = Visibility.Collapsed;
            timelinePlayGlyph.Visibility = Visibility.Visible;

            await DisplayScene(myTimeCursor.CurrentTime);
            return true;
        }

        /// <summary>
        /// Pushes a view's new position to the preview and to the canvas; groups are skipped.
        /// </summary>
        private async void ElementView_OnMoved(object sender, EventArgs e)
        {
            var view = sender as ElementView;
            if (view?.Element is ElementGroup)
                return;

            // The preview is moved through the page's moveElement function using the view's own
            // coordinates, not the animated position used in the property handler. They are
            // written with a decimal point, whatever the UI culture.
            await webControl.ExecuteJS(
                        FormattableString.Invariant($"moveElement('{view.Id}', '{view.Left}px', '{view.Top}px')"));
            // The canvas attached properties are set only after the preview script has finished.
            Canvas.SetLeft(view, view.Left);
            Canvas.SetTop(view, view.Top);
        }
        #endregion
    }
}
