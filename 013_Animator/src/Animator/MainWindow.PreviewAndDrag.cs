using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Animator.Model;
using Animator.Properties;
using Animator.View;
using Animator.Interfaces;
using Animator.Classes;
using System.ComponentModel;
using Settings = Animator.Properties.Settings;
using Animator.CEF;
using System.IO;
using System.Diagnostics;
using Animator.Controls;
using System.Globalization;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Media;
using Animator.Events;
using MonitoredUndo;
using PixelLab.Common;
using PixelLab.Wpf;
using System.Windows.Controls.Primitives;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Path = System.IO.Path;
using WebAnimator;
using System.Security.Cryptography;
using System.Windows.Shapes;
using System.Security.RightsManagement;
using Point = System.Windows.Point;

namespace Animator
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region RuntimeEmulator
        /// <summary>
        /// Regenerates the three preview files in the project storage directory and overwrites any
        /// earlier copies on each call: the stage script (named by
        /// Constants.AnimationScriptFileName), ani.css and the host page. In test mode the storage
        /// directory goes to CreateStageJS as its fourth argument and BrowserNumber is not passed.
        /// Otherwise an empty string and BrowserNumber are passed.
        /// </summary>
        private void WritePreviewFiles(int? BrowserNumber = null, bool testMode = false)
        {
            string stagejs;
            if (testMode)
            {
                stagejs = HtmlExtern.CreateStageJS(currentProject, Debugger.IsAttached, "media/",
                    Path.Combine(StorageHelper.Instance.GetProjectStorageDir(currentProject)), Licensing.Instance.GetCrippledRuntimeEnd());
            }
            else
            {
                stagejs = HtmlExtern.CreateStageJS(currentProject, Debugger.IsAttached, "media/", "",
                        Licensing.Instance.GetCrippledRuntimeEnd(), BrowserNumber);
            }
            // The script, the CSS and the host page all go into the same folder, so the host page
            // and the files it is generated alongside sit next to each other on disk.
            File.WriteAllText(Path.Combine(StorageHelper.Instance.GetProjectStorageDir(currentProject), Constants.AnimationScriptFileName), stagejs);
            string centercss = HtmlExtern.CreateCSS(currentProject);
            File.WriteAllText(Path.Combine(StorageHelper.Instance.GetProjectStorageDir(currentProject), "ani.css"), centercss);

            // The host page is named BaseFileName + ".html". PreviewCommand rebuilds exactly this
            // path to open it, so both places must keep the same naming.
            string hostHtml = HtmlExtern.CreateHostPage(currentProject, "", StorageHelper.Instance.GetProjectStorageDir(currentProject));
            File.WriteAllText(Path.Combine(StorageHelper.Instance.GetProjectStorageDir(currentProject), currentProject.BaseFileName + ".html"), hostHtml);
        }
        /// <summary>
        /// Writes the preview files first and then opens the host page, so the browser always loads
        /// the files that were just generated. butNr picks the program that opens the page (see
        /// StartWebBrowser). butNr2 is only passed on as the browser number written into the stage
        /// script.
        /// </summary>
        private void PreviewCommand(int butNr, int? butNr2 = null, bool testMode = false)
        {
            WritePreviewFiles(butNr2, testMode);
            // This must match the file name written by WritePreviewFiles, or the browser would
            // open a missing or stale page.
            string html = Path.Combine(StorageHelper.Instance.GetProjectStorageDir(currentProject), currentProject.BaseFileName + ".html");
            StartWebBrowser(butNr, html);
        }

        /// <summary>
        /// butNr 0 defers to the configured UseBrowser choice. 1, 2 and 3 select Browser1, Browser2
        /// and Browser3 directly. Whenever no usable executable path results, the page path itself
        /// is given to Process.Start.
        /// </summary>
        private static void StartWebBrowser(int butNr, string html)
        {
            if (butNr == 0) // StandardBrowser
            {
                // UseBrowser 0 means no specific browser is configured. Values 1 to 3 index the
                // three stored browser paths.
                if (Model.Configuration.Instance.UseBrowser == 0)
                    Process.Start(html);
                else
                {
                    // A UseBrowser value outside 1 to 3 leaves this empty. File.Exists("") is
                    // false, so that case also falls back to starting the page directly.
                    string browser = "";
                    if (Model.Configuration.Instance.UseBrowser == 1) browser = Model.Configuration.Instance.Browser1;
                    else if (Model.Configuration.Instance.UseBrowser == 2) browser = Model.Configuration.Instance.Browser2;
                    else if (Model.Configuration.Instance.UseBrowser == 3) browser = Model.Configuration.Instance.Browser3;

                    // A configured but deleted or empty browser path is not treated as an error.
                    // The page is started directly instead.
                    if (!File.Exists(browser))
                        Process.Start(html);
                    else
                    {
                        // The page path is wrapped in double quotes so that a storage directory
                        // containing spaces reaches the browser as a single argument.
                        Process.Start(browser, "\"" + html + "\"");
                    }
                }
            }
            else
            {
                // For butNr values other than 1 to 3 nothing is assigned, and the File.Exists
                // check below sends the call to the direct-start fallback.
                string browser = "";
                if (butNr == 1) browser = Model.Configuration.Instance.Browser1;
                if (butNr == 2) browser = Model.Configuration.Instance.Browser2;
                if (butNr == 3) browser = Model.Configuration.Instance.Browser3;

                if (!File.Exists(browser))
                    Process.Start(html);
                else
                {
                    Process.Start(browser, "\"" + html + "\"");
                }
            }
        }
        #endregion

        #region TimelineControlsEventHandlers

        private void buttonReload_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the left name list and the right timeline list vertically aligned. It also
        /// converts the timeline's horizontal pixel offset back into a TimeSpan through
        /// timeConverter, so the time ruler shows the time at the left edge of the visible area.
        /// </summary>
        private void listBoxTimelines_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer leftViewer = WpfHelper.GetDescendantByType(this.timelineLeftListBox, typeof(ScrollViewer)) as ScrollViewer;
            ScrollViewer rightViewer = WpfHelper.GetDescendantByType(this.listBoxTimelines, typeof(ScrollViewer)) as ScrollViewer;
            leftViewer.ScrollToVerticalOffset(rightViewer.VerticalOffset);
            // The conversion uses the invariant culture, so the pixel-to-time mapping does not
            // depend on the user's locale settings.
            this.timeRuler.TimeOffset = (TimeSpan)this.timeConverter.ConvertBack(rightViewer.HorizontalOffset, typeof(TimeSpan), null, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// This is the reverse direction of the sync above and carries vertical offset only.
        /// Horizontal offset and the ruler are driven solely by the right-hand list.
        /// </summary>
        private void timelineLeftListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer leftViewer = WpfHelper.GetDescendantByType(this.timelineLeftListBox, typeof(ScrollViewer)) as ScrollViewer;
            ScrollViewer rightViewer = WpfHelper.GetDescendantByType(this.listBoxTimelines, typeof(ScrollViewer)) as ScrollViewer;
            rightViewer.ScrollToVerticalOffset(leftViewer.VerticalOffset);
        }
        #endregion

        #region DesignCanvasEventHandler

        /// <summary>
        /// Mirrors an element view's edit mode onto the model. For a button showing its hover or
        /// pressed state, the flag goes to that state object rather than the button itself. The
        /// contenteditable attribute in the web page is then refreshed on every property change,
        /// not only when IsInEditMode changes.
        /// </summary>
        private void elementView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ElementView elementView = sender as ElementView;
            if (elementView == null) return;
            Element elem = FindElement(elementView.Id);
            if (elem == null) return;
            // The casts assume that only button views report a hover or pressed ButtonState. For a
            // normal state, elem stays the element found by id.
            if (elementView.ButtonState == EButton.ButtonStates.Hover) elem = ((EButton)elem).HoverState;
            else if (elementView.ButtonState == EButton.ButtonStates.Pressed) elem = ((EButton)elem).PressedState;
            if (e.PropertyName == "IsInEditMode")
            {
                elem.IsInEditMode = elementView.IsInEditMode;
                // When a button in its normal state leaves edit mode, its hover and pressed states
                // are cleared as well. Otherwise a state that was edited earlier could still be
                // flagged as editable.
                if (!elementView.IsInEditMode && elem is EButton)
                {
                    ((EButton)elem).HoverState.IsInEditMode = false;
                    ((EButton)elem).PressedState.IsInEditMode = false;
                }
            }
            // The element id is formatted directly into the script. This variant does not check
            // that the id exists in the page, unlike the one in elV_ButtonStateChanged.
            this.webControl.ExecuteJS(string.Format(
                "document.getElementById('{0}').contenteditable = '{1}'",
                elementView.Id, (elementView.IsInEditMode ? "true" : "false"))
                , null);
        }

        /// <summary>
        /// Runs before a view's edit mode changes and removes the editing helpers from the web
        /// page. The guard skips the calls when the browser control is disposed or not yet
        /// initialized. The two scripts are awaited one after the other, so they run in this order.
        /// </summary>
        private async void elV_IsInEditModeChanging(object sender, EventArgs e)
        {
            if (!webControl.IsDisposed && webControl.IsInitialized)
            {
                await webControl.DoExecuteJS("executeAniFunction('hideEditingAssistant()');");
                await webControl.DoExecuteJS("executeAniFunction('hideEditingStartIcon()');");
            }
        }

        /// <summary>
        /// Before a button switches state, the web editing helpers are hidden, but only if the
        /// model element is in edit mode. Unlike elV_IsInEditModeChanging, this path does not check
        /// whether the browser control is disposed.
        /// </summary>
        private async void elV_ButtonStateChanging(object sender, ButtonStateEventArgs e)
        {
            ElementView elementView = sender as ElementView;
            if (elementView == null) return;
            Element elem = FindElement(elementView.Id);
            if (elem == null) return;
            if (elem.IsInEditMode)
            {
                await webControl.DoExecuteJS("executeAniFunction('hideEditingAssistant()');");
                await webControl.DoExecuteJS("executeAniFunction('hideEditingStartIcon()');");
            }
        }
        /// <summary>
        /// After a button changes state, the view's bounds are recomputed from the button's
        /// CurrentButton, so the selection frame fits the state now shown. The cast assumes the
        /// element found for this view is an EButton.
        /// </summary>
        private void elV_ButtonStateChanged(object sender, ButtonStateEventArgs e)
        {
            ElementView elementView = sender as ElementView;
            if (elementView == null) return;
            Element elem = FindElement(elementView.Id);
            if (elem == null) return;
            Element currentElem = ((EButton)elem).CurrentButton;
            UpdateElementViewBounds(elementView, currentElem);
            // The script tests for the element first, so nothing is set if the page has no node
            // with this id.
            this.webControl.ExecuteJS(string.Format(
                "if (document.getElementById('{0}')) document.getElementById('{0}').contenteditable = '{1}'",
                elementView.Id, (elementView.IsInEditMode ? "true" : "false"))
                , null);
        }
        /// <summary>
        /// Prepares a drag of the current selection and opens an undo batch that
        /// eView_DragCompleted closes. For each movable element and each of Left, Top and Bézier,
        /// one of two strategies is chosen. The delayed-value path writes the live position into
        /// the targets returned by AnimationHelper. The offset path remembers the existing
        /// keyframes and the start bounds, so that at drop time all of them can be shifted by the
        /// distance moved.
        /// </summary>
        private void eView_DragStarted(object sender, EventArgs e)
        {
            // Every change made between drag start and drag completion lands in one change set, so
            // a whole drag undoes in a single step. This call must stay paired with
            // EndChangeSetBatch at the end of eView_DragCompleted.
            UndoService.Current[Model.MyUndoRoot.Instance].BeginChangeSetBatch(Animator.Properties.Resources.Elementverschieben, true);

            // Fresh dictionaries are created for each drag. They are keyed by the model element,
            // or by the button's CurrentButton for buttons, and the later drag handlers look them
            // up by that same key.
            leftKeyFrames = new Dictionary<Element, List<KeyFrame>>();
            topKeyFrames = new Dictionary<Element, List<KeyFrame>>();
            bezierKeyFrames = new Dictionary<Element, List<KeyFrame>>();
            leftDelayedValues = new Dictionary<Element, List<DelayedValueContainer>>();
            topDelayedValues = new Dictionary<Element, List<DelayedValueContainer>>();
            bezierDelayedValues = new Dictionary<Element, List<DelayedValueContainer>>();
            elementBounds = new Dictionary<Element, Rect>();

            // Each selected item is treated as an ElementView. Its model element is resolved by
            // id.
            foreach (ISelectable item in this.designerCanvas.SelectionService.CurrentSelection)
            {
                ElementView elemView = item as ElementView;
                Element elem = FindElement(elemView.Id);
                // Groups and locked elements get no dictionary entries. The ContainsKey checks in
                // the later handlers therefore leave them untouched.
                if (elem is ElementGroup || elem.IsLocked) continue;

                bool buttonStateActive = false;
                // For a button, the state currently shown is what gets animated. buttonStateActive is set when
                // that state is hover or pressed, and it forces the offset-at-drop path, because
                // record-mode writes apply only to the normal state.
                if (elem is EButton)
                {
                    if (((EButton)elem).CurrentButtonState != EButton.ButtonStates.Normal) buttonStateActive = true;
                    elem = ((EButton)elem).CurrentButton;
                }
                bool hasCurrentKeyFrame = false;

                // left position
                var lefAni = AnimationHelper.GetExistingAnimation(this.currentStoryboard, elem, "Left");
                // In a storyboard other than the main one, a property with no Left keyframes gets
                // the view's current Left stored through SetHiddenSbStartKeyValue. This happens
                // before any dragging changes the position.
                if ((lefAni == null || lefAni.KeyFrames == null || lefAni.KeyFrames.Count == 0) && !this.currentStoryboard.IsMainStoryboard)
                {
                    AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, elem, "Left", elemView.Left);
                }

                if (lefAni != null)
                {
                    // Only a keyframe lying exactly at the time cursor counts. For example, with
                    // the cursor at 2s, a keyframe at 2s selects the delayed path, while keyframes
                    // only at 1s and 3s select the offset path.
                    var leftKf = AnimationHelper.GetExistingKeyFrame(lefAni, this.myTimeCursor.CurrentTime);
                    hasCurrentKeyFrame = (leftKf != null);
                }
                if ((this.IsInRecordMode || hasCurrentKeyFrame) && !buttonStateActive)
                {
                    // Dictionary.Add throws if the same element is reached twice, for example if
                    // two selected views resolve to one element.
                    this.leftDelayedValues.Add(elem, null);
                    // The returned containers may hold the "endvalue" marker. eView_Dragging and
                    // eView_DragCompleted replace that marker with the view's position at that
                    // moment.
                    List<DelayedValueContainer> des = AnimationHelper.GetObjectsToSetValueInRecordMode(currentStoryboard, elem, "Left", "endvalue", this.myTimeCursor.CurrentTime);
                    this.leftDelayedValues[elem] = des;
                }
                else
                {
                    this.leftKeyFrames.Add(elem, new List<KeyFrame>());
                    // The start rectangle is recorded once per element. eView_DragCompleted
                    // subtracts its Left and Top from the final view position to get the distance
                    // moved.
                    this.elementBounds.Add(elem, new Rect(elemView.Left, elemView.Top, elemView.Width, elemView.Height));
                    if (lefAni != null)
                    {
                        // The list holds the same KeyFrame objects as the animation, so shifting
                        // their KeyValue at drop time changes the animation itself.
                        this.leftKeyFrames[elem].AddRange(lefAni.KeyFrames);
                    }
                }

                // top position
                hasCurrentKeyFrame = false;
                // Top repeats the Left logic. hasCurrentKeyFrame was reset first so a Left
                // keyframe at the cursor does not affect the choice made for Top.
                var topAni = AnimationHelper.GetExistingAnimation(this.currentStoryboard, elem, "Top");
                if ((topAni == null || topAni.KeyFrames == null || topAni.KeyFrames.Count == 0) && !this.currentStoryboard.IsMainStoryboard)
                {
                    AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, elem, "Top", elemView.Top);
                }
                if (topAni != null)
                {
                    var topKf = AnimationHelper.GetExistingKeyFrame(topAni, this.myTimeCursor.CurrentTime);
                    hasCurrentKeyFrame = (topKf != null);
                }
                if ((this.IsInRecordMode || hasCurrentKeyFrame) && !buttonStateActive)
                {
                    this.topDelayedValues.Add(elem, null);
                    List<DelayedValueContainer> des = AnimationHelper.GetObjectsToSetValueInRecordMode(currentStoryboard, elem, "Top", "endvalue", this.myTimeCursor.CurrentTime);
                    this.topDelayedValues[elem] = des;
                }
                else
                {
                    this.topKeyFrames.Add(elem, new List<KeyFrame>());
                    // Start bounds may already have been recorded while handling Left, so they are
                    // added here only if missing.
                    if (!this.elementBounds.ContainsKey(elem))
                        this.elementBounds.Add(elem, new Rect(elemView.Left, elemView.Top, elemView.Width, elemView.Height));
                    if (topAni != null)
                    {
                        this.topKeyFrames[elem].AddRange(topAni.KeyFrames);
                    }
                }

                // bezier
                bool hasCurrentBezierKeyFrame = false;
                // Bézier motion is considered only when an animation for it already exists. Inside
                // this branch bzAni is non-null, so the start value is set only when that
                // animation has no keyframes and the storyboard is not the main one.
                var bzAni = AnimationHelper.GetExistingAnimation(this.currentStoryboard, elem, "Bézier");
                if (bzAni != null)
                {
                    if ((bzAni == null || bzAni.KeyFrames == null || bzAni.KeyFrames.Count == 0) && !this.currentStoryboard.IsMainStoryboard)
                    {
                        BezierPoint bezierPoint = new BezierPoint();
                        bezierPoint.Pos = new Point(elemView.Left, elemView.Top);
                        // The new start point has a direction handle offset by 10 in both axes.
                        // For a view at (100, 50), Pos is (100, 50) and StartDir is (110, 60).
                        bezierPoint.StartDir = new Point(bezierPoint.Pos.X + 10, bezierPoint.Pos.Y + 10);
                        AnimationHelper.SetHiddenSbStartKeyValue(currentStoryboard, elem, "Bézier", bezierPoint);
                    }
                    var currKf = AnimationHelper.GetExistingKeyFrame(bzAni, this.myTimeCursor.CurrentTime);
                    hasCurrentBezierKeyFrame = (currKf != null);
                    // The Bézier path uses the same rule as Left and Top: record mode or a
                    // keyframe at the cursor, and no hover or pressed state shown.
                    if ((this.IsInRecordMode || hasCurrentBezierKeyFrame) && !buttonStateActive)
                    {
                        this.bezierDelayedValues.Add(elem, null);
                        List<DelayedValueContainer> des = AnimationHelper.GetObjectsToSetValueInRecordMode(currentStoryboard, elem, "Bézier", "endvalue", this.myTimeCursor.CurrentTime);
                        this.bezierDelayedValues[elem] = des;
                    }
                    else
                    {
                        this.bezierKeyFrames.Add(elem, new List<KeyFrame>());
                        if (!this.elementBounds.ContainsKey(elem))
                            this.elementBounds.Add(elem, new Rect(elemView.Left, elemView.Top, elemView.Width, elemView.Height));
                        if (bzAni != null)
                        {
                            bezierKeyFrames[elem].AddRange(bzAni.KeyFrames);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each drag move. It only updates elements that took the delayed-value path,
        /// writing the view's current, unrounded position into each target so the animation follows
        /// the mouse. Offset-path elements are changed only when the drag completes.
        /// </summary>
        private async void eView_Dragging(object sender, EventArgs e)
        {
            foreach (ISelectable item in this.designerCanvas.SelectionService.CurrentSelection)
            {
                ElementView elementView = item as ElementView;
                Element elem = FindElement(elementView.Id);
                if (elem is ElementGroup) continue;
                if (elem is EButton)
                {
                    elem = ((EButton)elem).CurrentButton;
                }

                // A stored value other than the ENDVALUE marker is written back unchanged. Only
                // marker entries pick up the live position.
                if (this.leftDelayedValues.ContainsKey(elem) && this.leftDelayedValues[elem].Count > 0)
                {
                    foreach (DelayedValueContainer element in this.leftDelayedValues[elem])
                    {
                        var value = element.Value;
                        if ((value?.ToString() ?? "") == Constants.ENDVALUE) value = elementView.Left;
                        // A target is either an element, whose Left property is set by name, or a
                        // keyframe, whose KeyValue is replaced.
                        if (element.TargetObject is Element) AnimationHelper.SetObjectPropertyByName(element.TargetObject, "Left", value);
                        else if (element.TargetObject is KeyFrame) ((KeyFrame)element.TargetObject).KeyValue = value;
                    }
                }
                if (this.topDelayedValues.ContainsKey(elem) && this.topDelayedValues[elem].Count > 0)
                {
                    foreach (DelayedValueContainer element in this.topDelayedValues[elem])
                    {
                        var value = element.Value;
                        if ((value?.ToString() ?? "") == Constants.ENDVALUE) value = elementView.Top;
                        if (element.TargetObject is Element) AnimationHelper.SetObjectPropertyByName(element.TargetObject, "Top", value);
                        else if (element.TargetObject is KeyFrame) ((KeyFrame)element.TargetObject).KeyValue = value;
                    }
                }
                if (this.bezierDelayedValues.ContainsKey(elem) && this.bezierDelayedValues[elem].Count > 0)
                {
                    foreach (DelayedValueContainer element in this.bezierDelayedValues[elem])
                    {
                        var value = element.Value;
                        // For a Bézier target, the point already stored on the element or keyframe
                        // has its position moved. A new point is built only when none exists, and
                        // it is stored in the keyframe or as the element's start point.
                        if ((value?.ToString() ?? "") == Constants.ENDVALUE)
                        {
                            // An existing BezierPoint, either the element's BezierStart or the
                            // keyframe's value, is reused, and only its Pos is moved in the else
                            // branch below. This keeps its direction handles.
                            BezierPoint bezierPoint = null;
                            if (element.TargetObject is Element)
                                bezierPoint = elem.BezierStart;
                            else if (element.TargetObject is KeyFrame)
                                bezierPoint = ((KeyFrame)element.TargetObject).KeyValue as BezierPoint;
                            if (bezierPoint == null)
                            {
                                bezierPoint = new BezierPoint();
                                // Bézier positions are rounded to whole pixels. For example, Left
                                // 100.6 and Top 49.4 give Pos (101, 49).
                                bezierPoint.Pos = new Point(Math.Round(elementView.Left, 0), Math.Round(elementView.Top, 0));
                                var bzAni = AnimationHelper.GetExistingAnimation(currentStoryboard, elem, AnimationHelper.BEZIERPOINT);
                                var prevBzKv = AnimationHelper.GetExistingKeyValueBefore(bzAni, this.myTimeCursor.CurrentTime) as BezierPoint;
                                // A key value before the current time gives the point a StartDir
                                // (-10,-10), one after it an EndDir (+10,+10).
                                if (prevBzKv != null)
                                    bezierPoint.StartDir = new Point(bezierPoint.Pos.X - 10, bezierPoint.Pos.Y - 10);
                                // Both handles can be set. With key values before and after the
                                // cursor and Pos (101, 49), StartDir is (91, 39) and EndDir is
                                // (111, 59).
                                var bzKv = AnimationHelper.GetExistingKeyValueAfter(bzAni, this.myTimeCursor.CurrentTime) as BezierPoint;
                                if (bzKv != null)
                                    bezierPoint.EndDir = new Point(bezierPoint.Pos.X + 10, bezierPoint.Pos.Y + 10);
                                // The new point replaces the keyframe's value or becomes the
                                // element's BezierStart, so later moves in the same drag find it
                                // and only shift its Pos.
                                if (element.TargetObject is KeyFrame)
                                    ((KeyFrame)element.TargetObject).KeyValue = bezierPoint;
                                else if (element.TargetObject is Element)
                                    AnimationHelper.SetObjectPropertyByName(element.TargetObject, "BezierStart", bezierPoint);
                            }
                            else if (bezierPoint != null)
                                bezierPoint.Pos = new Point(Math.Round(elementView.Left, 0), Math.Round(elementView.Top, 0));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finishes the drag for each selected element. Delayed targets get the final rounded
        /// position, and for these Bézier entries take precedence over Left and Top. Offset-path
        /// keyframes are then shifted by the distance from the recorded start bounds. In the main
        /// storyboard, the element's own position moves too. Afterwards the dictionaries are
        /// released and the undo batch is closed.
        /// </summary>
        private void eView_DragCompleted(object sender, EventArgs e)
        {
            foreach (ISelectable item in this.designerCanvas.SelectionService.CurrentSelection)
            {
                ElementView elementView = item as ElementView;
                Element elem = FindElement(elementView.Id);
                if (elem is ElementGroup) continue;

                if (elem is EButton)
                {
                    elem = ((EButton)elem).CurrentButton;
                }

                // When an element has Bézier delayed values, its Left and Top delayed values are
                // not written here. They keep whatever eView_Dragging last wrote.
                if (this.bezierDelayedValues.ContainsKey(elem) && this.bezierDelayedValues[elem].Count > 0)
                {
                    if (this.bezierDelayedValues.ContainsKey(elem))
                    {
                        foreach (DelayedValueContainer element in this.bezierDelayedValues[elem])
                        {
                            var value = element.Value;
                            if ((value?.ToString() ?? "") == "endvalue")
                            {
                                BezierPoint bezierPoint = null;
                                if (element.TargetObject is Element)
                                    bezierPoint = elem.BezierStart;
                                else if (element.TargetObject is KeyFrame)
                                    bezierPoint = ((KeyFrame)element.TargetObject).KeyValue as BezierPoint;
                                if (bezierPoint == null)
                                {
                                    bezierPoint = new BezierPoint();
                                    bezierPoint.Pos = new Point(Math.Round(elementView.Left, 0), Math.Round(elementView.Top, 0));
                                    var bzAni = AnimationHelper.GetExistingAnimation(currentStoryboard, elem, "Bézier");
                                    var prevBzKv = AnimationHelper.GetExistingKeyValueBefore(bzAni, this.myTimeCursor.CurrentTime) as BezierPoint;
                                    if (prevBzKv != null)
                                        bezierPoint.StartDir = new Point(bezierPoint.Pos.X - 10, bezierPoint.Pos.Y - 10);
                                    var bzKv = AnimationHelper.GetExistingKeyValueAfter(bzAni, this.myTimeCursor.CurrentTime) as BezierPoint;
                                    if (bzKv != null)
                                        bezierPoint.EndDir = new Point(bezierPoint.Pos.X + 10, bezierPoint.Pos.Y + 10);
                                    if (element.TargetObject is KeyFrame)
                                        ((KeyFrame)element.TargetObject).KeyValue = bezierPoint;
                                    else if (element.TargetObject is Element)
                                        AnimationHelper.SetObjectPropertyByName(element.TargetObject, "BezierStart", bezierPoint);
                                }
                                else if (bezierPoint != null)
                                    bezierPoint.Pos = new Point(Math.Round(elementView.Left, 0), Math.Round(elementView.Top, 0));
                            }
                        }
                    }
                }
                else
                {
                    if (this.leftDelayedValues.ContainsKey(elem))
                    {
                        foreach (DelayedValueContainer element in this.leftDelayedValues[elem])
                        {
                            var value = element.Value;
                            if ((value?.ToString() ?? "") == "endvalue") value = elementView.Left;
                            // The value is unboxed as a double and rounded with Math.Round's
                            // default to-even rule. For example, 100.4 gives 100, 100.5 gives 100
                            // and 101.5 gives 102.
                            value = Math.Round((double)value, 0);
                            if (element.TargetObject is Element) AnimationHelper.SetObjectPropertyByName(element.TargetObject, "Left", value);
                            else if (element.TargetObject is KeyFrame) ((KeyFrame)element.TargetObject).KeyValue = value;
                        }
                    }
                    if (this.topDelayedValues.ContainsKey(elem))
                    {
                        foreach (DelayedValueContainer element in this.topDelayedValues[elem])
                        {
                            var value = element.Value;
                            if ((value?.ToString() ?? "") == "endvalue") value = elementView.Top;
                            value = Math.Round((double)value, 0);
                            if (element.TargetObject is Element) AnimationHelper.SetObjectPropertyByName(element.TargetObject, "Top", value);
                            else if (element.TargetObject is KeyFrame) ((KeyFrame)element.TargetObject).KeyValue = value;
                        }
                    }
                }

                // Stored Bézier keyframes take precedence over Left and Top keyframes for the
                // offset shift. For example, with start Left 100 and final view Left 130,
                // differenceX is 30, so a keyframe at Pos (200, 80) moves to (230, 80) if Top is
                // unchanged.
                if (this.elementBounds.ContainsKey(elem) && this.bezierKeyFrames.ContainsKey(elem))
                {
                    double differenceX = elementView.Left - this.elementBounds[elem].Left;
                    double differenceY = elementView.Top - this.elementBounds[elem].Top;
                    foreach (KeyFrame kf in this.bezierKeyFrames[elem])
                    {
                        if (kf.KeyValue is BezierPoint)
                        {
                            BezierPoint bz = (BezierPoint)kf.KeyValue;
                            bz.Pos = new Point(Math.Round(bz.Pos.X + differenceX, 0), Math.Round(bz.Pos.Y + differenceY, 0));
                        }
                    }
                    // Only in the main storyboard does the element's own BezierStart move with the
                    // keyframes. Other storyboards keep the element's base point.
                    if (this.currentStoryboard.IsMainStoryboard)
                    {
                        elem.BezierStart.Pos = new Point(Math.Round(elem.BezierStart.Pos.X + differenceX, 0), Math.Round(elem.BezierStart.Pos.Y + differenceY, 0));
                    }
                }
                else
                {
                    if (this.elementBounds.ContainsKey(elem) && this.leftKeyFrames.ContainsKey(elem))
                    {
                        double differenceX = elementView.Left - this.elementBounds[elem].Left;
                        foreach (KeyFrame kf in this.leftKeyFrames[elem])
                            if (kf.KeyValue != null) kf.KeyValue = (double)kf.KeyValue + differenceX;
                        if (this.currentStoryboard.IsMainStoryboard)
                        {
                            // The element's base Left is shifted and then rounded. For example,
                            // 100 plus a difference of 30.4 gives 130.4, which rounds to 130.
                            elem.Left += differenceX;
                            elem.Left = Math.Round(elem.Left, 0);
                        }
                    }
                    if (this.elementBounds.ContainsKey(elem) && this.topKeyFrames.ContainsKey(elem))
                    {
                        double differenceY = elementView.Top - this.elementBounds[elem].Top;
                        foreach (KeyFrame kf in this.topKeyFrames[elem])
                            if (kf.KeyValue != null) kf.KeyValue = (double)kf.KeyValue + differenceY;
                        if (this.currentStoryboard.IsMainStoryboard)
                        {
                            elem.Top += differenceY;
                            elem.Top = Math.Round(elem.Top, 0);
                        }
                    }
                }
            }
            // The keyframe and bounds dictionaries are released. The delayed-value dictionaries
            // stay as they are until the next eView_DragStarted replaces them.
            bezierKeyFrames = null;
            leftKeyFrames = null;
            topKeyFrames = null;
            elementBounds = null;

            // Closes the change set opened in eView_DragStarted, so every Left, Top, Bézier and
            // keyframe change from this drag undoes together.
            UndoService.Current[Model.MyUndoRoot.Instance].EndChangeSetBatch();
        }
        #endregion
    }
}
