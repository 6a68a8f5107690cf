using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using Animator.Model;

namespace Animator.Classes
{
    /// <summary>
    /// Finding, creating and changing animations and keyframes. Keyframes are kept in KeyTime
    /// order; creating or moving one keeps its neighbours' PrevKeyTime and the durations of its
    /// animation and storyboard current.
    /// </summary>
    public static class AnimationHelper
    {
        /// <summary>Property name of the Bézier path of an element.</summary>
        public const string BEZIERPOINT = "Bézier";

        #region Animations

        /// <summary>
        /// The storyboard's animation of the element's property, or null.
        /// </summary>
        public static Animation GetExistingAnimation(Storyboard storyboard, Element element, string propName)
        {
            if (storyboard == null)
                return null;
            return storyboard.Animations.FirstOrDefault(a => a.Element == element && a.Property != null && a.Property.PropName == propName);
        }

        /// <summary>
        /// The storyboard's animation of the element's property; a new one is added to the
        /// storyboard when there is none. With createStartKeyFrame a new animation gets a hidden
        /// keyframe at zero holding startValue, the value the property has when the storyboard
        /// starts (none when startValue is null).
        /// </summary>
        public static Animation GetOrCreateAnimation(Storyboard storyboard, Element element, string propName, bool createStartKeyFrame = false, object startValue = null)
        {
            Animation animation = GetExistingAnimation(storyboard, element, propName);
            if (animation != null)
                return animation;
            animation = new Animation();
            animation.Element = element;
            animation.Property = AnimatableProperties.Instance.GetPropertyByName(propName);
            animation.Storyboard = storyboard;
            storyboard.Animations.Add(animation);
            if (createStartKeyFrame && startValue != null)
            {
                KeyFrame start = GetOrCreateKeyFrame(animation, TimeSpan.Zero);
                start.IsHiddenSbStart = true;
                start.KeyValue = startValue;
            }
            return animation;
        }

        /// <summary>
        /// Value a property has when a secondary storyboard starts: its value in the current
        /// storyboard at the given time. The main storyboard starts from the elements' own
        /// values, so there it is null.
        /// </summary>
        public static object GetStartValueForSecondaryStoryboards(TimeSpan time, Storyboard currentStoryboard, Element element, AnimatableProperty property)
        {
            if (currentStoryboard == null || currentStoryboard.IsMainStoryboard)
                return null;
            return currentStoryboard.GetPropertyValue(time, element, property);
        }

        /// <summary>
        /// Sets the time of the last keyframe as the animation's duration, and the longest
        /// animation as the duration of its storyboard.
        /// </summary>
        public static void AdjustDuration(Animation animation)
        {
            if (animation == null)
                return;
            animation.Duration = animation.KeyFrames.Count > 0 ? animation.KeyFrames.Max(k => k.KeyTime) : TimeSpan.Zero;
            Storyboard storyboard = animation.Storyboard;
            if (storyboard != null)
                storyboard.Duration = storyboard.Animations.Count > 0 ? storyboard.Animations.Max(a => a.Duration) : TimeSpan.Zero;
        }

        #endregion

        #region KeyFrames

        /// <summary>
        /// The keyframe at exactly that time, or null (also for a null animation).
        /// </summary>
        public static KeyFrame GetExistingKeyFrame(Animation animation, TimeSpan time)
        {
            if (animation == null)
                return null;
            return animation.KeyFrames.FirstOrDefault(k => k.KeyTime == time);
        }

        /// <summary>
        /// The last keyframe before that time; with withValue only one that holds a value.
        /// </summary>
        public static KeyFrame GetExistingKeyFrameBefore(Animation animation, TimeSpan time, bool withValue)
        {
            if (animation == null)
                return null;
            return animation.KeyFrames.Where(k => k.KeyTime < time && (!withValue || k.KeyValue != null)).OrderBy(k => k.KeyTime).LastOrDefault();
        }

        /// <summary>
        /// The first keyframe after that time.
        /// </summary>
        public static KeyFrame GetExistingKeyFrameAfter(Animation animation, TimeSpan time)
        {
            if (animation == null)
                return null;
            return animation.KeyFrames.Where(k => k.KeyTime > time).OrderBy(k => k.KeyTime).FirstOrDefault();
        }

        /// <summary>
        /// The value of the last keyframe at or before that time that holds one, or null.
        /// </summary>
        public static object GetExistingKeyValueBefore(Animation animation, TimeSpan time)
        {
            if (animation == null)
                return null;
            KeyFrame frame = animation.KeyFrames.Where(k => k.KeyTime <= time && k.KeyValue != null).OrderBy(k => k.KeyTime).LastOrDefault();
            return frame != null ? frame.KeyValue : null;
        }

