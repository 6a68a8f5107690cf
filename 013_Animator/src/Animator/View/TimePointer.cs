using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Animator.View
{
    /// <summary>
    /// Holds the current time of the editor (the play head). The time ruler shows it; every view
    /// that depends on the time listens to CurrentTimeChanged. An animation clock can drive the
    /// time; State tells whether it runs.
    /// </summary>
    public class TimePointer : FrameworkElement
    {
        public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register(
            "CurrentTime", typeof(TimeSpan), typeof(TimePointer),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCurrentTimeChanged));

        private AnimationClock clock;

        public event EventHandler CurrentTimeChanged;

        public TimeSpan CurrentTime
        {
            get { return (TimeSpan)GetValue(CurrentTimeProperty); }
            set { SetValue(CurrentTimeProperty, value); }
        }

        /// <summary>
        /// The clock that animates CurrentTime. Setting null detaches it; the time stays where the
        /// clock left it.
        /// </summary>
        public AnimationClock Clock
        {
            get { return clock; }
            set
            {
                TimeSpan time = CurrentTime;
                clock = value;
                ApplyAnimationClock(CurrentTimeProperty, value);
                if (value == null) CurrentTime = time;
            }
        }

        public ClockState State
        {
            get { return clock == null ? ClockState.Stopped : clock.CurrentState; }
        }

        public void Stop()
        {
            if (clock != null && clock.Controller != null)
            {
                TimeSpan time = CurrentTime;
                clock.Controller.Stop();
                Clock = null;
                CurrentTime = time;
            }
        }

        private static void OnCurrentTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePointer pointer = (TimePointer)d;
            pointer.CurrentTimeChanged?.Invoke(pointer, EventArgs.Empty);
        }
    }
}
