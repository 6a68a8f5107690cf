using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// The keyframes of one property of one element within a storyboard. KeyFrames is kept in
    /// KeyTime order; Duration is the time of the last keyframe.
    /// </summary>
    [Serializable()]
    public class Animation : ModelBase, ISupportsUndo, ICloneable
    {
        #region Constructor

        public Animation()
        {
            Id = Guid.NewGuid();
            KeyFrames = new ObservableCollection<KeyFrame>();
            RegisterCollectionEvents();
        }

        #endregion

        /// <summary>
        /// Subscribes undo tracking to the current KeyFrames instance. Call it again after
        /// replacing the collection or after loading.
        /// </summary>
        public void RegisterCollectionEvents()
        {
            if (KeyFrames == null)
                KeyFrames = new ObservableCollection<KeyFrame>();
            KeyFrames.CollectionChanged -= KeyFrames_CollectionChanged;
            KeyFrames.CollectionChanged += KeyFrames_CollectionChanged;
        }

        void KeyFrames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DefaultChangeFactory.OnCollectionChanged(this, "KeyFrames", KeyFrames, e);
        }

        #region Properties
        private Element element;
        /// <summary>
        /// Element whose property is animated; null for a scene-wide animation such as an effect
        /// </summary>
        public Element Element
        {
            get { return element; }
            set
            {
                if (element == value) return;
                DefaultChangeFactory.OnChanging(this, "Element", element, value);
                element = value;
                FirePropertyChanged("Element");
            }
        }

        private AnimatableProperty property;
        /// <summary>
        /// The animated property
        /// </summary>
        public AnimatableProperty Property
        {
            get { return property; }
            set
            {
                if (property == value) return;
                DefaultChangeFactory.OnChanging(this, "Property", property, value);
                property = value;
                FirePropertyChanged("Property");
            }
        }

        private Storyboard storyboard;
        /// <summary>
        /// Storyboard containing this animation
        /// </summary>
        public Storyboard Storyboard
        {
            get { return storyboard; }
            set
            {
                if (storyboard == value) return;
                DefaultChangeFactory.OnChanging(this, "Storyboard", storyboard, value);
                storyboard = value;
                FirePropertyChanged("Storyboard");
            }
        }

        private TimeSpan duration;
        /// <summary>
        /// Time of the last keyframe (see AnimationHelper.AdjustDuration)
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
        ObservableCollection<KeyFrame> keyFrames;
        /// <summary>
        /// Keyframes in KeyTime order
        /// </summary>
        public ObservableCollection<KeyFrame> KeyFrames
        {
            get { return keyFrames; }
            set
            {
                if (keyFrames == value) return;
                keyFrames = value;
                FirePropertyChanged("KeyFrames");
            }
        }
        #endregion

        #region ISupportsUndo Members
        public object GetUndoRoot()
        {
            return MyUndoRoot.IsCopying ? null : MyUndoRoot.Instance;
        }
        #endregion

        #region Clone

        /// <summary>
        /// Copy with a new Id and copies of the keyframes, for the same element and storyboard.
        /// </summary>
        public virtual object Clone()
        {
            return DeepClone(Storyboard, Element);
        }

        /// <summary>
        /// Copy with a new Id and copies of the keyframes, for the given storyboard and element.
        /// Effects copy their settings as well.
        /// </summary>
        internal Animation DeepClone(Storyboard storyboard, Element element)
        {
            Animation clone = (Animation)Activator.CreateInstance(GetType());
            clone.Property = Property;
            clone.Element = element;
            clone.Storyboard = storyboard;
            if (this is Effect)
                ((Effect)clone).CopyEffectProperties((Effect)this);
            foreach (KeyFrame kf in KeyFrames)
            {
                KeyFrame kfClone = kf.DeepClone(clone);
                // Bézier points are edited in place, so each copy needs its own.
                if (kfClone.KeyValue is BezierPoint)
                    kfClone.KeyValue = ((BezierPoint)kfClone.KeyValue).Clone();
                clone.KeyFrames.Add(kfClone);
            }
            clone.Duration = Duration;
            return clone;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("{0}.{1}", Element != null ? Element.ToString() : "-", Property != null ? Property.PropName : "?");
        }
    }
}
