/*
 * Pairs a time with a JavaScriptFunction. Both setters ignore a value equal to the current one;
 * any other value is undo-recorded and raises a change notification.
 */
using System;

namespace Animator.Model
{
    [Serializable]
    public class TimeableEvent : ModelBase
    {
        private TimeSpan time;
        private JavaScriptFunction function;


        public TimeableEvent()
        {
        }

        public TimeSpan Time
        {
            get
            {
                return time;
            }
            set
            {
                if (time == value)
                    return;
                MonitoredUndo.DefaultChangeFactory.OnChanging(this, "Time", time, value);
                time = value;
                FirePropertyChanged("Time");
            }
        }

        public JavaScriptFunction Function
        {
            get
            {
                return function;
            }
            set
            {
                if (function == value)
                    return;
                MonitoredUndo.DefaultChangeFactory.OnChanging(this, "Function", function, value);
                function = value;
                FirePropertyChanged("Function");
            }
        }
    }
}