        /// <summary>
        /// The value of the first keyframe after that time that holds one, or null.
        /// </summary>
        public static object GetExistingKeyValueAfter(Animation animation, TimeSpan time)
        {
            if (animation == null)
                return null;
            KeyFrame frame = animation.KeyFrames.Where(k => k.KeyTime > time && k.KeyValue != null).OrderBy(k => k.KeyTime).FirstOrDefault();
            return frame != null ? frame.KeyValue : null;
        }

        /// <summary>
        /// The keyframe at that time; a new one is inserted in time order when there is none. A
        /// new keyframe holds no value (it keeps the value reached so far), or with
        /// takeCurrentValue the value the animation has at that time.
        /// </summary>
        public static KeyFrame GetOrCreateKeyFrame(Animation animation, TimeSpan time, bool takeCurrentValue = false)
        {
            KeyFrame frame = GetExistingKeyFrame(animation, time);
            if (frame != null)
                return frame;
            object currentValue = takeCurrentValue ? GetCurrentValue(animation, time) : null;
            frame = new KeyFrame();
            frame.Id = Guid.NewGuid();
            frame.KeyTime = time;
            frame.Animation = animation;
            if (currentValue != null)
                frame.KeyValue = currentValue;
            animation.KeyFrames.Insert(animation.KeyFrames.Count(k => k.KeyTime <= time), frame);
            AdjustPrevNextKeys(frame, animation);
            return frame;
        }

        /// <summary>
        /// Value of the animation at that time, as a keyframe can hold it: a point computed on a
        /// Bézier path becomes a point of its own.
        /// </summary>
        private static object GetCurrentValue(Animation animation, TimeSpan time)
        {
            object value;
            if (animation.Storyboard != null && animation.Element != null)
                value = animation.Storyboard.GetPropertyValue(time, animation.Element, animation.Property);
            else
                value = GetPropertyValueWithoutTransitions(animation, time);
            BezierPoint point = value as BezierPoint;
            if (point != null && point.IsCalculatedPoint)
            {
                BezierPoint realPoint = new BezierPoint();
                realPoint.SetValuesRaw(point.Pos.X, point.Pos.Y, point.Pos.X, point.Pos.Y, point.Pos.X, point.Pos.Y);
                value = realPoint;
            }
            return value;
        }

        /// <summary>
        /// Puts the keyframe in its place in time order, links it and the following keyframe to
        /// their predecessors (PrevKeyTime), and brings the durations up to date.
        /// </summary>
        public static void AdjustPrevNextKeys(KeyFrame keyFrame, Animation animation)
        {
            if (keyFrame == null || animation == null)
                return;
            int index = animation.KeyFrames.IndexOf(keyFrame);
            if (index >= 0)
            {
                int target = animation.KeyFrames.Count(k => k != keyFrame && k.KeyTime <= keyFrame.KeyTime);
                if (target != index)
                    animation.KeyFrames.Move(index, target);
            }
            KeyFrame before = GetExistingKeyFrameBefore(animation, keyFrame.KeyTime, false);
            keyFrame.PrevKeyTime = before != null ? before.KeyTime : TimeSpan.Zero;
            KeyFrame after = GetExistingKeyFrameAfter(animation, keyFrame.KeyTime);
            if (after != null)
                after.PrevKeyTime = keyFrame.KeyTime;
            AdjustDuration(animation);
        }

        /// <summary>
        /// Value of the animation at that time without moving between keyframes: the value of the
        /// last keyframe reached, or before the first one the element's own value (off for an
        /// effect).
        /// </summary>
        public static object GetPropertyValueWithoutTransitions(Animation animation, TimeSpan time)
        {
            if (animation == null)
                return null;
            object startValue = animation.Element != null ? animation.Element.GetDefaultValueByProperty(animation.Property) : null;
            if (startValue == null && animation.Property != null && animation.Property.PropType != null && animation.Property.PropType.IsValueType)
                startValue = Activator.CreateInstance(animation.Property.PropType);
            return Storyboard.GetAnimationValue(animation, time, startValue, false);
        }

        #endregion

        #region Hidden storyboard start

        /// <summary>
        /// The value the property has when the storyboard starts: its hidden start keyframe's
        /// value, otherwise its value at zero.
        /// </summary>
        public static object GetHiddenSbStartKeyValue(Storyboard storyboard, Element element, string propName)
        {
            Animation animation = GetExistingAnimation(storyboard, element, propName);
            KeyFrame frame = GetExistingKeyFrame(animation, TimeSpan.Zero);
            if (frame != null && frame.IsHiddenSbStart && frame.KeyValue != null)
                return frame.KeyValue;
            return storyboard.GetPropertyValue(TimeSpan.Zero, element, AnimatableProperties.Instance.GetPropertyByName(propName));
        }

