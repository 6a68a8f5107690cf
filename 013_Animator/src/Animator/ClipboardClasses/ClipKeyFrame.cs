using System;
using Animator.Model;

namespace A5Model.ClipboardClasses
{
    /// <summary>
    /// A key frame as it goes through the clipboard ("Animator_Key_Frame_List"): its property,
    /// its time relative to the earliest copied key frame, its value and its easing.
    /// </summary>
    [Serializable]
    public class ClipKeyFrame
    {
        public ClipKeyFrame(KeyFrame keyFrame, TimeSpan baseTime)
        {
            PropName = keyFrame.Animation.Property.PropName;
            KeyTime = keyFrame.KeyTime - baseTime;
            KeyValue = CloneValue(keyFrame.KeyValue);
            TimingFunction = keyFrame.TimingFunction;
        }

        public string PropName { get; private set; }

        public AnimatableProperty Property
        {
            get { return AnimatableProperties.Instance.GetPropertyByName(PropName); }
        }

        public TimeSpan KeyTime { get; private set; }

        public object KeyValue { get; private set; }

        public EasingItem TimingFunction { get; private set; }

        /// <summary>
        /// Gives the key frame (already placed at baseTime + KeyTime) the copied value and easing.
        /// </summary>
        public void ToKeyFrame(KeyFrame target, TimeSpan baseTime)
        {
            target.KeyValue = CloneValue(KeyValue);
            target.TimingFunction = TimingFunction;
        }

        private static object CloneValue(object value)
        {
            BezierPoint bezierPoint = value as BezierPoint;
            return bezierPoint != null ? bezierPoint.Clone() : value;
        }
    }
}
