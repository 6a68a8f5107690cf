/*
 * Keeps a time-ordered chain of points that traces the center of one element's box through the
 * times of its Left and Top keyframes in a storyboard. The constructor builds the points from
 * values the storyboard evaluates at those times. It then subscribes to the element's property
 * changes, the storyboard's animation list and the Left/Top keyframe collections. Every handler
 * first adjusts which keyframes a point holds and then calls UpdateAllPoints, which relinks
 * NextPoint by time and recomputes each center. MotionPathPoint raises change notifications for
 * its position, corner offset, link and line visibility, and Dispose detaches the handlers.
 */
using Animator.Model;
using Animator.Classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Animator.View
{
    /// <summary>
    /// Points in the collection are not kept in time order after additions; only their NextPoint
    /// links follow time order.
    /// </summary>
    public class MotionPath : IDisposable
    {
        /// <summary>
        /// Raised only through FireMotionPathChanged; none of this class's change handlers raise
        /// it.
        /// </summary>
        public event EventHandler MotionPathChanged;

        private ElementView elementView;
        private Storyboard storyboard;
        /// <summary>
        /// Looked up once in the constructor and compared by reference when CreatePoints filters
        /// animations.
        /// </summary>
        public AnimatableProperty apLeft, apTop, apWidth, apHeight;

        private ObservableCollection<MotionPathPoint> points;
        /// <summary>
        /// Taken from the project's stage rectangle at construction; within this class they change
        /// only through the setters.
        /// </summary>
        private double stageWidth, stageHeight;

        /// <summary>
        /// The Left and Top animations whose KeyFrames collections this instance listens to; null
        /// when none is tracked.
        /// </summary>
        private Animation leftAnimation, topAnimation;

        public MotionPath(Storyboard sb, ElementView elv)
        {
            storyboard = sb;
            points = new ObservableCollection<MotionPathPoint>();
            elementView = elv;

            apLeft = AnimatableProperties.Instance.GetPropertyByName("Left");
            apTop = AnimatableProperties.Instance.GetPropertyByName("Top");
            apWidth = AnimatableProperties.Instance.GetPropertyByName("Width");
            apHeight = AnimatableProperties.Instance.GetPropertyByName("Height");

            stageWidth = sb.Scene.Project.StageRect.Width;
            stageHeight = sb.Scene.Project.StageRect.Height;

            CreatePoints();

            elementView.Element.PropertyChanged += Element_PropertyChanged;
            storyboard.Animations.CollectionChanged += Animations_CollectionChanged;
            // These subscriptions must come after CreatePoints, because that method is what
            // assigns leftAnimation and topAnimation.
            if (leftAnimation != null) leftAnimation.KeyFrames.CollectionChanged += KeyFrames_CollectionChanged;
            if (topAnimation != null) topAnimation.KeyFrames.CollectionChanged += KeyFrames_CollectionChanged;
        }

        public ElementView ElementView { get { return elementView; } }
        public Storyboard Storyboard { get { return storyboard; } }
        /// <summary>
        /// The setter swaps the collection without moving any keyframe subscriptions; FindPathPoint
        /// guards against it being null.
        /// </summary>
        public ObservableCollection<MotionPathPoint> Points { get { return points; } set { points = value; } }
        public double StageWidth { get { return stageWidth; } set { stageWidth = value; } }
        public double StageHeight { get { return stageHeight; } set { stageHeight = value; } }

        /// <summary>
        /// Rebuilds Points from scratch. The local dictionary named points shadows the field, so
        /// inside this method Points is the collection and points is the time-to-box map.
        /// </summary>
        private void CreatePoints()
        {
            // add points for all left/top keyframes of the element
            Points.Clear();
            // Keyed by time, so a Left and a Top keyframe at the same time yield one point, and
            // iterating Keys gives ascending times.
            SortedDictionary<TimeSpan, Rect> points = new SortedDictionary<TimeSpan, Rect>();

            // Only this element's Left and Top animations contribute times; Width or Height
            // keyframes alone add no point.
            IEnumerable<Animation> animations = storyboard.Animations.Where(x => x.Element == elementView.Element && (x.Property == apLeft || x.Property == apTop));
            foreach (Animation animation in animations)
            {
                foreach (KeyFrame keyFrame in animation.KeyFrames)
                {
                    // A time already seen is skipped, so the storyboard is evaluated once per
                    // distinct time.
                    if (!points.ContainsKey(keyFrame.KeyTime))
                    {
                        double left = (double)storyboard.GetPropertyValue(keyFrame.KeyTime, elementView.Element, apLeft);
                        double top = (double)storyboard.GetPropertyValue(keyFrame.KeyTime, elementView.Element, apTop);
                        double width = (double)storyboard.GetPropertyValue(keyFrame.KeyTime, elementView.Element, apWidth);
                        double height = (double)storyboard.GetPropertyValue(keyFrame.KeyTime, elementView.Element, apHeight);

                        // A time whose evaluated box has a NaN component, or a negative width or
                        // height, gets no point at all.
                        if (!double.IsNaN(left) && !double.IsNaN(top) &&
                            !double.IsNaN(width) && !double.IsNaN(height) &&
                            width >= 0 && height >= 0)
                            points.Add(keyFrame.KeyTime, new Rect(left, top, width, height));
                    }
                }
            }

            // Either result may be null, which the loop below and the constructor both check
            // before use.
            leftAnimation = AnimationHelper.GetExistingAnimation(storyboard, elementView.Element, "Left");
            topAnimation = AnimationHelper.GetExistingAnimation(storyboard, elementView.Element, "Top");

            MotionPathPoint prevPoint = null;
            foreach (TimeSpan time in points.Keys)
            {
                // The point is the box center: left 100, width 40, top 50 and height 20 give (120,
                // 60).
                MotionPathPoint pathPoint = new MotionPathPoint(time, points[time].Left + points[time].Width / 2, points[time].Top + points[time].Height / 2, this);
                if (leftAnimation != null)
                {
                    pathPoint.LeftKeyFrame = AnimationHelper.GetExistingKeyFrame(leftAnimation, time);
                }
                if (topAnimation != null)
                {
                    pathPoint.TopKeyFrame = AnimationHelper.GetExistingKeyFrame(topAnimation, time);
                }
                // Because keys arrive in ascending order, each point links to the next later one,
                // and the last keeps a null NextPoint.
                if (prevPoint != null)
                    prevPoint.NextPoint = pathPoint;
                Points.Add(pathPoint);

                prevPoint = pathPoint;
            }

            // Each attached keyframe is watched so that changing it updates the path through
            // KeyFrame_PropertyChanged.
            foreach (MotionPathPoint point in Points)
            {
                if (point.LeftKeyFrame != null) point.LeftKeyFrame.PropertyChanged += KeyFrame_PropertyChanged;
                if (point.TopKeyFrame != null) point.TopKeyFrame.PropertyChanged += KeyFrame_PropertyChanged;
            }
        }

        private void KeyFrame_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A keyframe moved in time takes its point along, so the point is placed and ordered
            // at the keyframe's new time.
            KeyFrame keyFrame = (KeyFrame)sender;
            // Any property change on the keyframe lands here, not only a time change, and every
            // point holding that keyframe is retimed.
            foreach (MotionPathPoint point in Points.Where(p => p.LeftKeyFrame == keyFrame || p.TopKeyFrame == keyFrame))
                point.Time = keyFrame.KeyTime;
            UpdateAllPoints();
        }

        /// <summary>
        /// Matches on the point's own Time, whereas FindPathPoint matches on the times of the
        /// keyframes a point holds; returns the first match or null.
        /// </summary>
        private MotionPathPoint FindPoint(TimeSpan time)
        {
            foreach (MotionPathPoint path in Points)
            {
                if (path.Time == time)
                    return path;
            }
            return null;
        }

        private void KeyFrames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            #region Add/Remove new keyframes
            // Added items are handled before removed ones. A removed item detaches only itself, so
            // a Replace at the same time keeps the new keyframe that was just attached.
            if (e.NewItems != null)
            {
                foreach (KeyFrame keyFrame in e.NewItems)
                {
                    // Matching by keyframe time merges a new Left keyframe with an existing Top
                    // keyframe at the same time into one point.
                    MotionPathPoint pathPoint = FindPathPoint(keyFrame.KeyTime);
                    if (pathPoint == null)
                    {
                        // The -1 coordinates are placeholders. The point is appended at the end of
                        // Points and gets its place in the chain and its real center from
                        // UpdateAllPoints below.
                        pathPoint = new MotionPathPoint(keyFrame.KeyTime, -1, -1, this);
                        Points.Add(pathPoint);
                    }
                    if (keyFrame.Animation.Property.PropName == "Left")
                    {
                        pathPoint.LeftKeyFrame = keyFrame;
                        // Uses the keyframe's own value when it has one, otherwise the storyboard
                        // value at that time. Because UpdateAllPoints runs at the end of this
                        // handler, this raw value is then replaced by the centered position.
                        pathPoint.Left = keyFrame.KeyValue != null ? (double)keyFrame.KeyValue : (double)storyboard.GetPropertyValue(keyFrame.KeyTime, elementView.Element, AnimatableProperties.Instance.GetPropertyByName("Left"));
                        pathPoint.LeftKeyFrame.PropertyChanged += KeyFrame_PropertyChanged;
                    }
                    else if (keyFrame.Animation.Property.PropName == "Top")
                    {
                        pathPoint.TopKeyFrame = keyFrame;
                        pathPoint.Top = keyFrame.KeyValue != null ? (double)keyFrame.KeyValue : (double)storyboard.GetPropertyValue(keyFrame.KeyTime, elementView.Element, AnimatableProperties.Instance.GetPropertyByName("Top"));
                        pathPoint.TopKeyFrame.PropertyChanged += KeyFrame_PropertyChanged;
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (KeyFrame keyFrame in e.OldItems)
                {
                    // Looked up by the removed keyframe's current KeyTime; if no point holds a
                    // keyframe at that time, nothing is detached.
                    MotionPathPoint pathPoint = FindPathPoint(keyFrame.KeyTime);
                    if (pathPoint != null)
                    {
                        // The identity check leaves the point untouched when a different keyframe
                        // now fills that slot.
                        if (keyFrame.Animation.Property.PropName == "Left" && pathPoint.LeftKeyFrame == keyFrame)
                        {
                            pathPoint.LeftKeyFrame.PropertyChanged -= KeyFrame_PropertyChanged;
                            pathPoint.LeftKeyFrame = null;
                        }
                        else if (keyFrame.Animation.Property.PropName == "Top" && pathPoint.TopKeyFrame == keyFrame)
                        {
                            pathPoint.TopKeyFrame.PropertyChanged -= KeyFrame_PropertyChanged;
                            pathPoint.TopKeyFrame = null;
                        }
                        // A point survives as long as it still holds at least one of its two
                        // keyframes.
                        if (pathPoint.LeftKeyFrame == null && pathPoint.TopKeyFrame == null)
                            Points.Remove(pathPoint);
                    }
                }
            }
            #endregion

            UpdateAllPoints();
        }

        /// <summary>
        /// Returns the first point that has a Left or Top keyframe at the given time, or null when
        /// none matches or Points is null.
        /// </summary>
        private MotionPathPoint FindPathPoint(TimeSpan time)
        {
            if (Points == null) return null;

            foreach (MotionPathPoint pathPoint in Points)
            {
                if (pathPoint.LeftKeyFrame != null && pathPoint.LeftKeyFrame.KeyTime == time)
                    return pathPoint;
                if (pathPoint.TopKeyFrame != null && pathPoint.TopKeyFrame.KeyTime == time)
                    return pathPoint;
            }
            return null;
        }

        /// <summary>
        /// Keeps leftAnimation and topAnimation in step with the storyboard's animation list. For a
        /// newly tracked animation, only keyframes added afterwards reach
        /// KeyFrames_CollectionChanged.
        /// </summary>
        private void Animations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Animation animation in e.NewItems)
                {
                    // Only animations of this element are tracked, as in CreatePoints.
                    if (animation.Element != elementView.Element)
                        continue;
                    // A new Left or Top animation of this element replaces the tracked one, and
                    // its keyframe collection is subscribed to.
                    if (animation.Property.PropName == "Left")
                    {
                        leftAnimation = animation;
                        leftAnimation.KeyFrames.CollectionChanged += KeyFrames_CollectionChanged;
                    }
                    if (animation.Property.PropName == "Top")
                    {
                        topAnimation = animation;
                        topAnimation.KeyFrames.CollectionChanged += KeyFrames_CollectionChanged;
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (Animation animation in e.OldItems)
                {
                    // Only the removal of the tracked animation itself unhooks it.
                    if (animation == leftAnimation)
                    {
                        if (leftAnimation != null)
                        {
                            leftAnimation.KeyFrames.CollectionChanged -= KeyFrames_CollectionChanged;
                            leftAnimation = null;
                        }
                    }
                    if (animation == topAnimation)
                    {
                        if (topAnimation != null)
                        {
                            topAnimation.KeyFrames.CollectionChanged -= KeyFrames_CollectionChanged;
                            topAnimation = null;
                        }
                    }
                }
            }
            // Positions are recomputed on every list change, even when no tracked animation was
            // involved.
            UpdateAllPoints();
        }

        /// <summary>
        /// Detaches the handlers on the current points' keyframes, the element, the animation list
        /// and the tracked animations' keyframe collections; Points itself is left as is.
        /// </summary>
        public void Dispose()
        {
            foreach (MotionPathPoint point in Points)
            {
                if (point.LeftKeyFrame != null) point.LeftKeyFrame.PropertyChanged -= KeyFrame_PropertyChanged;
                if (point.TopKeyFrame != null) point.TopKeyFrame.PropertyChanged -= KeyFrame_PropertyChanged;
            }
            elementView.Element.PropertyChanged -= Element_PropertyChanged;
            storyboard.Animations.CollectionChanged -= Animations_CollectionChanged;
            if (leftAnimation != null) leftAnimation.KeyFrames.CollectionChanged -= KeyFrames_CollectionChanged;
            if (topAnimation != null) topAnimation.KeyFrames.CollectionChanged -= KeyFrames_CollectionChanged;
        }

        /// <summary>
        /// Only the four geometry properties move the path; changes to other element properties are
        /// ignored.
        /// </summary>
        private void Element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Left" || e.PropertyName == "Top" || e.PropertyName == "Width" || e.PropertyName == "Height")
            {
                UpdateAllPoints();
            }
        }

        /// <summary>
        /// Touches only NextPoint, Left and Top of existing points and never adds or removes
        /// points.
        /// </summary>
        public void UpdateAllPoints()
        {
            // OrderBy is stable, so points that share a time keep their collection order in the
            // chain.
            var sortedPoints = Points.OrderBy(x => x.Time);
            List<MotionPathPoint> sortedPointList = new List<MotionPathPoint>(sortedPoints);
            for (int i = 0; i < sortedPointList.Count - 1; i++)
            {
                sortedPointList[i].NextPoint = sortedPointList[i + 1];
            }
            // Clearing the last link turns that point's LineVisibility to Collapsed.
            if (sortedPointList.Count > 0)
                sortedPointList[sortedPointList.Count - 1].NextPoint = null;

            // Unlike CreatePoints, values are used without the NaN or negative-size check, so a
            // NaN from the storyboard carries into Left or Top.
            foreach(MotionPathPoint pathPoint in Points)
            {
                double left = (double)storyboard.GetPropertyValue(pathPoint.Time, elementView.Element, apLeft);
                double top = (double)storyboard.GetPropertyValue(pathPoint.Time, elementView.Element, apTop);
                double width = (double)storyboard.GetPropertyValue(pathPoint.Time, elementView.Element, apWidth);
                double height = (double)storyboard.GetPropertyValue(pathPoint.Time, elementView.Element, apHeight);

                // Uses the same center rule as CreatePoints: left 100 and width 40 give 120.
                pathPoint.Left = left + width / 2;
                pathPoint.Top = top + height / 2;
            }
        }

        /// <summary>
        /// Raises MotionPathChanged with empty arguments and does nothing when there is no
        /// subscriber.
        /// </summary>
        public void FireMotionPathChanged()
        {
            if (MotionPathChanged != null) MotionPathChanged(this, new EventArgs());
        }
    }

    /// <summary>
    /// One point of the path: a box center at a time, the Left and Top keyframes it came from, and
    /// a link to the next point in time.
    /// </summary>
    public class MotionPathPoint : INotifyPropertyChanged
    {
        private MotionPath motionPath;
        private double left, top;
        private TimeSpan time;
        private KeyFrame leftKeyFrame, topKeyFrame;

        private MotionPathPoint nextPoint;
        /// <summary>
        /// Starts with no keyframes and no NextPoint; the owning MotionPath fills those in.
        /// </summary>
        public MotionPathPoint(TimeSpan time, double left, double top, MotionPath path)
        {
            this.left = left;
            this.top = top;
            this.time = time;
            this.motionPath = path;
        }

        public MotionPath MotionPath { get { return motionPath; } }
        /// <summary>
        /// Setting an equal value raises nothing. A change raises both Left and CornerLeft so that
        /// corner bindings follow, and Top below does the same with CornerTop.
        /// </summary>
        public double Left { get { return left; } set { if (left == value) return; left = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("Left")); PropertyChanged(this, new PropertyChangedEventArgs("CornerLeft")); } } }
        public double Top { get { return top; } set { if (top == value) return; top = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("Top")); PropertyChanged(this, new PropertyChangedEventArgs("CornerTop")); } } }

        /// <summary>
        /// Derived from the center: a Left of 120 gives a CornerLeft of 116. It is announced only
        /// through the Left and Top setters.
        /// </summary>
        public double CornerLeft { get { return Left - 4; } }
        public double CornerTop { get { return Top - 4; } }
        /// <summary>
        /// Raises no notification; MotionPath relinks the points with UpdateAllPoints after
        /// changing this value.
        /// </summary>
        public TimeSpan Time { get { return time; } set { time = value; } }
        /// <summary>
        /// Collapsed only for a point with no successor, which is the last point in time.
        /// </summary>
        public System.Windows.Visibility LineVisibility { get { return NextPoint == null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible; } }

        /// <summary>
        /// These are plain setters with no notification; MotionPath attaches and detaches the
        /// keyframe PropertyChanged handlers itself.
        /// </summary>
        public KeyFrame LeftKeyFrame { get { return leftKeyFrame; } set { leftKeyFrame = value; } }
        public KeyFrame TopKeyFrame { get { return topKeyFrame; } set { topKeyFrame = value; } }

        /// <summary>
        /// Raises NextPoint and LineVisibility together, since visibility depends on the link.
        /// </summary>
        public MotionPathPoint NextPoint { get { return nextPoint; } set { if (nextPoint == value) return; nextPoint = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("NextPoint")); PropertyChanged(this, new PropertyChangedEventArgs("LineVisibility")); } } }

        public event PropertyChangedEventHandler PropertyChanged;
    }

}