        /// <summary>
        /// Sets the value the property has when the storyboard starts, in a hidden keyframe at
        /// zero (created if needed).
        /// </summary>
        public static void SetHiddenSbStartKeyValue(Storyboard storyboard, Element element, string propName, object value)
        {
            Animation animation = GetOrCreateAnimation(storyboard, element, propName);
            KeyFrame frame = GetExistingKeyFrame(animation, TimeSpan.Zero);
            if (frame == null)
            {
                frame = GetOrCreateKeyFrame(animation, TimeSpan.Zero);
                frame.IsHiddenSbStart = true;
            }
            frame.KeyValue = ConvertToPropertyType(value, animation.Property != null ? animation.Property.PropType : null);
        }

        #endregion

        #region Setting values

        /// <summary>
        /// The objects that take a value set in record mode at that time, each paired with what
        /// it takes: tag means the new value, anything else is the value it keeps. In the main
        /// storyboard at zero, before any keyframe, that is the element itself. Otherwise it is
        /// the keyframe at that time (created if needed); a property that had no keyframe before
        /// that time also gets one at zero that keeps its present start value, so the change moves
        /// from there.
        /// </summary>
        public static List<DelayedValueContainer> GetObjectsToSetValueInRecordMode(Storyboard storyboard, Element element, string propName, string tag, TimeSpan time)
        {
            List<DelayedValueContainer> result = new List<DelayedValueContainer>();
            AnimatableProperty property = AnimatableProperties.Instance.GetPropertyByName(propName);
            Animation animation = GetExistingAnimation(storyboard, element, propName);
            bool hasFrames = animation != null && animation.KeyFrames.Count > 0;
            if (storyboard.IsMainStoryboard && time == TimeSpan.Zero && !hasFrames)
            {
                result.Add(new DelayedValueContainer(element, tag));
                return result;
            }

            object startValue = storyboard.GetPropertyValue(TimeSpan.Zero, element, property);
            animation = GetOrCreateAnimation(storyboard, element, propName);
            if (time > TimeSpan.Zero && GetExistingKeyValueBefore(animation, time) == null)
            {
                KeyFrame start = GetOrCreateKeyFrame(animation, TimeSpan.Zero);
                start.IsHiddenSbStart = !storyboard.IsMainStoryboard;
                result.Add(new DelayedValueContainer(start, startValue));
            }
            result.Add(new DelayedValueContainer(GetOrCreateKeyFrame(animation, time), tag));
            return result;
        }

        /// <summary>
        /// Record mode: the value becomes the property's keyframe value at that time (see
        /// GetObjectsToSetValueInRecordMode).
        /// </summary>
        public static void SetValueInRecordMode(Storyboard storyboard, Element element, string propName, object value, TimeSpan time)
        {
            foreach (DelayedValueContainer container in GetObjectsToSetValueInRecordMode(storyboard, element, propName, Constants.ENDVALUE, time))
            {
                object newValue = ReferenceEquals(container.Value, Constants.ENDVALUE) ? value : container.Value;
                SetObjectPropertyByName(container.TargetObject, propName, newValue);
            }
        }

        /// <summary>
        /// Normal mode: the value holds for the whole storyboard. Without an animation it becomes
        /// the element's own value; otherwise it replaces the value of the keyframe in force at
        /// that time (the element's own value before the first keyframe).
        /// </summary>
        public static void SetValueInNormalMode(Storyboard storyboard, Element element, string propName, object value, TimeSpan time)
        {
            Animation animation = GetExistingAnimation(storyboard, element, propName);
            KeyFrame frame = animation == null ? null : animation.KeyFrames.Where(k => k.KeyTime <= time && k.KeyValue != null).OrderBy(k => k.KeyTime).LastOrDefault();
            if (frame != null)
                SetObjectPropertyByName(frame, propName, value);
            else
                SetObjectPropertyByName(element, propName, value);
        }

