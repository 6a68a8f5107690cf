using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Xaml;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Shapes;
using System.Windows.Controls;
using A5Model.Model;
using Xceed.Wpf.Toolkit;
using System.Threading.Tasks;
using System.Windows.Media;
using MonitoredUndo;
using System.Windows.Resources;
using System.Reflection;
using System.Collections.Generic;
using Animator.Model;
using Animator.Classes;
using Animator.Interfaces;
using System.Windows.Media.Imaging;
using Animator.Properties;
using Animator.View;
using Animator.Events;

namespace Animator
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {

        #region Event Handlers

        /// <summary>
        /// Opens an undo batch for the whole resize and snapshots each selected, unlocked element's
        /// rectangle and animation state. In record mode it keeps the values to write at the
        /// current time. Otherwise it keeps the existing keyframes (the one at the current time, or
        /// all of them) to adjust on completion. Groups and locked elements are skipped.
        /// </summary>
        private void elV_ResizeStarted(object sender, EventArgs e)
        {
            UndoService.Current[MyUndoRoot.Instance].BeginChangeSetBatch(Properties.Resources.Größeändern, true);
            leftKeyFrames = new Dictionary<Element, List<KeyFrame>>();
            topKeyFrames = new Dictionary<Element, List<KeyFrame>>();
            bezierKeyFrames = new Dictionary<Element, List<KeyFrame>>();
            widthKeyFrames = new Dictionary<Element, List<KeyFrame>>();
            heightKeyFrames = new Dictionary<Element, List<KeyFrame>>();

            leftDelayedValues = new Dictionary<Element, List<DelayedValueContainer>>();
            topDelayedValues = new Dictionary<Element, List<DelayedValueContainer>>();
            bezierDelayedValues = new Dictionary<Element, List<DelayedValueContainer>>();
            widthDelayedValues = new Dictionary<Element, List<DelayedValueContainer>>();
            heightDelayedValues = new Dictionary<Element, List<DelayedValueContainer>>();

            elementBounds = new Dictionary<Element, Rect>();

            foreach (var item in designerCanvas.SelectionService.CurrentSelection)
            {
                var elV = item as ElementView;
                var renderObject = FindElement(elV.Id);

                // The resize applies to the button's active state object, not to the button
                // itself. A non-Normal state also prevents recording of values, so the non-record
                // branch is taken.
                if (renderObject is ElementGroup || renderObject.IsLocked)
                    continue;

                var isPressOverride = false;
                if (renderObject is EButton)
                {
                    if (((EButton)renderObject).CurrentButtonState != EButton.ButtonStates.Normal)
                        isPressOverride = true;

                    renderObject = ((EButton)renderObject).CurrentButton;
                }

                elementBounds.Add(renderObject, new Rect(elV.Left, elV.Top, elV.Width, elV.Height));

                var animBezier = AnimationHelper.GetExistingAnimation(currentStoryboard, renderObject, "Bézier");


                // Every record-mode dictionary gets a key now, even with a null value, so that
                // ResizeCompleted visits each element and takes its null branch when nothing was
                // collected.
                if (IsInRecordMode && !isPressOverride)
                {
                    leftDelayedValues.Add(renderObject, null);
                    topDelayedValues.Add(renderObject, null);
                    if (animBezier != null)
                        bezierDelayedValues.Add(renderObject, null);
                    widthDelayedValues.Add(renderObject, null);
                    heightDelayedValues.Add(renderObject, null);

                    #region Left

                    var animLeft = AnimationHelper.GetOrCreateAnimation(currentStoryboard, renderObject, "Left");

                    // In a storyboard other than the main one, an animation with no keys first
                    // receives the current value as its hidden start value, so interpolation has a
                    // starting point.
                    if ((animLeft == null || animLeft.KeyFrames == null || animLeft.KeyFrames.Count == 0) && !currentStoryboard.IsMainStoryboard)
                    {
                        AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, renderObject, "Left", elV.Left);
                    }

                    #endregion

                    #region Top

                    var animTop = AnimationHelper.GetOrCreateAnimation(currentStoryboard, renderObject, "Top");

                    if ((animTop == null || animTop.KeyFrames == null || animTop.KeyFrames.Count == 0) && !currentStoryboard.IsMainStoryboard)
                    {
                        AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, renderObject, "Top", elV.Top);
                    }

                    #endregion

                    #region Bezier

                    if (animBezier != null)
                    {
                        if ((animBezier.KeyFrames == null || animBezier.KeyFrames.Count == 0) && !currentStoryboard.IsMainStoryboard)
                        {
                            var startBP = new BezierPoint();
                            startBP.Pos = new Point(elV.Left, elV.Top);
                            // The default control direction is offset 10,10 from the position, so
                            // the curve's start tangent is not zero-length.
                            startBP.StartDir = new Point(startBP.Pos.X + 10, startBP.Pos.Y + 10);
                            AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, renderObject, "Bézier", startBP);
                        }
                    }

                    #endregion

                    #region Width

                    var animWidth = AnimationHelper.GetOrCreateAnimation(currentStoryboard, renderObject, "Width");

                    if ((animWidth == null || animWidth.KeyFrames == null || animWidth.KeyFrames.Count == 0) && !currentStoryboard.IsMainStoryboard)
                    {
                        AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, renderObject, "Width", elV.Width);
                    }

                    #endregion

                    #region Height

                    var animHeight = AnimationHelper.GetOrCreateAnimation(currentStoryboard, renderObject, "Height");

                    if ((animHeight == null || animHeight.KeyFrames == null || animHeight.KeyFrames.Count == 0) && !currentStoryboard.IsMainStoryboard)
                    {
                        AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, renderObject, "Height", elV.Height);
                    }

                    #endregion

                    var leftValues = AnimationHelper.GetObjectsToSetValueInRecordMode(currentStoryboard, renderObject, "Left", "endvalue", myTimeCursor.CurrentTime);
                    var topValues = AnimationHelper.GetObjectsToSetValueInRecordMode(currentStoryboard, renderObject, "Top", "endvalue", myTimeCursor.CurrentTime);
                    var widthValues = AnimationHelper.GetObjectsToSetValueInRecordMode(currentStoryboard, renderObject, "Width", "endvalue", myTimeCursor.CurrentTime);
                    var heightValues = AnimationHelper.GetObjectsToSetValueInRecordMode(currentStoryboard, renderObject, "Height", "endvalue", myTimeCursor.CurrentTime);

                    leftDelayedValues[renderObject] = leftValues;
                    topDelayedValues[renderObject] = topValues;
                    widthDelayedValues[renderObject] = widthValues;
                    heightDelayedValues[renderObject] = heightValues;

                    if (animBezier != null)
                    {
                        var bezierValues = AnimationHelper.GetObjectsToSetValueInRecordMode(currentStoryboard, renderObject, "Bézier", "endvalue", myTimeCursor.CurrentTime);
                        bezierDelayedValues[renderObject] = bezierValues;
                    }
                }
                else
                {
                    leftKeyFrames.Add(renderObject, new List<KeyFrame>());
                    topKeyFrames.Add(renderObject, new List<KeyFrame>());
                    if (animBezier != null)
                        bezierKeyFrames.Add(renderObject, new List<KeyFrame>());
                    widthKeyFrames.Add(renderObject, new List<KeyFrame>());
                    heightKeyFrames.Add(renderObject, new List<KeyFrame>());


                    #region Left

                    var animLeft = AnimationHelper.GetOrCreateAnimation(currentStoryboard, renderObject, "Left");

                    if ((animLeft == null || animLeft.KeyFrames == null || animLeft.KeyFrames.Count == 0) && !currentStoryboard.IsMainStoryboard)
                    {
                        AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, renderObject, "Left", elV.Left);
                    }

                    if (animLeft != null)
                    {
                        // A key with a value at the current time means only that key is adjusted.
                        // Otherwise every key of the animation is. The flags set here come from
                        // the last element visited and then apply to all elements.
                        var key = AnimationHelper.GetExistingKeyFrame(animLeft, myTimeCursor.CurrentTime);
                        if (key != null && key.KeyValue != null)
                        {
                            leftKeyFrames[renderObject].Add(key);
                            leftKeyAtCurrentTime = true;
                        }
                        else
                        {
                            leftKeyFrames[renderObject].AddRange(animLeft.KeyFrames);
                            leftKeyAtCurrentTime = false;
                        }
                    }

                    #endregion

                    #region Top

                    var animTop = AnimationHelper.GetOrCreateAnimation(currentStoryboard, renderObject, "Top");

                    if ((animTop == null || animTop.KeyFrames == null || animTop.KeyFrames.Count == 0) && !currentStoryboard.IsMainStoryboard)
                    {
                        AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, renderObject, "Top", elV.Top);
                    }

                    if (animTop != null)
                    {
                        var key = AnimationHelper.GetExistingKeyFrame(animTop, myTimeCursor.CurrentTime);
                        if (key != null && key.KeyValue != null)
                        {
                            topKeyFrames[renderObject].Add(key);
                            topKeyAtCurrentTime = true;
                        }
                        else
                        {
                            topKeyFrames[renderObject].AddRange(animTop.KeyFrames);
                            topKeyAtCurrentTime = false;
                        }
                    }

                    #endregion

                    #region Bezier

                    if (animBezier != null)
                    {
                        if ((animBezier.KeyFrames == null || animBezier.KeyFrames.Count == 0) && !currentStoryboard.IsMainStoryboard)
                        {
                            var startBP = new BezierPoint();
                            startBP.Pos = new Point(elV.Left, elV.Top);
                            startBP.StartDir = new Point(startBP.Pos.X + 10, startBP.Pos.Y + 10);
                            AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, renderObject, "Bézier", startBP);
                        }

                        var key = AnimationHelper.GetExistingKeyFrame(animBezier, myTimeCursor.CurrentTime);
                        if (key != null && key.KeyValue != null)
                        {
                            bezierKeyFrames[renderObject].Add(key);
                            bezierKeyAtCurrentTime = true;
                        }
                        else
                        {
                            bezierKeyFrames[renderObject].AddRange(animBezier.KeyFrames);
                            bezierKeyAtCurrentTime = false;
                        }
                    }


                    #endregion

                    #region Width

                    var animWidth = AnimationHelper.GetOrCreateAnimation(currentStoryboard, renderObject, "Width");

                    if ((animWidth == null || animWidth.KeyFrames == null || animWidth.KeyFrames.Count == 0) && !currentStoryboard.IsMainStoryboard)
                    {
                        AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, renderObject, "Width", elV.Width);
                    }

                    if (animWidth != null)
                    {
                        var key = AnimationHelper.GetExistingKeyFrame(animWidth, myTimeCursor.CurrentTime);
                        if (key != null && key.KeyValue != null)
                        {
                            widthKeyFrames[renderObject].Add(key);
                            widthKeyAtCurrentTime = true;
                        }
                        else
                        {
                            widthKeyFrames[renderObject].AddRange(animWidth.KeyFrames);
                            widthKeyAtCurrentTime = false;
                        }
                    }

                    #endregion

                    #region Height

                    var animHeight = AnimationHelper.GetOrCreateAnimation(currentStoryboard, renderObject, "Height");

                    if ((animHeight == null || animHeight.KeyFrames == null || animHeight.KeyFrames.Count == 0) && !currentStoryboard.IsMainStoryboard)
                    {
                        AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, renderObject, "Height", elV.Height);
                    }

                    if (animHeight != null)
                    {
                        var key = AnimationHelper.GetExistingKeyFrame(animHeight, myTimeCursor.CurrentTime);
                        if (key != null && key.KeyValue != null)
                        {
                            heightKeyFrames[renderObject].Add(key);
                            heightKeyAtCurrentTime = true;
                        }
                        else
                        {
                            heightKeyFrames[renderObject].AddRange(animHeight.KeyFrames);
                            heightKeyAtCurrentTime = false;
                        }
                    }
                    #endregion

                }
            }
        }

        /// <summary>
        /// Mirrors each resize step into the browser stage and the WPF canvas. Values are truncated
        /// to whole pixels for the script. A null sender fails at the first format call.
        /// </summary>
        private void elV_Resizing(object sender, EventArgs e)
        {
            var elV = sender as ElementView;
            if (elV != null && elV.Element is ElementGroup)
                return;
            webControl.ExecuteJS(string.Format("document.getElementById('{0}').style.left = '{1}px'", elV.Id, (int)elV.Left), null);
            Canvas.SetLeft(elV, elV.Left);
            webControl.ExecuteJS(string.Format("document.getElementById('{0}').style.top = '{1}px'", elV.Id, (int)elV.Top), null);
            Canvas.SetTop(elV, elV.Top);
            webControl.ExecuteJS(string.Format("document.getElementById('{0}').style.width = '{1}px'", elV.Id, (int)elV.Width), null);
            webControl.ExecuteJS(string.Format("document.getElementById('{0}').style.height = '{1}px'", elV.Id, (int)elV.Height), null);
        }

