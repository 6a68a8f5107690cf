using System;

namespace Animator.Model
{
    /// <summary>
    /// Timing function as older project files store it in a keyframe. Loading turns it into an
    /// EasingItem of the same easing.
    /// </summary>
    [Serializable]
    public class TimingFunction
    {
        public Easing.EasingType EasingType { get; set; }

        public static explicit operator EasingItem(TimingFunction timingFunction)
        {
            if (timingFunction == null)
                return null;
            return new EasingItem(timingFunction.EasingType.ToString(), timingFunction.EasingType);
        }
    }
}