        /// <summary>
        /// Normal mode for Left, Top, Width and Height: the element's own value and all of its
        /// keyframes in the storyboard change by the same amount, so an animated element moves or
        /// resizes as a whole; a move also moves its Bézier path.
        /// </summary>
        public static void SetValueInNormalMode_Sonderlocke_XYWH(Storyboard storyboard, Element element, string propName, object value, TimeSpan time)
        {
            AnimatableProperty property = AnimatableProperties.Instance.GetPropertyByName(propName);
            double current = Convert.ToDouble(storyboard.GetPropertyValue(time, element, property, true), CultureInfo.InvariantCulture);
            double delta = Convert.ToDouble(value, CultureInfo.InvariantCulture) - current;
            if (delta == 0)
                return;
            SetObjectPropertyByName(element, propName, Convert.ToDouble(GetObjectPropertyByName(element, propName), CultureInfo.InvariantCulture) + delta);
            Animation animation = GetExistingAnimation(storyboard, element, propName);
            if (animation != null)
            {
                foreach (KeyFrame frame in animation.KeyFrames.Where(k => k.KeyValue != null).ToList())
                    frame.KeyValue = Convert.ToDouble(frame.KeyValue, CultureInfo.InvariantCulture) + delta;
            }
            if (propName == "Left" || propName == "Top")
            {
                double dx = propName == "Left" ? delta : 0;
                double dy = propName == "Top" ? delta : 0;
                if (element.BezierStart != null)
                    element.BezierStart.MoveBy(dx, dy);
                Animation bezier = GetExistingAnimation(storyboard, element, BEZIERPOINT);
                if (bezier != null)
                {
                    foreach (KeyFrame frame in bezier.KeyFrames)
                    {
                        BezierPoint point = frame.KeyValue as BezierPoint;
                        if (point != null && point != element.BezierStart)
                            point.MoveBy(dx, dy);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a property by name. For a keyframe the value becomes its KeyValue (in the type of
        /// the animated property); for "Bézier" on an element it is its BezierStart. The value is
        /// converted to the property's type; null leaves a property of value type unchanged.
        /// </summary>
        public static void SetObjectPropertyByName(object obj, string propName, object value)
        {
            if (obj == null)
                return;
            KeyFrame frame = obj as KeyFrame;
            if (frame != null)
            {
                Type type = frame.Animation != null && frame.Animation.Property != null ? frame.Animation.Property.PropType : null;
                frame.KeyValue = ConvertToPropertyType(value, type);
                return;
            }
            PropertyInfo pi = obj.GetType().GetProperty(propName == BEZIERPOINT ? "BezierStart" : propName);
            if (pi == null || !pi.CanWrite)
                return;
            if (value == null && pi.PropertyType.IsValueType && Nullable.GetUnderlyingType(pi.PropertyType) == null)
                return;
            pi.SetValue(obj, ConvertToPropertyType(value, pi.PropertyType), null);
        }

        private static object GetObjectPropertyByName(object obj, string propName)
        {
            PropertyInfo pi = obj.GetType().GetProperty(propName);
            return pi != null ? pi.GetValue(obj, null) : null;
        }

        private static object ConvertToPropertyType(object value, Type type)
        {
            if (value == null || type == null || type.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return Enum.ToObject(target, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            return value;
        }

        #endregion

        #region Other

        /// <summary>
        /// The time rounded to the timeline raster (Configuration.TimeRasterMillis).
        /// </summary>
        public static TimeSpan SnapTimeToRaster(TimeSpan time)
        {
            int raster = Configuration.Instance.TimeRasterMillis;
            if (raster <= 0)
                return time;
            return TimeSpan.FromMilliseconds(Math.Round(time.TotalMilliseconds / raster) * raster);
        }

        /// <summary>
        /// The point at that distance from start towards end (start itself when both are the
        /// same).
        /// </summary>
        public static Point GetPointOnLine(Point start, Point end, double distance)
        {
            Vector direction = end - start;
            if (direction.Length == 0)
                return start;
            direction.Normalize();
            return start + direction * distance;
        }

        /// <summary>
        /// After a change of a geometry's look: a symbol gets its InnerHtml in the new colors,
        /// and the rendered files are dropped (with deleteFiles) and named anew.
        /// </summary>
        public static void HandleGeometryChanged(EGeometry geometry, Storyboard storyboard, bool deleteFiles)
        {
            if (geometry == null)
                return;
            ESVGSymbol symbol = geometry as ESVGSymbol;
            if (symbol != null)
            {
                GeometryData data = storyboard != null
                    ? storyboard.GetPropertyValue(storyboard.CurrentTime, geometry, AnimatableProperties.Instance.GetPropertyByName("GeometryData")) as GeometryData
                    : geometry.GeometryData;
                symbol.CreateInnerHtml(data ?? geometry.GeometryData);
            }
            if (deleteFiles && geometry.Scene != null && geometry.Scene.Project != null)
                StorageHelper.Instance.DeleteAllGeometryFiles(geometry);
            geometry.ChangeCounter++;
        }

        #endregion
    }
}