#if false // left out: needs members of another version (GetFrame, SetAnimation, Testlog, ...); OnTransformCompleted (MainWindow.TransformCompleted) does this job
        /// <summary>
        /// Writes the new geometry back. Elements with values collected in record mode get
        /// keyframes, and the first value is replaced by the current property value. Elements
        /// without values get a single key at nullfloat. The kept keyframes are then adjusted.
        /// </summary>
        private async void elV_ResizeCompleted(object sender, EventArgs e)
        {
            #region Test Left

            var leftElements = leftDelayedValues.Keys.ToList();

            foreach (var element in leftElements)
            {
                var animation = AnimationHelper.GetOrCreateAnimation(currentStoryboard, element, "Left");
                if (leftDelayedValues[element] != null && leftDelayedValues[element].Count > 0)
                {
                    int count = 0;
                    foreach (var value in leftDelayedValues[element])
                    {
                        var tmp = value;
                        // Only the first collected value is refreshed from the element's current
                        // state. Later entries keep the values computed when the resize began.
                        if (count == 0)
                        {
                            tmp = new DelayedValueContainer(value.Key, (double)designerCanvas.GetPropertyValue(nullfloat, element, Model.AnimatableProperties.Instance.GetPropertyByName("Left")));
                        }

                        element.HasAnimations = true;

                        var key = element.GetFrame(tmp.Key.Time, animation);

                        currentStoryboard.SetAnimation(key, tmp.Key, tmp.Value);

                        count++;
                    }
                }
                else
                {
                    var time = nullfloat;
                    object value = (double)designerCanvas.GetPropertyValue(nullfloat, element, Model.AnimatableProperties.Instance.GetPropertyByName("Left"));
                    var keyFrame = currentStoryboard.GetKeyFrame(element, element.GetProperty(animation), time, value);
                    currentStoryboard.SetAnimation(keyFrame, time, value);
                }
            }

            #endregion

            #region Test Top

            var topElements = topDelayedValues.Keys.ToList();

            foreach (var element in topElements)
            {
                var animation = AnimationHelper.GetOrCreateAnimation(currentStoryboard, element, "Top");
                if (topDelayedValues[element] != null && topDelayedValues[element].Count > 0)
                {
                    int count = 0;
                    foreach (var value in topDelayedValues[element])
                    {
                        var tmp = value;
                        if (count == 0)
                        {
                            tmp = new DelayedValueContainer(value.Key, (double)designerCanvas.GetPropertyValue(nullfloat, element, Model.AnimatableProperties.Instance.GetPropertyByName("Top")));
                        }

                        element.HasAnimations = true;

                        var key = element.GetFrame(tmp.Key.Time, animation);

                        currentStoryboard.SetAnimation(key, tmp.Key, tmp.Value);

                        count++;
                    }
                }
                else
                {
                    var time = nullfloat;
                    object value = (double)designerCanvas.GetPropertyValue(nullfloat, element, Model.AnimatableProperties.Instance.GetPropertyByName("Top"));
                    var keyFrame = currentStoryboard.GetKeyFrame(element, element.GetProperty(animation), time, value);
                    currentStoryboard.SetAnimation(keyFrame, time, value);
                }
            }

            #endregion

            #region Test Bézier

            var bezierElements = bezierDelayedValues.Keys.ToList();

            foreach (var element in bezierElements)
            {
                var animation = AnimationHelper.GetOrCreateAnimation(currentStoryboard, element, "Bézier");
                if (bezierDelayedValues[element] != null && bezierDelayedValues[element].Count > 0)
                {
                    int count = 0;
                    foreach (var value in bezierDelayedValues[element])
                    {
                        var tmp = value;
                        if (count == 0)
                        {
                            var currentBP = (BezierPoint)designerCanvas.GetPropertyValue(nullfloat, element, Model.AnimatableProperties.Instance.GetPropertyByName("Bézier"));
                            // When there is no current Bézier value, an empty animated point is
                            // used, so the key does not get a null value.
                            if (currentBP != null)
                                tmp = new DelayedValueContainer(value.Key, currentBP.Clone());
                            else
                                tmp = new DelayedValueContainer(value.Key, new BezierPoint() { Animated = true });
                        }

                        element.HasAnimations = true;

                        var key = element.GetFrame(tmp.Key.Time, animation);

                        currentStoryboard.SetAnimation(key, tmp.Key, tmp.Value);

                        count++;
                    }
                }
                else
                {
                    var time = nullfloat;

                    object value = (BezierPoint)designerCanvas.GetPropertyValue(nullfloat, element, Model.AnimatableProperties.Instance.GetPropertyByName("Bézier"));
                    if (value != null)
                        value = ((BezierPoint)value).Clone();

                    var keyFrame = currentStoryboard.GetKeyFrame(element, element.GetProperty(animation), time, value);
                    currentStoryboard.SetAnimation(keyFrame, time, value);
                }
            }

            #endregion

            #region Test Width

            var widthElements = widthDelayedValues.Keys.ToList();

            foreach (var element in widthElements)
            {
                var animation = AnimationHelper.GetOrCreateAnimation(currentStoryboard, element, "Width");
                if (widthDelayedValues[element] != null && widthDelayedValues[element].Count > 0)
                {
                    int count = 0;
                    foreach (var value in widthDelayedValues[element])
                    {
                        var tmp = value;
                        if (count == 0)
                        {
                            tmp = new DelayedValueContainer(value.Key, (double)designerCanvas.GetPropertyValue(nullfloat, element, Model.AnimatableProperties.Instance.GetPropertyByName("Width")));
                        }

                        element.HasAnimations = true;

                        var key = element.GetFrame(tmp.Key.Time, animation);

                        currentStoryboard.SetAnimation(key, tmp.Key, tmp.Value);

                        count++;
                    }
                }
                else
                {
                    var time = nullfloat;
                    object value = (double)designerCanvas.GetPropertyValue(nullfloat, element, Model.AnimatableProperties.Instance.GetPropertyByName("Width"));
                    var keyFrame = currentStoryboard.GetKeyFrame(element, element.GetProperty(animation), time, value);
                    currentStoryboard.SetAnimation(keyFrame, time, value);
                }
            }

            #endregion

            #region Test Height

            var heightElements = heightDelayedValues.Keys.ToList();

            foreach (var element in heightElements)
            {
                var animation = AnimationHelper.GetOrCreateAnimation(currentStoryboard, element, "Height");
                if (heightDelayedValues[element] != null && heightDelayedValues[element].Count > 0)
                {
                    int count = 0;
                    foreach (var value in heightDelayedValues[element])
                    {
                        var tmp = value;
                        if (count == 0)
                        {
                            tmp = new DelayedValueContainer(value.Key, (double)designerCanvas.GetPropertyValue(nullfloat, element, Model.AnimatableProperties.Instance.GetPropertyByName("Height")));
                        }

                        element.HasAnimations = true;

                        var key = element.GetFrame(tmp.Key.Time, animation);

                        currentStoryboard.SetAnimation(key, tmp.Key, tmp.Value);

                        count++;
                    }
                }
                else
                {
                    var time = nullfloat;
                    object value = (double)designerCanvas.GetPropertyValue(nullfloat, element, Model.AnimatableProperties.Instance.GetPropertyByName("Height"));
                    var keyFrame = currentStoryboard.GetKeyFrame(element, element.GetProperty(animation), time, value);
                    currentStoryboard.SetAnimation(keyFrame, time, value);
                }
            }

            #endregion

            #region Kind Of Template
            if (leftKeyAtCurrentTime && IsInRecordMode)
            {
                foreach (var element in leftKeyFrames)
                {
                    bool widthChanged, leftChanged;
                    widthChanged = leftChanged = false;

                    var animLeft = AnimationHelper.GetOrCreateAnimation(currentStoryboard, element.Key, "Left");
                    var animWidth = AnimationHelper.GetOrCreateAnimation(currentStoryboard, element.Key, "Width");

                    foreach (var key in element.Value)
                    {
                        // A numeric Left key takes the current value in record mode. Otherwise it
                        // moves toward the current value by the fraction (1 - EmbedProject). For
                        // example, old 100, current 200 and EmbedProject 0.25 give 175.
                        var currentLeft = (double)designerCanvas.GetPropertyValue(myTimeCursor.CurrentTime, element.Key, Model.AnimatableProperties.Instance.GetPropertyByName("Left"));

                        if (key.KeyValue is double oldLeft && !runAction)
                        {
                            if (oldLeft != currentLeft || (heightKeyAtCurrentTime && topKeyAtCurrentTime))
                                leftChanged = true;

                            if (IsInRecordMode)
                            {
                                key.KeyValue = currentLeft;
                                EmitUnicodeemergencyEscape(element.Key, key);
                            }
                            else
                            {
                                key.KeyValue = oldLeft + ((currentLeft - oldLeft) * (1 - EmbedProject));
                            }
                        }

                        // The Width key is matched to the Left key by time. Without a match, value
                        // is null and the Width frame takes the current width.
                        var value = widthKeyFrames[element.Key].FirstOrDefault(v => v.Time == key.Time);
                        var currentWidth = (double)designerCanvas.GetPropertyValue(myTimeCursor.CurrentTime, element.Key, Model.AnimatableProperties.Instance.GetPropertyByName("Width"));
                        if (value != null && value.KeyValue is double oldWidth && !runAction)
                        {
                            if (oldWidth != currentWidth || (heightKeyAtCurrentTime && topKeyAtCurrentTime))
                                widthChanged = true;

                            if (IsInRecordMode)
                            {
                                value.KeyValue = currentWidth;
                                DecryptBin(element.Key, value);
                            }
                            else
                            {
                                value.KeyValue = oldWidth + ((currentWidth - oldWidth) * (1 - EmbedProject));
                            }
                        }

                        var frameLeft = element.Key.GetFrame(key.Time, animLeft);
                        var frameWidth = element.Key.GetFrame(key.Time, animWidth);

                        currentStoryboard.SetAnimation(frameLeft, key.Time, key.KeyValue);
                        currentStoryboard.SetAnimation(frameWidth, key.Time, value?.KeyValue ?? currentWidth);
                    }

                    // When neither Left nor Width changed, Testlog is run on the Left animation.
                    if (!(leftChanged || widthChanged) && IsInRecordMode)
                        Testlog(element.Key, animLeft);
                }
            }
            #endregion

            #region Test BezierPoint

            if (bezierKeyAtCurrentTime && IsInRecordMode)
            {
                foreach (var element in bezierKeyFrames)
                {
                    var animation = AnimationHelper.GetOrCreateAnimation(currentStoryboard, element.Key, "Bézier");

                    var bezierChange = (BezierPoint)designerCanvas.GetPropertyValue(myTimeCursor.CurrentTime, element.Key, Model.AnimatableProperties.Instance.GetPropertyByName("Bézier"));

                    foreach (var key in element.Value)
                    {
                        // A missing Bézier value falls back to a point at the element's position.
                        // Each key gets its own clone, so the keys do not share one instance.
                        if (bezierChange == null)
                            bezierChange = new BezierPoint() { Pos = new Point(element.Key.Left, element.Key.Top) };

                        key.KeyValue = bezierChange.Clone();

                        var frame = element.Key.GetFrame(key.Time, animation);
                        currentStoryboard.SetAnimation(frame, key.Time, key.KeyValue);
                    }

                    Testlog(element.Key, animation);
                }
            }

            #endregion

            UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
        }

