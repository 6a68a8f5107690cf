using System;
using System.Windows;
using System.Windows.Controls;
using Animator.Model;
using Animator.View;

namespace Animator.Controls
{
    /// <summary>
    /// Base of the settings panels of the effects (named by Effect.ConfigurationControlType).
    /// LoadData shows an effect; the time-dependent values follow the time pointer. A derived
    /// panel's delete button uses deleteEffect_Click.
    /// </summary>
    public class EffectControlBase : UserControl
    {
        public Effect CurrentEffect { get; private set; }

        public TimePointer TimePointer { get; private set; }

        public virtual void LoadData(Effect effect, TimePointer timePointer)
        {
            if (TimePointer != null)
                TimePointer.CurrentTimeChanged -= TimePointer_CurrentTimeChanged;
            CurrentEffect = effect;
            TimePointer = timePointer;
            if (TimePointer != null)
            {
                TimePointer.CurrentTimeChanged += TimePointer_CurrentTimeChanged;
                LoadTimeDependentData();
            }
        }

        public virtual void LoadTimeDependentData()
        {
        }

        private void TimePointer_CurrentTimeChanged(object sender, EventArgs e)
        {
            if (CurrentEffect != null)
                LoadTimeDependentData();
        }

        /// <summary>
        /// Removes the effect from its storyboard as one undo step and hides the panel.
        /// </summary>
        protected void deleteEffect_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentEffect == null || CurrentEffect.Storyboard == null)
                return;
            using (new MonitoredUndo.UndoBatch(MyUndoRoot.Instance, Properties.Resources.Animationenlöschen, true))
            {
                CurrentEffect.Storyboard.Animations.Remove(CurrentEffect);
            }
            if (TimePointer != null)
                TimePointer.CurrentTimeChanged -= TimePointer_CurrentTimeChanged;
            CurrentEffect = null;
            Visibility = Visibility.Collapsed;
        }
    }
}
