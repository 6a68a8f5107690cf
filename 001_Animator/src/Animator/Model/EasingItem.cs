using System;
using System.Drawing;

namespace Animator.Model
{
    /// <summary>
    /// A timing function of a keyframe: one of the standard easings, or a custom cubic curve whose
    /// control points Start and End lie on a 1000 by 1000 grid with y downwards (the curve editor
    /// draws them at half size).
    /// </summary>
    [Serializable]
    public class EasingItem
    {
        public EasingItem(string name, Easing.EasingType easingType)
        {
            Name = name;
            EasingType = easingType;
        }

        public EasingItem(string name, Point start, Point end)
        {
            Name = name;
            EasingType = Easing.EasingType.Custom;
            Start = start;
            End = end;
        }

        public string Name { get; set; }

        public Easing.EasingType EasingType { get; set; }

        /// <summary>First control point of a custom curve.</summary>
        public Point Start { get; set; }

        /// <summary>Second control point of a custom curve.</summary>
        public Point End { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