#endif
        #endregion

        #region Mahcine

        /// <summary>
        /// Instantiates an element from a type name through its parameterless constructor. Names
        /// starting with "AddOn" resolve in the add-on assembly keyed by the text before the first
        /// dot. Other names resolve in the model assembly. An unknown name fails at the type lookup
        /// before the null check is reached.
        /// </summary>
        private Element CreateElement(string data, Point geometry)
        {
            Assembly assembly = null;

            if (data.StartsWith("AddOn"))
            {
                var name = data.Substring(0, data.IndexOf("."));
                assembly = dynamicManagedAssemblies[name];
            }
            else
            {
                assembly = Assembly.GetAssembly(typeof(Element));
            }

            var type = assembly.GetType(data);
            var element = (Element)type.GetConstructor(Type.EmptyTypes).Invoke(null);

            if (element == null)
                throw new Exception("Unknown object type: " + data);

            // -- Set Properties
            element.Name = element.TypeDisplayname + " #" + (currentScene.Elements.Count + 1);
            element.Left = geometry.X;
            element.Top = geometry.Y;
            // Placed one above the highest z-index at time zero. Button states share the index so
            // they stack with the button.
            element.ZIndex = GetHighestZIndex(TimeSpan.Zero) + 1;
            if (element is EButton)
            {
                ((EButton)element).HoverState.ZIndex = element.ZIndex;
                ((EButton)element).PressedState.ZIndex = element.ZIndex;
            }

            currentScene.Elements.Add(element);

            this.AddDefaultAnimations(element);

            return element;
        }

        private void AddDefaultAnimations(Element element)
        {
            if (element is EVideo || element is ESound)
            {
                var animPlaying = new Animation();
                animPlaying.Element = element;
                animPlaying.Property = AnimatableProperties.Instance.GetPropertyByName("Playing");
                animPlaying.Storyboard = currentStoryboard;
                currentStoryboard.Animations.Add(animPlaying);
            }

            var animLeft = new Animation();
            animLeft.Element = element;
            animLeft.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
            animLeft.Storyboard = currentStoryboard;
            currentStoryboard.Animations.Add(animLeft);

            var animTop = new Animation();
            animTop.Element = element;
            animTop.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
            animTop.Storyboard = currentStoryboard;
            currentStoryboard.Animations.Add(animTop);

            // In record mode at a time other than zero, add keyframes at the current time and make the element appear there
            if (myTimeCursor.CurrentTime != TimeSpan.Zero && IsInRecordMode)
            {
                var keyLeft = AnimationHelper.GetOrCreateKeyFrame(animLeft, myTimeCursor.CurrentTime);
                keyLeft.KeyValue = element.Left;

                var keyTop = AnimationHelper.GetOrCreateKeyFrame(animTop, myTimeCursor.CurrentTime);
                keyTop.KeyValue = element.Top;

                element.Visible = false;
                var animVisible = AnimationHelper.GetOrCreateAnimation(currentStoryboard, element, "Visible", true, false);

                var keyVisible = AnimationHelper.GetOrCreateKeyFrame(animVisible, myTimeCursor.CurrentTime);
                keyVisible.KeyValue = true;
            }
        }

        /// <summary>
        /// Builds the stage pane for an element and subscribes every pane and element event.
        /// RemoveElementView must detach exactly these handlers, or removed elements stay referenced.
        /// </summary>
        private void AddElementView(Element element)
        {
            // -- Set current Scene
            element.Scene = currentScene;

            var pane = new ElementView(element);
            pane.Id = element.Id;
            pane.ParentID = element.ParentId;
            pane.Left = element.Left;
            pane.Top = element.Top;
            pane.ZIndex = element.ZIndex;
            pane.Width = element.Width;
            pane.Height = element.Height;
            pane.Background = new SolidColorBrush(System.Windows.Media.Colors.Beige);
            pane.IsGroup = element is ElementGroup;

            Grid gridDock = new Grid();
            gridDock.IsHitTestVisible = false;

            pane.Content = gridDock;

            pane.PropertyChanged += new PropertyChangedEventHandler(elementView_PropertyChanged);
            pane.IsInEditModeChanging += new EventHandler(elV_IsInEditModeChanging);
            pane.DragCompleted += new EventHandler(eView_DragCompleted);
            pane.DragStarted += new EventHandler(eView_DragStarted);
            pane.Dragging += new EventHandler(eView_Dragging);
            pane.ResizeStarted += elV_ResizeStarted;
            pane.Resizing += elV_Resizing;
            pane.ResizeCompleted += OnTransformCompleted;
            pane.ButtonStateChanging += new EventHandler<ButtonStateEventArgs>(elV_ButtonStateChanging);
            pane.ButtonStateChanged += new EventHandler<ButtonStateEventArgs>(elV_ButtonStateChanged);
            // Content edited in the browser is written back when edit mode or the button state is left.
            pane.IsInEditModeChanging += ElementView_OnEditContentChanged;
            pane.ButtonStateChanging += ElementView_OnButtonStateChanged;

            designerCanvas.AddElement(pane);
            elementViews.Add(pane);

            Canvas.SetLeft(pane, pane.Left);
            Canvas.SetTop(pane, pane.Top);

            element.PropertyChanged += new PropertyChangedEventHandler(Element_OnPropertyChanged);
            if (element is EButton)
            {
                ((EButton)element).HoverState.PropertyChanged += new PropertyChangedEventHandler(Element_OnPropertyChanged);
                ((EButton)element).PressedState.PropertyChanged += new PropertyChangedEventHandler(Element_OnPropertyChanged);
            }
        }

        /// <summary>
        /// Detaches what AddElementView attached. A pane that cannot be found is skipped, but the
        /// element handlers are still removed.
        /// </summary>
        private void RemoveElementView(Element element)
        {
            element.PropertyChanged -= new PropertyChangedEventHandler(Element_OnPropertyChanged);
            if (element is EButton)
            {
                ((EButton)element).HoverState.PropertyChanged -= new PropertyChangedEventHandler(Element_OnPropertyChanged);
                ((EButton)element).PressedState.PropertyChanged -= new PropertyChangedEventHandler(Element_OnPropertyChanged);
            }

            var pane = FindElementView(element.Id);
            if (pane != null)
            {
                elementViews.Remove(pane);
                designerCanvas.RemoveElement(pane);

                pane.PropertyChanged -= new PropertyChangedEventHandler(elementView_PropertyChanged);
                pane.IsInEditModeChanging -= new EventHandler(elV_IsInEditModeChanging);
                pane.DragCompleted -= new EventHandler(eView_DragCompleted);
                pane.DragStarted -= new EventHandler(eView_DragStarted);
                pane.Dragging -= new EventHandler(eView_Dragging);
                pane.ResizeStarted -= elV_ResizeStarted;
                pane.Resizing -= elV_Resizing;
                pane.ResizeCompleted -= OnTransformCompleted;
                pane.ButtonStateChanging -= new EventHandler<ButtonStateEventArgs>(elV_ButtonStateChanging);
                pane.ButtonStateChanged -= new EventHandler<ButtonStateEventArgs>(elV_ButtonStateChanged);
                pane.IsInEditModeChanging -= ElementView_OnEditContentChanged;
                pane.ButtonStateChanging -= ElementView_OnButtonStateChanged;
            }
        }

        private void AddSymbol()
        {
        }

        public async Task<bool> DisplayScene(TimeSpan time)
        {
            if (currentStoryboard.GetPropertyValue(time, null, AnimatableProperties.Instance.GetPropertyByName("Visible")) != null)
            {
                // The scene's visibility at this time is applied before positions and content, so
                // a hidden scene does not show up while it rebuilds.
                webControl.ExecuteJS(string.Format("document.getElementById('app').style.visibility = '{0}'", (bool)currentStoryboard.GetPropertyValue(time, currentScene, "Visible") ? "visible" : "hidden"), null);
            }

            await PositionElementsInBrowserAsync(time);

            webControl.ExecuteJS(string.Format("document.getElementById('hover').focus()"), null);

            var html = GetSceneHtml(time);

            // Clears to a transparent color and waits 100 ms before the new HTML replaces the
            // stage. With no HTML, an empty focusable body is loaded so the 'hover' focus target
            // exists.
#if false // CefSharpBrowser has no ForeColor
            webControl.ForeColor = "#00000000";
#endif
            await Task.Delay(100);

            if (!string.IsNullOrEmpty(html))
                await webControl.DoLoadHTML(html);
            else
                await webControl.DoLoadHTML("<body id=\"hover\" style=\"min-height: 100%;\" /  tabindex=\"1\">");

            return true;
        }

        private async Task<bool> PositionElementsInBrowserAsync(TimeSpan time)
        {
            foreach (Element item in currentScene.Elements)
            {
                // Positions are truncated to whole pixels. This requires the value to be a boxed
                // double, or the cast throws.
                double left = (double)currentStoryboard.GetPropertyValue(time, item, AnimatableProperties.Instance.GetPropertyByName("Left"), true);
                double top = (double)currentStoryboard.GetPropertyValue(time, item, AnimatableProperties.Instance.GetPropertyByName("Top"), true);

                webControl.ExecuteJS(string.Format("document.getElementById('{0}').style.left = '{1}px'", item.Id, (int)left), null);
                webControl.ExecuteJS(string.Format("document.getElementById('{0}').style.top = '{1}px'", item.Id, (int)top), null);
            }

            return true;
        }

        private void PositionElementsInBrowser(TimeSpan time)
        {
            foreach (Element item in currentScene.Elements)
            {
                double left = (double)currentStoryboard.GetPropertyValue(time, item, AnimatableProperties.Instance.GetPropertyByName("Left"), true);
                double top = (double)currentStoryboard.GetPropertyValue(time, item, AnimatableProperties.Instance.GetPropertyByName("Top"), true);

                webControl.ExecuteJS(string.Format("document.getElementById('{0}').style.left = '{1}px'", item.Id, (int)left), null);
                webControl.ExecuteJS(string.Format("document.getElementById('{0}').style.top = '{1}px'", item.Id, (int)top), null);
            }
        }

        private string GetSceneHtml(TimeSpan time)
        {
            // nothing to do as the current scene isn't defined
            if (currentScene == null || currentStoryboard == null)
                return "";

            return HtmlInProg.CreateSceneHtml(currentScene, currentStoryboard, time, webControl.Width, webControl.Height, !playTimer.IsEnabled);
        }

        #endregion

        #region Methods

        private Element FindElement(Guid id)
        {
            foreach (Element item in currentScene.Elements)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        private ElementView FindElementView(Guid id)
        {
            foreach (ElementView pane in elementViews)
            {
                if (pane.Id == id)
                    return pane;
            }
            return null;
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (ElementView pane in elementViews)
            {
                pane.IsHitTestVisible = false;
            }

            pressedButton = (Control)sender;
            pendingElementData = new DataObject(pressedButton.Tag?.ToString() ?? "", pressedButton.Tag);
            attachedElementData = null;
            dragStartPosition = e.GetPosition(pressedButton);
        }

        /// <summary>
        /// Builds a drag cursor from a snapshot of the given visual with a small pointer drawn over
        /// its top-left 8 x 8 area. The height, width, brush and pen parameters are not read. The
        /// drawing is cut to a 64 x 64 bitmap.
        /// </summary>
        private Cursor CreateDragCursor(double height, double width, SolidColorBrush brush, Pen pen, UIElement visual)
        {
            double xRatio = 1;
            double yRatio = 1;

            double yHeight = visual.RenderSize.Height;
            double xWidth = visual.RenderSize.Width;

            double x = yHeight * yRatio;
            double y = xWidth * xRatio;

            int xCeil = (int)y;
            int yCeil = (int)x;

            // A zero-sized visual yields a 0 x 0 size here, and RenderTargetBitmap rejects zero
            // dimensions.
            RenderTargetBitmap rtb_frametime = new RenderTargetBitmap(xCeil, yCeil, 96, 96, PixelFormats.Pbgra32);

            VisualBrush vb = new VisualBrush(visual);
            vb.TileMode = TileMode.Tile;

            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawRectangle(vb, null, new Rect(new Point(0, 0), new Point(xWidth, yHeight)));

                Polygon pointer = (Polygon)FindResource("pointerPath");
                VisualBrush polygonBrush = new VisualBrush(pointer);
                polygonBrush.TileMode = TileMode.Tile;
                dc.DrawRectangle(polygonBrush, null, new Rect(new Point(0, 0), new Point(8, 8)));

                dc.Close();
            }

            var cursor = new RenderTargetBitmap(64, 64, 96, 96, PixelFormats.Pbgra32);
            cursor.Render(dv);

            using (MemoryStream stream = new MemoryStream())
            {
                // save as PNG, there is no support for cursor file encoding
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(cursor));
                encoder.Save(stream);
                // get data
                byte[] data = stream.ToArray();
                // The PNG bytes are embedded whole in the cursor stream. Their length must go into
                // the directory entry, or the cursor loader reads the wrong range.
                int dataSize = data.GetLength(0);
                // create cursor data stream
                using (MemoryStream cursorStream = new MemoryStream())
                {
                    // write icon header
                    cursorStream.Write(BitConverter.GetBytes((Int16)0), 0, 2);
                    cursorStream.Write(BitConverter.GetBytes((Int16)2), 0, 2);
                    cursorStream.Write(BitConverter.GetBytes((Int16)1), 0, 2);
                    // write image metadata
                    cursorStream.WriteByte((Byte)32);
                    cursorStream.WriteByte((Byte)32);
                    cursorStream.WriteByte((Byte)0);
                    cursorStream.WriteByte((Byte)0);
                    cursorStream.Write(BitConverter.GetBytes((Int16)0), 0, 2);
                    cursorStream.Write(BitConverter.GetBytes((Int16)0), 0, 2);
                    // The size of the PNG data follows, then its offset of 22. That is 6 header
                    // bytes plus one 16-byte directory entry, so the image starts right after the
                    // entry.
                    cursorStream.Write(BitConverter.GetBytes(dataSize), 0, 4);
                    cursorStream.Write(BitConverter.GetBytes(22), 0, 4);
                    cursorStream.Write(data, 0, dataSize);
                    // The stream is rewound before it goes to the Cursor constructor, which reads
                    // from the current position.
                    cursorStream.Seek(0, SeekOrigin.Begin);
                    // create cursor
                    return new Cursor(cursorStream);
                }
            }
        }

        /// <summary>
        /// Handles the PreviewMouseMove event of a toolbox button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void Button_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (pressedButton == (Control)sender && pendingElementData != null && dragStartPosition.HasValue)
                {
                    var p_current = e.GetPosition((Control)sender);
                    if (p_current.X < dragStartPosition.Value.X - 5 ||
                        p_current.X > dragStartPosition.Value.X + 5 ||
                        p_current.Y < dragStartPosition.Value.Y - 5 ||
                        p_current.Y > dragStartPosition.Value.Y + 5)
                    {
                        attachedElementData = pendingElementData;
                        this.Cursor = CreateDragCursor(50, 50, Brushes.Gold, null, (Button)sender);

                        pressedButton = null;
                        dragStartPosition = null;
                        pendingElementData = null;
                    }
                }
        }

        private async void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release over the stage after a drag from the button places the element there,
            // through the same path as a click on the stage.
            Point stagePoint = Classes.MouseUtilities.GetMousePosition(this.designerCanvas);
            if (this.attachedElementData != null && this.pressedButton == null && stagePoint.X >= 0 && stagePoint.Y >= 0 &&
                stagePoint.X <= this.designerCanvas.ActualWidth && stagePoint.Y <= this.designerCanvas.ActualHeight)
            {
                e.Handled = true;
                await this.TryResourcesAddElements(null);
            }
