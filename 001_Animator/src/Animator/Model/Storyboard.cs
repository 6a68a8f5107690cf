using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A timeline of a scene: the animations of its elements. The main storyboard runs when the
    /// scene starts; other storyboards are started by events. Before its first keyframe a
    /// property keeps the element's own value; between two keyframes a property with a transition
    /// moves along the timing function of the later keyframe, other properties change at their
    /// keyframe.
    /// </summary>
    [Serializable()]
    public class Storyboard : ModelBase, ISupportsUndo
    {
        #region Constructor

        /// <summary>
        /// Standard ctor. A new storyboard gets an id, and so an IdExt that scripts can name.
        /// </summary>
        public Storyboard()
        {
            Id = Guid.NewGuid();
            Animations = new ObservableCollection<Animation>();
            RegisterCollectionEvents();
        }

        #endregion

        /// <summary>
        /// Subscribes undo tracking to the current Animations instance. Call it again after
        /// replacing the collection or after loading, when event subscriptions are gone.
        /// </summary>
        public void RegisterCollectionEvents()
        {
            Animations.CollectionChanged -= Animations_CollectionChanged;
            Animations.CollectionChanged += Animations_CollectionChanged;
        }

        void Animations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DefaultChangeFactory.OnCollectionChanged(this, "Animations", Animations, e);
        }

        #region Properties
        private string name;
        /// <summary>
        /// Displayed name of this storyboard
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value) return;
                DefaultChangeFactory.OnChanging(this, "Name", name, value);
                name = value;
                FirePropertyChanged("Name");
            }
        }

        private bool isMainStoryboard;
        /// <summary>
        /// The main storyboard runs when its scene starts
        /// </summary>
        public bool IsMainStoryboard
        {
            get { return isMainStoryboard; }
            set
            {
                if (isMainStoryboard == value) return;
                DefaultChangeFactory.OnChanging(this, "IsMainStoryboard", isMainStoryboard, value);
                isMainStoryboard = value;
                FirePropertyChanged("IsMainStoryboard");
            }
        }

        private Scene scene;
        /// <summary>
        /// Scene containing this storyboard
        /// </summary>
        public Scene Scene
        {
            get { return scene; }
            set
            {
                if (scene == value) return;
                scene = value;
                FirePropertyChanged("Scene");
            }
        }

        private Project project;
        /// <summary>
        /// Project containing this storyboard; unless set, the project of its scene
        /// </summary>
        public Project Project
        {
            get { return project ?? (scene != null ? scene.Project : null); }
            set
            {
                if (project == value) return;
                project = value;
                FirePropertyChanged("Project");
            }
        }

        private TimeSpan duration;
        /// <summary>
        /// Time of the last keyframe of all animations (see AnimationHelper.AdjustDuration)
        /// </summary>
        public TimeSpan Duration
        {
            get { return duration; }
            set
            {
                if (duration == value) return;
                DefaultChangeFactory.OnChanging(this, "Duration", duration, value);
                duration = value;
                FirePropertyChanged("Duration");
            }
        }
        ObservableCollection<Animation> animations;
        /// <summary>
        /// Collection of animations
        /// </summary>
        public ObservableCollection<Animation> Animations
        {
            get { return animations; }
            set
            {
                if (animations == value) return;
                animations = value;
                FirePropertyChanged("Animations");
            }
        }

        [NonSerialized]
        private TimeSpan currentTime;
        /// <summary>
        /// Time the editor shows. It is a state of the editor session and is not saved.
        /// </summary>
        public TimeSpan CurrentTime
        {
            get { return currentTime; }
            set
            {
                if (currentTime == value) return;
                currentTime = value;
                FirePropertyChanged("CurrentTime");
            }
        }
        #endregion

        #region Values

        /// <summary>
        /// Value of the element's property at the given time. Without an animation it is the
        /// element's own value. With resolveBezier, Left and Top come from the element's Bézier
        /// path where it has one (see GetResolvedPosition). A null element means a scene-wide
        /// animation; without one the value is null.
        /// </summary>
        public object GetPropertyValue(TimeSpan time, Element element, AnimatableProperty property, bool resolveBezier = false)
        {
            if (property == null)
                return null;
            if (resolveBezier && element != null && (property.PropName == "Left" || property.PropName == "Top"))
            {
                Point pos = GetResolvedPosition(time, element, property.PropName == "Left", property.PropName == "Top");
                return property.PropName == "Left" ? pos.X : pos.Y;
            }
            object startValue = element != null ? element.GetDefaultValueByProperty(property) : null;
            Animation animation = FindAnimation(element, property.PropName);
            if (animation == null)
                return ToPropertyType(startValue, property);
            return ToPropertyType(GetAnimationValue(animation, time, startValue, true), property);
        }

        /// <summary>
        /// Value of a scene-wide property (one animated without an element) of this storyboard's
        /// scene, by property name.
        /// </summary>
        public object GetPropertyValue(TimeSpan time, Scene scene, string propName)
        {
            if (scene != null && Scene != null && scene != Scene)
                return null;
            return GetPropertyValue(time, (Element)null, AnimatableProperties.Instance.GetPropertyByName(propName));
        }

        /// <summary>
        /// Position of the element at the given time. Where the element follows a Bézier path,
        /// the position is the point on the path; otherwise it is the Left and Top value. Only
        /// the requested coordinates are computed, the others stay 0.
        /// </summary>
        public Point GetResolvedPosition(TimeSpan time, Element element, bool left, bool top)
        {
            Point result = new Point();
            BezierPoint bezier = null;
            Animation bezierAnimation = FindAnimation(element, "Bézier");
            if (bezierAnimation != null && bezierAnimation.KeyFrames.Any(k => k.KeyValue != null))
                bezier = GetAnimationValue(bezierAnimation, time, element.BezierStart, true) as BezierPoint;

            if (left)
                result.X = bezier != null ? bezier.Pos.X : Convert.ToDouble(GetPropertyValue(time, element, AnimatableProperties.Instance.GetPropertyByName("Left")), CultureInfo.InvariantCulture);
            if (top)
                result.Y = bezier != null ? bezier.Pos.Y : Convert.ToDouble(GetPropertyValue(time, element, AnimatableProperties.Instance.GetPropertyByName("Top")), CultureInfo.InvariantCulture);
            return result;
        }

        private Animation FindAnimation(Element element, string propName)
        {
            foreach (Animation animation in Animations)
            {
                if (animation.Element == element && animation.Property != null && animation.Property.PropName == propName)
                    return animation;
            }
            return null;
        }

        /// <summary>
        /// Value of an animation at the given time. startValue holds before the first keyframe. A
        /// keyframe without a value keeps the value reached so far. Between two keyframes a
        /// property with a transition moves from the earlier value to the later one along the
        /// later keyframe's timing function, when withTransitions is set.
        /// </summary>
        internal static object GetAnimationValue(Animation animation, TimeSpan time, object startValue, bool withTransitions)
        {
            object value = startValue;
            KeyFrame previous = null;
            // OrderBy is stable, so frames at the same time keep their order.
            foreach (KeyFrame kf in animation.KeyFrames.OrderBy(k => k.KeyTime))
            {
                if (kf.KeyTime <= time)
                {
                    if (kf.KeyValue != null)
                        value = kf.KeyValue;
                    previous = kf;
                    continue;
                }
                // kf is the first keyframe after the time.
                if (withTransitions && previous != null && kf.KeyValue != null && value != null
                    && animation.Property != null && animation.Property.HasTransition)
                {
                    double progress = (time - previous.KeyTime).Ticks / (double)(kf.KeyTime - previous.KeyTime).Ticks;
                    return Interpolate(value, kf.KeyValue, Ease(kf.TimingFunction, progress));
                }
                break;
            }
            return value;
        }

        /// <summary>
        /// The value at the given share (0..1) of the way from one value to the other: numbers
        /// and "#RRGGBB" colors move linearly, a Bézier point moves along the curve between the
        /// two points; anything else changes at the end.
        /// </summary>
        private static object Interpolate(object from, object to, double share)
        {
            if (from is BezierPoint && to is BezierPoint)
                return InterpolateBezier((BezierPoint)from, (BezierPoint)to, share);
            if (IsNumber(from) && IsNumber(to))
            {
                double a = Convert.ToDouble(from, CultureInfo.InvariantCulture);
                double b = Convert.ToDouble(to, CultureInfo.InvariantCulture);
                return a + (b - a) * share;
            }
            int[] ca = ParseColor(from as string);
            int[] cb = ParseColor(to as string);
            if (ca != null && cb != null)
            {
                return string.Format("#{0:x2}{1:x2}{2:x2}",
                    (int)Math.Round(ca[0] + (cb[0] - ca[0]) * share),
                    (int)Math.Round(ca[1] + (cb[1] - ca[1]) * share),
                    (int)Math.Round(ca[2] + (cb[2] - ca[2]) * share));
            }
            return share >= 1d ? to : from;
        }

        private static bool IsNumber(object value)
        {
            return value is double || value is float || value is int || value is long || value is decimal || value is short;
        }

        private static int[] ParseColor(string color)
        {
            if (color == null || !color.StartsWith("#"))
                return null;
            string hex = color.Substring(1);
            if (hex.Length == 3)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            else if (hex.Length == 8)
                hex = hex.Substring(2);
            int rgb;
            if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
                return null;
            return new[] { (rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff };
        }

        /// <summary>
        /// Point on the cubic curve from one point (leaving along its EndDir handle) to the next
        /// (arriving along its StartDir handle). It has no handles of its own.
        /// </summary>
        private static BezierPoint InterpolateBezier(BezierPoint from, BezierPoint to, double t)
        {
            Point p0 = from.Pos;
            Point p1 = from.IsCalculatedPoint ? from.Pos : from.EndDir;
            Point p2 = to.IsCalculatedPoint ? to.Pos : to.StartDir;
            Point p3 = to.Pos;
            double u = 1 - t;
            double x = u * u * u * p0.X + 3 * u * u * t * p1.X + 3 * u * t * t * p2.X + t * t * t * p3.X;
            double y = u * u * u * p0.Y + 3 * u * u * t * p1.Y + 3 * u * t * t * p2.Y + t * t * t * p3.Y;
            BezierPoint point = new BezierPoint();
            point.SetValuesRaw(x, y, x, y, x, y);
            point.IsCalculatedPoint = true;
            return point;
        }

        /// <summary>
        /// Share of the way done at the given share of the time, by the timing function: the CSS
        /// curves for ease-in, ease-out and ease-in-out, the user's curve for a custom easing
        /// (control points stored on a 1000 by 1000 grid with y downwards), linear otherwise.
        /// </summary>
        private static double Ease(EasingItem easing, double t)
        {
            if (easing == null)
                return t;
            switch (easing.EasingType)
            {
                case Easing.EasingType.EaseIn:
                    return CubicBezier(0.42, 0, 1, 1, t);
                case Easing.EasingType.EaseOut:
                    return CubicBezier(0, 0, 0.58, 1, t);
                case Easing.EasingType.EaseInOut:
                    return CubicBezier(0.42, 0, 0.58, 1, t);
                case Easing.EasingType.Custom:
                    return CubicBezier(easing.Start.X / 1000d, 1 - easing.Start.Y / 1000d, easing.End.X / 1000d, 1 - easing.End.Y / 1000d, t);
                default:
                    return t;
            }
        }

        /// <summary>
        /// y of the CSS cubic-bezier(x1, y1, x2, y2) curve at x = t.
        /// </summary>
        private static double CubicBezier(double x1, double y1, double x2, double y2, double t)
        {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            // Find the curve parameter s with x(s) = t by bisection; x(s) rises monotonically for
            // control points within 0..1.
            double lo = 0, hi = 1, s = t;
            for (int i = 0; i < 50; i++)
            {
                s = (lo + hi) / 2;
                double x = 3 * (1 - s) * (1 - s) * s * x1 + 3 * (1 - s) * s * s * x2 + s * s * s;
                if (Math.Abs(x - t) < 1e-7) break;
                if (x < t) lo = s; else hi = s;
            }
            return 3 * (1 - s) * (1 - s) * s * y1 + 3 * (1 - s) * s * s * y2 + s * s * s;
        }

        /// <summary>
        /// Numbers come back in the property's type (a keyframe may hold 5 for a double
        /// property), so callers can unbox them.
        /// </summary>
        private static object ToPropertyType(object value, AnimatableProperty property)
        {
            if (value == null || property.PropType == null || property.PropType.IsInstanceOfType(value))
                return value;
            if ((property.PropType == typeof(double) || property.PropType == typeof(int)) && value is IConvertible)
                return Convert.ChangeType(value, property.PropType, CultureInfo.InvariantCulture);
            return value;
        }
        #endregion

        #region ISupportsUndo Members
        public object GetUndoRoot()
        {
            return MyUndoRoot.Instance;
        }
        #endregion

        #region Deep Clone

        /// <summary>
        /// Copy for the given scene: the animations are copied and point at the copies of their
        /// elements (elementMapping maps each original to its copy).
        /// </summary>
        public object DeepClone(Scene scene, Dictionary<Element, Element> elementMapping)
        {
            Storyboard clone = (Storyboard)Activator.CreateInstance(GetType(), true);
            clone.Name = Name;
            clone.IsMainStoryboard = IsMainStoryboard;
            clone.Scene = scene;
            clone.Project = Project;
            foreach (Animation animation in Animations)
            {
                Element element = animation.Element;
                Element elementClone;
                if (element != null && elementMapping != null && elementMapping.TryGetValue(element, out elementClone))
                    element = elementClone;
                clone.Animations.Add(animation.DeepClone(clone, element));
            }
            // A copied effect background runs its effect in the copied storyboard.
            if (elementMapping != null)
            {
                foreach (Element elementClone in elementMapping.Values)
                {
                    ESceneBackground background = elementClone as ESceneBackground;
                    if (background != null && background.Storyboard == this)
                        background.Storyboard = clone;
                }
            }
            clone.Duration = Duration;
            return clone;
        }
        #endregion

        public override string ToString()
        {
            return Name ?? "";
        }
    }
}
