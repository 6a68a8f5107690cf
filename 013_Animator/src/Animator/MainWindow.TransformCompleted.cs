using MonitoredUndo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Animator.Classes;
using Animator.Interfaces;
using Animator.Model;
using Animator.View;

namespace Animator
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Applies the size and position changes of the selected elements to their
        /// animations once a move or resize is completed.
        /// </summary>
        private async void OnTransformCompleted(object sender, EventArgs e)
        {
            // Set when any EGeometry is handled; the scene is redrawn only then, after the undo
            // batch has been ended.
            bool geometryChanged = false;

            foreach (ISelectable selectable in designerCanvas.SelectionService.CurrentSelection)
            {
                // A selected item that is not an ElementView yields null here, and the next line
                // then throws.
                ElementView view = selectable as ElementView;
                Element element = view.Element;

                // Groups and locked elements are skipped, so their animations stay unchanged.
                if (element is ElementGroup || element.IsLocked)
                    continue;

                // For a button that is not in its normal state, the values are written like in
                // normal mode, even while recording.
                bool buttonStateActive = false;
                if (element is EButton)
                {
                    EButton button = (EButton)element;
                    if (button.CurrentButtonState != EButton.ButtonStates.Normal)
                        buttonStateActive = true;
                    // From here on the work is done on the button's current state element, not on
                    // the button itself.
                    element = button.CurrentButton;
                }

                if (IsInRecordMode && !buttonStateActive)
                {
                    // While recording, width and height only fill in the delayed values collected
                    // for this element. The dictionaries are indexed directly, so they need an
                    // entry for every element that gets this far.
                    ApplyDelayedValues(widthDelayedValues[element], "Width", view.Width);
                    ApplyDelayedValues(heightDelayedValues[element], "Height", view.Height);

                    // Curve containers take the place of plain Left and Top containers when the
                    // element has any.
                    if (bezierDelayedValues.ContainsKey(element) && bezierDelayedValues[element].Count > 0)
                    {
                        foreach (DelayedValueContainer container in bezierDelayedValues[element])
                        {
                            // Only containers marked "endvalue" take the final position; all
                            // others are left unchanged.
                            if ((container.Value?.ToString() ?? "") != "endvalue")
                                continue;

                            BezierPoint point = null;
                            if (container.TargetObject is Element)
                                point = element.BezierStart;
                            else if (container.TargetObject is KeyFrame)
                                point = ((KeyFrame)container.TargetObject).KeyValue as BezierPoint;

                            // With no existing point a new one is built and stored in the
                            // keyframe or as the element's start point.
                            if (point == null)
                            {
                                BezierPoint newPoint = new BezierPoint();
                                // Both coordinates are rounded to whole pixels, the same as the
                                // non-curve values.
                                newPoint.Pos = new Point(Math.Round(view.Left, 0), Math.Round(view.Top, 0));

                                Animation bezierAnimation = AnimationHelper.GetExistingAnimation(currentStoryboard, element, "Bézier");
                                // The direction handles are set 10 pixels up-left and down-right
                                // of the point, e.g. Pos (100, 50) gives StartDir (90, 40) and
                                // EndDir (110, 60), and only when an earlier keyframe holds a
                                // curve point.
                                if (AnimationHelper.GetExistingKeyValueBefore(bezierAnimation, myTimeCursor.CurrentTime) is BezierPoint)
                                    newPoint.StartDir = new Point(newPoint.Pos.X - 10d, newPoint.Pos.Y - 10d);
                                if (AnimationHelper.GetExistingKeyValueBefore(bezierAnimation, myTimeCursor.CurrentTime) is BezierPoint)
                                    newPoint.EndDir = new Point(newPoint.Pos.X + 10d, newPoint.Pos.Y + 10d);

                                if (container.TargetObject is KeyFrame)
                                    ((KeyFrame)container.TargetObject).KeyValue = newPoint;
                                else if (container.TargetObject is Element)
                                    AnimationHelper.SetObjectPropertyByName(element, "BezierStart", newPoint);
                            }
                            else
                            {
                                point.Pos = new Point(Math.Round(view.Left, 0), Math.Round(view.Top, 0));
                            }
                        }
                    }
                    else
                    {
                        ApplyDelayedValues(leftDelayedValues[element], "Left", view.Left);
                        ApplyDelayedValues(topDelayedValues[element], "Top", view.Top);
                    }
                }
                else
                {
                    // With no keyframe at the current time, every width keyframe is shifted by the
                    // size change instead.
                    if (!TryUpdateCurrentKeyFrame(element, "Width", view.Width))
                    {
                        // The change is measured against the size stored in elementBounds, so that
                        // entry has to describe the element as it was before the move or resize.
                        double widthDelta = view.Width - elementBounds[element].Width;
                        foreach (KeyFrame keyFrame in widthKeyFrames[element])
                        {
                            if (keyFrame.KeyValue != null)
                                keyFrame.KeyValue = Math.Max(10d, (double)keyFrame.KeyValue + widthDelta);
                        }

                        // The start value is shifted only when that flag is false or when there
                        // are no keyframes to shift.
                        if (!widthKeyAtCurrentTime || widthKeyFrames[element].Count == 0)
                        {
                            // On the main storyboard the element's own property holds the start
                            // value; on any other storyboard it is kept as a hidden start
                            // keyframe.
                            if (currentStoryboard.IsMainStoryboard)
                            {
                                element.Width = Math.Round(Math.Max(10d, element.Width + widthDelta), 0);
                            }
                            else
                            {
                                double startWidth = (double)AnimationHelper.GetHiddenSbStartKeyValue(currentStoryboard, element, "Width");
                                AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, element, "Width", Math.Round(Math.Max(10d, startWidth + widthDelta), 0));
                            }
                        }
                    }

                    if (!TryUpdateCurrentKeyFrame(element, "Height", view.Height))
                    {
                        double heightDelta = view.Height - elementBounds[element].Height;
                        foreach (KeyFrame keyFrame in heightKeyFrames[element])
                        {
                            if (keyFrame.KeyValue != null)
                                keyFrame.KeyValue = Math.Max(10d, (double)keyFrame.KeyValue + heightDelta);
                        }

                        if (!heightKeyAtCurrentTime || heightKeyFrames[element].Count == 0)
                        {
                            if (currentStoryboard.IsMainStoryboard)
                            {
                                element.Height = Math.Round(Math.Max(10d, element.Height + heightDelta), 0);
                            }
                            else
                            {
                                double startHeight = (double)AnimationHelper.GetHiddenSbStartKeyValue(currentStoryboard, element, "Height");
                                AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, element, "Height", Math.Round(Math.Max(10d, startHeight + heightDelta), 0));
                            }
                        }
                    }

                    // An element with a curve animation is moved through its curve points, and its
                    // Left and Top are left unchanged.
                    Animation bezierAnimation = AnimationHelper.GetExistingAnimation(currentStoryboard, element, "Bézier");
                    if (bezierAnimation != null)
                    {
                        double deltaX = view.Left - elementBounds[element].Left;
                        double deltaY = view.Top - elementBounds[element].Top;

                        foreach (KeyFrame keyFrame in bezierKeyFrames[element])
                        {
                            if (keyFrame.KeyValue != null)
                            {
                                // This cast throws if a keyframe in this list holds anything other
                                // than a BezierPoint.
                                BezierPoint point = (BezierPoint)keyFrame.KeyValue;
                                // Only Pos is shifted; the direction handles keep their old
                                // coordinates.
                                point.Pos = new Point(Math.Round(point.Pos.X + deltaX, 0), Math.Round(point.Pos.Y + deltaY, 0));
                            }
                        }

                        if (!bezierKeyAtCurrentTime)
                        {
                            if (currentStoryboard.IsMainStoryboard)
                            {
                                element.BezierStart.Pos = new Point(Math.Round(element.BezierStart.Pos.X + deltaX, 0), Math.Round(element.BezierStart.Pos.Y + deltaY, 0));
                            }
                            else
                            {
                                BezierPoint startPoint = (BezierPoint)AnimationHelper.GetHiddenSbStartKeyValue(currentStoryboard, element, "Bézier");
                                startPoint.Pos = new Point(Math.Round(startPoint.Pos.X + deltaX, 0), Math.Round(startPoint.Pos.Y + deltaY, 0));
                            }
                        }
                    }
                    else
                    {
                        if (!TryUpdateCurrentKeyFrame(element, "Left", view.Left))
                        {
                            double leftDelta = view.Left - elementBounds[element].Left;
                            foreach (KeyFrame keyFrame in leftKeyFrames[element])
                            {
                                if (keyFrame.KeyValue != null)
                                    keyFrame.KeyValue = (double)keyFrame.KeyValue + leftDelta;
                            }

                            if (!leftKeyAtCurrentTime)
                            {
                                if (currentStoryboard.IsMainStoryboard)
                                {
                                    element.Left = Math.Round(element.Left + leftDelta, 0);
                                }
                                else
                                {
                                    double startLeft = (double)AnimationHelper.GetHiddenSbStartKeyValue(currentStoryboard, element, "Left");
                                    AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, element, "Left", Math.Round(startLeft + leftDelta, 0));
                                }
                            }
                        }

                        if (!TryUpdateCurrentKeyFrame(element, "Top", view.Top))
                        {
                            double topDelta = view.Top - elementBounds[element].Top;
                            foreach (KeyFrame keyFrame in topKeyFrames[element])
                            {
                                if (keyFrame.KeyValue != null)
                                    keyFrame.KeyValue = (double)keyFrame.KeyValue + topDelta;
                            }

                            if (!topKeyAtCurrentTime)
                            {
                                if (currentStoryboard.IsMainStoryboard)
                                {
                                    element.Top = Math.Round(element.Top + topDelta, 0);
                                }
                                else
                                {
                                    double startTop = (double)AnimationHelper.GetHiddenSbStartKeyValue(currentStoryboard, element, "Top");
                                    AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, element, "Top", Math.Round(startTop + topDelta, 0));
                                }
                            }
                        }
                    }
                }

                // A geometry gets a new GeometryData holding only the stroke thickness and colors
                // of its current value; the geometry handler then works from that.
                if (element is EGeometry)
                {
                    GeometryData currentData = (GeometryData)currentStoryboard.GetPropertyValue(myTimeCursor.CurrentTime, element, AnimatableProperties.Instance.GetPropertyByName("GeometryData"));
                    GeometryData geometryData = new GeometryData();
                    geometryData.StrokeThickness = currentData.StrokeThickness;
                    geometryData.FillColor = currentData.FillColor;
                    geometryData.StrokeColor = currentData.StrokeColor;

                    if (IsInRecordMode)
                        AnimationHelper.SetValueInRecordMode(currentStoryboard, element, "GeometryData", geometryData, myTimeCursor.CurrentTime);
                    else
                        AnimationHelper.SetValueInNormalMode(currentStoryboard, element, "GeometryData", geometryData, myTimeCursor.CurrentTime);

                    AnimationHelper.HandleGeometryChanged((EGeometry)element, currentStoryboard, true);
                    geometryChanged = true;
                }
            }

            // These per-transform maps are cleared once every element has been handled. The next
            // transform has to fill them again before this handler runs.
            leftKeyFrames = null;
            topKeyFrames = null;
            bezierKeyFrames = null;
            widthKeyFrames = null;
            heightKeyFrames = null;
            elementBounds = null;

            // Ends the undo batch, so all the changes above undo together as one step, including
            // when no element was changed.
            UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();

            if (geometryChanged)
                await DisplayScene(myTimeCursor.CurrentTime);
        }

        /// <summary>
        /// Writes the rounded values recorded for a property into their target elements or keyframes.
        /// </summary>
        private void ApplyDelayedValues(List<DelayedValueContainer> containers, string propertyName, double endValue)
        {
            foreach (DelayedValueContainer container in containers)
            {
                object value = container.Value;
                // A null value becomes an empty string here, so it never matches the marker.
                if ((value?.ToString() ?? "") == "endvalue")
                    value = endValue;
                // Any value that is not "endvalue" has to be a boxed double, otherwise this cast
                // throws.
                value = Math.Round((double)value, 0);

                if (container.TargetObject is Element)
                {
                    if (currentStoryboard.IsMainStoryboard)
                        AnimationHelper.SetObjectPropertyByName(container.TargetObject, propertyName, value);
                    else
                        AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, (Element)container.TargetObject, propertyName, value);
                }
                else if (container.TargetObject is KeyFrame)
                {
                    ((KeyFrame)container.TargetObject).KeyValue = value;
                }
            }
        }

        /// <summary>
        /// Sets the keyframe at the current time of the property's animation, if there is one.
        /// </summary>
        private bool TryUpdateCurrentKeyFrame(Element element, string propertyName, double value)
        {
            // False means the caller has to shift all keyframes and the start value itself.
            Animation animation = AnimationHelper.GetExistingAnimation(currentStoryboard, element, propertyName);
            if (animation == null)
                return false;

            KeyFrame keyFrame = AnimationHelper.GetExistingKeyFrame(animation, myTimeCursor.CurrentTime);
            if (keyFrame == null)
                return false;

            // Math.Round without a digit count rounds to the nearest even number on a tie, e.g.
            // 12.5 gives 12, the same as rounding to 0 digits elsewhere.
            keyFrame.KeyValue = Math.Round(value);
            return true;
        }

        /// <summary>
        /// Loads the scene for the given time.
        /// </summary>
        private async Task<bool> LoadSceneAtTimeAsync(TimeSpan time)
        {
            return await PositionElementsInBrowserAsync(time);
        }

        /// <summary>
        /// Renders the scene for the given time and refreshes the visible element views.
        /// </summary>
        private async Task<bool> RenderSceneAsync(TimeSpan time)
        {
            string html = GetSceneHtml(time);
            // The views are refreshed only after the HTML has finished loading.
            await webControl.DoLoadHTML(html);

            foreach (ElementView view in elementViews)
            {
                // Collapsed views are skipped and keep their old state.
                if (view.Visibility == Visibility.Collapsed)
                    continue;

                Element element = FindElement(view.Id);
                UpdateElementViewBounds(view, element);
            }

#if false // lastTimer and BatchBuildForm are declared nowhere and nothing sets the flag
            if (lastTimer)
            {
                // The flag is cleared before the call, so BatchBuildForm runs once for each time
                // it is set.
                lastTimer = false;
                BatchBuildForm();
            }
#endif

            return true;
        }
    }
}