#if false // left out: inserts through Command/ChangeSource/childSelection of another version; TryResourcesAddElements (MainWindow.cs) does this job
            // A custom cursor set by Button_PreviewMouseMove shows that a drag is in progress.
            // Under the plain arrow, a release is an ordinary click and inserts nothing.
            if (Cursor != null && !Cursor.ToString().EndsWith("Arrow"))
            {
                var data = attachedElementData?.GetData(DataFormats.StringFormat).ToString();
                var dropPoint = childSelection(e.GetPosition(this.webControl));

                if (dropPoint != null)
                {
                    Element element = null;
                    ElementView elV = null;

                    // The do action creates, registers and selects the element. The undo action
                    // takes it out of the scene and the pane list again. Both close over element
                    // and elV, which the do action fills in.
                    new Command(UndoService.Current[MyUndoRoot.Instance], async () =>
                    {
                        #region Insert Element Part 1

                        element = CreateElement(data, new Point(dropPoint.X, dropPoint.Y));

                        #endregion
                        element.Name = Properties.Resources.Elementverschieben;

                        #region Select Element

                        designerCanvas.SetElement(element);

                        this.webControl.InvalidateVisual();
                        elV = FindElementView(element.Id);

                        // Gives the stage time to create the new pane before it is selected.
                        // Without a parent panel, the pane is left unselected.
                        await Task.Delay(100);
                        using (var selection = designerCanvas.SelectionService.BeginSelection(true))
                        {
                            selection.Clear();

                            var container = elV.Parent as Panel;
                            var hasContainer = container != null;

                            if (hasContainer)
                            {
                                selection.Add(elV);
                            }
                        }
                        this.Focus();

                        #endregion

                        #region Insert Element Part 2
                        AddElementView(element);

                        using (var source = elementViews.ChangeSource())
                        {
                            source.Add(elV);
                        }

                        #endregion
                    },
                    k =>
                    {
                        #region Remove Element

                        RemoveElementView(element);
                        designerCanvas.RemoveElement(elV);

                        currentScene.Elements.Remove(element);
                        using (var source = elementViews.ChangeSource())
                        {
                            source.Remove(elV);
                        }
                        #endregion
                    }).Execute();
                }
            }
