/*
 * A single key frame of an animation: a time, a value, an easing item and its owning Animation.
 * The start-frame and end-frame queries ask AnimationHelper for neighbouring frames in the same
 * Animation and decide by the property's HtmlGroupType, so Animation must be set before they are
 * read. Changes to time, value and easing are undo-recorded unless MyUndoRoot.IsCopying is set;
 * changes to Animation and IsSelected are not. Serialization is custom: GetObjectData and the
 * deserializing constructor share the same key names.
 */
using Animator.Classes;
using Animator.Interfaces;
using MonitoredUndo;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Animator.Model
{
    [Serializable]
    public class KeyFrame : ModelBase, IComparable<KeyFrame>, ISupportsUndo, ISelectable, ISerializable
    {
        private bool isHiddenSbStart;
        private TimeSpan keyTime;
        private TimeSpan prevKeyTime;
        private TimeSpan timeOffset;
        private object keyValue;
        private EasingItem timingFunction;
        private Animation animation;
        private bool isSelected;

        public KeyFrame()
        {
        }

        /// <summary>
        /// Keys must match those written by GetObjectData. The id field is set directly, which
        /// bypasses the Id setter so it does not issue a new IdExt and the stored IdExt is kept.
        /// </summary>
        public KeyFrame(SerializationInfo info, StreamingContext context)
        {
            this.isHiddenSbStart = info.GetBoolean("isHiddenSbStart");
            this.keyTime = (TimeSpan)info.GetValue("keyTime", typeof(TimeSpan));
            this.prevKeyTime = (TimeSpan)info.GetValue("prevKeyTime", typeof(TimeSpan));
            this.timeOffset = (TimeSpan)info.GetValue("timeOffset", typeof(TimeSpan));
            this.keyValue = info.GetValue("keyValue", typeof(object));
            try
            {
                this.timingFunction = (EasingItem)info.GetValue("timingFunction", typeof(EasingItem));
            }
            catch
            {
                // Handles records whose timingFunction entry holds a TimingFunction, converting it
                // to an EasingItem by cast.
                this.timingFunction = (EasingItem)(TimingFunction)info.GetValue("timingFunction", typeof(TimingFunction));
            }
            this.animation = (Animation)info.GetValue("animation", typeof(Animation));
            this.isSelected = info.GetBoolean("isSelected");
            this.IdExt = info.GetString("ModelBase+idExt");
            this.id = (Guid)info.GetValue("id", typeof(Guid));
        }

        public bool IsHiddenSbStart
        {
            get
            {
                return this.isHiddenSbStart;
            }
            set
            {
                if (this.isHiddenSbStart == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "IsHiddenSbStart", this.isHiddenSbStart, value);
                this.isHiddenSbStart = value;
                this.FirePropertyChanged("IsHiddenSbStart");
            }
        }

        public TimeSpan KeyTime
        {
            get
            {
                return this.keyTime;
            }
            set
            {
                if (this.keyTime == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "KeyTime", this.keyTime, value);
                this.keyTime = value;
                this.FirePropertyChanged("KeyTime");
            }
        }

        public TimeSpan HtmlKeyTime
        {
            get
            {
                // A zero time is emitted as 100 ms, while a 2 s time stays 2 s.
                if (this.keyTime == TimeSpan.Zero)
                    return TimeSpan.FromMilliseconds(100.0);
                return this.keyTime;
            }
        }

        public TimeSpan PrevKeyTime
        {
            get
            {
                return this.prevKeyTime;
            }
            set
            {
                if (this.prevKeyTime == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "PrevKeyTime", this.prevKeyTime, value);
                this.prevKeyTime = value;
                this.FirePropertyChanged("PrevKeyTime");
            }
        }

        public TimeSpan TimeOffset
        {
            get
            {
                return this.timeOffset;
            }
            set
            {
                if (this.timeOffset == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "TimeOffset", this.timeOffset, value);
                this.timeOffset = value;
                this.FirePropertyChanged("TimeOffset");
            }
        }

        public object KeyValue
        {
            get
            {
                return this.keyValue;
            }
            set
            {
                if (this.keyValue == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "KeyValue", this.keyValue, value);
                this.keyValue = value;
                this.FirePropertyChanged("KeyValue");
            }
        }

        public EasingItem TimingFunction
        {
            get
            {
                return this.timingFunction;
            }
            set
            {
                if (this.timingFunction == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "TimingFunction", this.timingFunction, value);
                this.timingFunction = value;
                this.FirePropertyChanged("TimingFunction");
            }
        }

        /// <summary>
        /// Returns the value of the nearest existing frame before this one's KeyTime, or null when
        /// there is none.
        /// </summary>
        public object PrevKeyValue
        {
            get
            {
                KeyFrame previousFrame = AnimationHelper.GetExistingKeyFrameBefore(this.Animation, this.KeyTime, true);
                if (previousFrame != null)
                    return previousFrame.KeyValue;
                return null;
            }
        }

        public Animation Animation
        {
            get
            {
                return this.animation;
            }
            set
            {
                if (this.animation == value)
                    return;
                this.animation = value;
                this.FirePropertyChanged("Animation");
            }
        }

        /// <summary>
        /// Orders by KeyTime only, so frames at the same time compare equal; a null other throws.
        /// </summary>
        public int CompareTo(KeyFrame other)
        {
            return this.KeyTime.CompareTo(other.KeyTime);
        }

        public object GetUndoRoot()
        {
            return MyUndoRoot.IsCopying ? null : (object)MyUndoRoot.Instance;
        }

        /// <summary>
        /// Example: "?-kf at 00:00:01 = 5" when no Animation is set.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-kf at {1} = {2}", this.animation != null ? this.animation.Property.PropName : "?", this.keyTime, this.keyValue);
        }

        public bool IsChangesStartFrame
        {
            get
            {
                // A Changes frame starts itself: any frame that is not hidden and has a value.
                if (this.Animation.Property.HtmlGroupType != AnimatableProperty.HtmlGroupTypes.Changes || this.IsHiddenSbStart)
                    return false;
                return this.KeyValue != null;
            }
        }

        public bool IsTransformsStartFrame
        {
            get
            {
                if (this.Animation.Property.HtmlGroupType != AnimatableProperty.HtmlGroupTypes.Transforms || this.IsHiddenSbStart)
                    return false;
                // A Transforms frame starts a segment only if a later frame exists and that frame
                // has a value.
                KeyFrame nextFrame = AnimationHelper.GetExistingKeyFrameAfter(this.Animation, this.KeyTime);
                return nextFrame != null && nextFrame.KeyValue != null;
            }
        }

        public bool IsTransitionsStartFrame
        {
            get
            {
                // Bézier frames always count as transition starts; this check comes before the
                // hidden check.
                if (this.Animation.Property.PropName == "Bézier")
                    return true;
                if (this.Animation.Property.HtmlGroupType != AnimatableProperty.HtmlGroupTypes.Transition || this.IsHiddenSbStart)
                    return false;
                KeyFrame nextFrame = AnimationHelper.GetExistingKeyFrameAfter(this.Animation, this.KeyTime);
                if (nextFrame != null)
                    return nextFrame.KeyValue != null;
                // With no later frame, a lone frame still starts a transition, but the last of
                // several frames does not.
                return this.Animation.KeyFrames.Count == 1;
            }
        }

        public bool NextKeyFrameHasValue
        {
            get
            {
                KeyFrame nextFrame = AnimationHelper.GetExistingKeyFrameAfter(this.Animation, this.KeyTime);
                return nextFrame != null && nextFrame.KeyValue != null;
            }
        }

        /// <summary>
        /// A Changes frame is its own end. For Transforms and Transition, a frame at 0 s followed
        /// by one at 2 s with a value ends at the 2 s frame. A lone frame with a value ends at
        /// itself. The last of several frames yields null, as does any frame in another group.
        /// </summary>
        public KeyFrame CorrespondingEndFrame
        {
            get
            {
                if (this.Animation.Property.HtmlGroupType == AnimatableProperty.HtmlGroupTypes.Changes)
                    return this;
                if (this.Animation.Property.HtmlGroupType == AnimatableProperty.HtmlGroupTypes.Transforms || this.Animation.Property.HtmlGroupType == AnimatableProperty.HtmlGroupTypes.Transition)
                {
                    KeyFrame nextFrame = AnimationHelper.GetExistingKeyFrameAfter(this.Animation, this.KeyTime);
                    if (nextFrame != null && nextFrame.KeyValue != null)
                        return nextFrame;
                    if (this.Animation.KeyFrames.Count == 1 && this.Animation.KeyFrames.First<KeyFrame>().KeyValue != null)
                        return this;
                }
                return null;
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected == value)
                    return;
                this.isSelected = value;
                this.FirePropertyChanged("IsSelected");
            }
        }

        protected KeyFrame CreateClone(KeyFrame source)
        {
            // Creates the runtime type from the executing assembly with its parameterless
            // constructor, then copies each public writable property through its setter. Reference
            // values such as KeyValue are copied as references, not duplicated, and GetProperties
            // returns properties in no fixed order.
            KeyFrame clone = (KeyFrame)Assembly.GetExecutingAssembly().GetType(source.GetType().FullName).GetConstructor(Type.EmptyTypes).Invoke((object[])null);
            foreach (PropertyInfo property in clone.GetType().GetProperties())
            {
                if (property.CanWrite)
                    property.SetValue((object)clone, property.GetValue((object)source, (object[])null), (object[])null);
            }
            // Set last, so the clone gets its own Id and, through the ModelBase setter, a fresh
            // IdExt that replaces the one copied from the source.
            clone.Id = Guid.NewGuid();
            return clone;
        }

        public KeyFrame DeepClone(Animation cloneAni)
        {
            KeyFrame frame = this.CreateClone(this);
            // Replaces the source's Animation, which CreateClone copied along with the other
            // properties.
            frame.Animation = cloneAni;
            return frame;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("isHiddenSbStart", this.isHiddenSbStart);
            info.AddValue("keyTime", this.keyTime, typeof(TimeSpan));
            info.AddValue("prevKeyTime", this.prevKeyTime, typeof(TimeSpan));
            info.AddValue("timeOffset", this.timeOffset, typeof(TimeSpan));
            info.AddValue("keyValue", this.keyValue);
            // Always written as an EasingItem, the type the constructor tries first.
            info.AddValue("timingFunction", this.timingFunction, typeof(EasingItem));
            info.AddValue("animation", this.animation, typeof(Animation));
            info.AddValue("isSelected", this.isSelected);
            info.AddValue("ModelBase+idExt", this.IdExt);
            info.AddValue("id", this.id, typeof(Guid));
        }

        public bool CanSelect
        {
            get
            {
                return true;
            }
        }
    }
}
