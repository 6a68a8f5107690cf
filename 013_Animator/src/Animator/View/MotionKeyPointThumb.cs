/*
 * Lets the user drag a key point of an element's motion path to move the element's position at
 * that point's time. Dragging runs DragStarted, then DragDelta many times, then DragCompleted, and
 * these handlers share the fields set at drag start. DragStarted chooses, for each axis, between
 * writing values at the point's time and shifting every key frame of the path. DragDelta applies
 * each change, then has the path recompute and announce its points. All edits between start and
 * completion fall into one undo batch.
 */
using Animator.Classes;
using Animator.Model;
using MonitoredUndo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Animator.View
{
    public class MotionKeyPointThumb : Thumb
    {
        /// <summary>
        /// Value targets for the Left property at the point's time; DragStarted clears both Left
        /// fields and fills only one of them, which picks the mode for that axis.
        /// </summary>
        private List<DelayedValueContainer> leftContainers;
        private List<DelayedValueContainer> topContainers;
        /// <summary>
        /// Left key frames of every point on the path, shifted together when the point has no Left
        /// key frame and record mode is off.
        /// </summary>
        private List<KeyFrame> leftKeyFrames;
        private List<KeyFrame> topKeyFrames;

        /// <summary>
        /// Element size at the point's time, captured once per drag; half of it is subtracted from
        /// the point's position to get the value that is written.
        /// </summary>
        private double startWidth;
        private double startHeight;
        public MotionKeyPointThumb()
        {
            // Thumb raises these three events in order for each drag, so the fields set in
            // DragStarted stay valid through DragDelta and DragCompleted.
            this.DragStarted += new DragStartedEventHandler(MotionKeyPointThumb_DragStarted);
            this.DragDelta += new DragDeltaEventHandler(MotionKeyPointThumb_DragDelta);
            this.DragCompleted += new DragCompletedEventHandler(MotionKeyPointThumb_DragCompleted);

            this.MouseDoubleClick += MotionKeyPointThumb_MouseDoubleClick;
        }

        // Can return null if the underlying object/datacontext is replaced/set to null (triggered by group deletion!)
        MotionPathPoint MotionPathPoint
        {
            get { return this.DataContext as MotionPathPoint; }
        }

        private void MotionKeyPointThumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {

            }
        }

        private void MotionKeyPointThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // A missing point or a locked element ends the drag here, so no undo batch is opened
            // and no state is captured.
            if (this.MotionPathPoint == null || this.MotionPathPoint.MotionPath.ElementView.Element.IsLocked)
                return;
            // Opens one undo batch named "Move key frame" so that the whole drag undoes as a
            // single step.
            UndoService.Current[MyUndoRoot.Instance].BeginChangeSetBatch("Move key frame", true);

            // Get the current width and height from the MotionPathPoint
             startWidth = (double)this.MotionPathPoint.MotionPath.Storyboard.GetPropertyValue(this.MotionPathPoint.Time, this.MotionPathPoint.MotionPath.ElementView.Element, this.MotionPathPoint.MotionPath.apWidth);
             startHeight = (double)this.MotionPathPoint.MotionPath.Storyboard.GetPropertyValue(this.MotionPathPoint.Time, this.MotionPathPoint.MotionPath.ElementView.Element, this.MotionPathPoint.MotionPath.apHeight);

            //X
            bool hasLeft = false;
            // Checks whether the Left animation already has a key frame at exactly this point's
            // time.
            Animation animLeft = AnimationHelper.GetExistingAnimation(this.MotionPathPoint.MotionPath.Storyboard, this.MotionPathPoint.MotionPath.ElementView.Element, "Left");
            if (animLeft != null)
            {
                KeyFrame kf = AnimationHelper.GetExistingKeyFrame(animLeft, this.MotionPathPoint.Time);
                hasLeft = kf != null;
            }

            leftContainers = null;
            leftKeyFrames = null;
            // Record mode or an existing key frame means the value is written at this time only;
            // otherwise the whole Left track moves as a block.
            if (MainWindow.StaticIsInRecordMode || hasLeft)
                leftContainers = AnimationHelper.GetObjectsToSetValueInRecordMode(this.MotionPathPoint.MotionPath.Storyboard, this.MotionPathPoint.MotionPath.ElementView.Element, "Left", "endvalue", this.MotionPathPoint.Time);
            else
            {
                leftKeyFrames = new List<KeyFrame>();
                foreach (MotionPathPoint p in this.MotionPathPoint.MotionPath.Points)
                {
                    if (p.LeftKeyFrame != null)
                        leftKeyFrames.Add(p.LeftKeyFrame);
                }
            }


            // Y
            bool hasTop = false;
            // Repeats the Left logic for the Top property, with its own decision, so the two axes
            // can use different modes in one drag.
            Animation animTop = AnimationHelper.GetExistingAnimation(this.MotionPathPoint.MotionPath.Storyboard, this.MotionPathPoint.MotionPath.ElementView.Element, "Top");
            if (animTop != null)
            {
                KeyFrame kf = AnimationHelper.GetExistingKeyFrame(animTop, this.MotionPathPoint.Time);
                hasTop = kf != null;
            }

            topContainers = null;
            topKeyFrames = null;
            if (MainWindow.StaticIsInRecordMode || hasTop)
                topContainers = AnimationHelper.GetObjectsToSetValueInRecordMode(this.MotionPathPoint.MotionPath.Storyboard, this.MotionPathPoint.MotionPath.ElementView.Element, "Top", "endvalue", this.MotionPathPoint.Time);
            else
            {
                topKeyFrames = new List<KeyFrame>();
                foreach (MotionPathPoint p in this.MotionPathPoint.MotionPath.Points)
                {
                    if (p.TopKeyFrame != null)
                        topKeyFrames.Add(p.TopKeyFrame);
                }
            }
        }

        private void MotionKeyPointThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.MotionPathPoint == null || this.MotionPathPoint.MotionPath.ElementView.Element.IsLocked)
                return;
      
            // X
            if (leftContainers != null)
            {
                // Example: Left 150, HorizontalChange 10 and startWidth 100 give round(150 + 10 -
                // 50) = 110.
                double newX = Math.Round(this.MotionPathPoint.Left + e.HorizontalChange - startWidth / 2);
                foreach (DelayedValueContainer d in leftContainers)
                {
                    // Only containers tagged "endvalue" are written; an element target gets its
                    // property set by name, and a key frame target gets its KeyValue.
                    if (!Equals(d.Value, "endvalue"))
                        continue;

                    if (d.TargetObject is Element)
                        AnimationHelper.SetObjectPropertyByName(d.TargetObject, "Left", newX);
                    else if (d.TargetObject is KeyFrame)
                        ((KeyFrame)d.TargetObject).KeyValue = newX;
                }
            }

            // Y
            if (topContainers != null)
            {
                double newY = Math.Round(this.MotionPathPoint.Top + e.VerticalChange - startHeight / 2);
                foreach (DelayedValueContainer d in topContainers)
                {
                    if (!Equals(d.Value, "endvalue"))
                        continue;

                    if (d.TargetObject is Element)
                        AnimationHelper.SetObjectPropertyByName(d.TargetObject, "Top", newY);
                    else if (d.TargetObject is KeyFrame)
                        ((KeyFrame)d.TargetObject).KeyValue = newY;
                }
            }

            // Change Position of point
            // Moveing offset of element if no LeftKeyFrame exists
            {
                // Without a Left key frame on this point, the element's own Left offset moves by
                // the change, rounded to a whole number.
                if (this.MotionPathPoint.LeftKeyFrame == null)
                    this.MotionPathPoint.MotionPath.ElementView.Element.Left = Math.Round(this.MotionPathPoint.MotionPath.ElementView.Element.Left + e.HorizontalChange);

                if (leftKeyFrames != null)
                {
                    foreach (KeyFrame kf in leftKeyFrames)
                    {
                        // Key frames whose KeyValue is null are skipped, since they have no number
                        // to shift.
                        if (kf.KeyValue != null)
                            kf.KeyValue = Math.Round((double)kf.KeyValue + e.HorizontalChange);
                    }
                }
            }

            {
                // Same as for Left: without a Top key frame the element's own Top offset moves
                // instead.
                if (this.MotionPathPoint.TopKeyFrame == null)
                    this.MotionPathPoint.MotionPath.ElementView.Element.Top = Math.Round(this.MotionPathPoint.MotionPath.ElementView.Element.Top + e.VerticalChange);

                if (topKeyFrames != null)
                {
                    foreach (KeyFrame kf in topKeyFrames)
                    {
                        if (kf.KeyValue != null)
                            kf.KeyValue = Math.Round((double)kf.KeyValue + e.VerticalChange);
                    }
                }
            }

            // Points are recomputed from the changed values before listeners are told the path
            // changed.
            this.MotionPathPoint.MotionPath.UpdateAllPoints();
            this.MotionPathPoint.MotionPath.FireMotionPathChanged();
        }

        private void MotionKeyPointThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.MotionPathPoint == null || this.MotionPathPoint.MotionPath.ElementView.Element.IsLocked)
                return;
            // Closes the batch opened in DragStarted; a locked element or missing point returns
            // before this line.
            UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
            // Notifies listeners once more after the batch is closed, so they see the final state
            // of the drag.
            this.MotionPathPoint.MotionPath.FireMotionPathChanged();
        }
    }
}