#endif


            // Restores hit testing, which was turned off on press so that the panes under the
            // pointer do not swallow the drop. It runs even when nothing was dropped.
            foreach (ElementView pane in elementViews)
            {
                pane.IsHitTestVisible = true;
            }

        }

#if false // left out: not wired; inserts through Command/ChangeSource/childSelection of another version (see TryResourcesAddElements)
        private async void gridMain_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Passing null makes GetDropData fall back to the data object taken by a toolbox
            // drag, so this path inserts only after such a drag.
            IDataObject data = GetDropData(null);
            var typeName = data != null ? data.GetData(DataFormats.UnicodeText).ToString() : null;
            var dropPoint = childSelection(e.GetPosition(this.webControl));

            if (dropPoint != null && typeName != null)
            {
                Element element = null;
                ElementView elV = null;

                new Command(UndoService.Current[MyUndoRoot.Instance], async () =>
                {
                    #region Insert Element Part 1

                    element = CreateElement(typeName, new Point(dropPoint.X, dropPoint.Y));

                    #endregion
                    element.Name = Properties.Resources.Elementverschieben;

                    #region Select Element

                    designerCanvas.SetElement(element);

                    this.webControl.InvalidateVisual();
                    elV = FindElementView(element.Id);

                    await Task.Delay(100);
                    using (var selection = designerCanvas.SelectionService.BeginSelection(true))
                    {
                        selection.Clear();

                        var container = elV.Parent as Panel;
                        var hasContainer = container != null;

                        if (hasContainer)
                        {
                            selection.Add(elV);
                        }
                    }
                    this.Focus();

                    #endregion

                    #region Insert Element Part 2
                    AddElementView(element);

                    using (var source = elementViews.ChangeSource())
                    {
                        source.Add(elV);
                    }

                    #endregion
                },
                k =>
                {
                    #region Remove Element

                    RemoveElementView(element);
                    designerCanvas.RemoveElement(elV);

                    currentScene.Elements.Remove(element);
                    using (var source = elementViews.ChangeSource())
                    {
                        source.Remove(elV);
                    }
                    #endregion
                }).Execute();
            }
        }

#endif
        /// <summary>
        /// Prefers the data from a real drag event. Otherwise it returns the data captured by the
        /// toolbox drag, or null when there is none.
        /// </summary>
        private IDataObject GetDropData(DragEventArgs drag)
        {
            var data = drag?.Data;

            if (data == null && attachedElementData != null)
                data = attachedElementData;

            return data;
        }

        #endregion
    }
}
