/*
 * Declares int-backed enums for animation data: easing kinds nested in the static Easing class,
 * fill styles and event types.
 */
using System;


namespace Animator.Model
{
    [System.Serializable()]
    public static class Easing
    {

        //------------------------------------------------------
        //		―列挙型―
        //------------------------------------------------------

        /// <summary>
        /// イージングの種類
        /// </summary>
        public enum EasingType : int
        {
            Linear = 0,
            EaseIn = 1,
            EaseOut = 2,
            EaseInOut = 3,
            Custom = 4
        }
    }
    public enum FillStyles : int
    {
        /// <summary>
        /// None is -1, outside the 0-based fill styles.
        /// </summary>
        None = -1,

        Color = 0,
        Gradient = 1,
        Image = 2

    }

    public enum EventTypes : int
    {
        /// <summary>
        /// No member equals 0, so a default EventTypes value is unnamed, not None.
        /// </summary>
        None = -1,

        ExecCustomFunction = 1,
        LoadScene = 2,
        LoadTimeLine = 3,
        GoToUrl = 4,

        // Kinds of trigger, used to order event lists.
        MouseClick = 5,
        AnimationFinished = 6,
        Media = 7,
        ClockReached = 8
    }
}
