/*
 * Shows every effect description in a list box and starts a copy drag of the selected one once the
 * mouse moves far enough with the left button held. The press records a start point, the move
 * compares the distance to the system drag thresholds, and the start point is cleared before
 * dragging so one press starts at most one drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Animator.Model;

namespace Animator.Controls
{
    /// <summary>
    /// The list of effects. The focused effect is applied by the ApplyFocusedEffect command; an
    /// effect can also be dragged onto the stage.
    /// </summary>
    public partial class EffectListControl : UserControl
    {
        /// <summary>
        /// Left press position relative to the list box; null before any press and after a drag has
        /// been started.
        /// </summary>
        private Point? dragStart;

        public EffectListControl()
        {
            InitializeComponent();
            listBox.ItemsSource = EffectDescription.EffectDescriptions;
        }

        public EffectDescription FocusedEffectDescription
        {
            get { return listBox.SelectedItem as EffectDescription; }
        }

        private void listBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(listBox);
        }

        private void listBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!dragStart.HasValue || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector diff = dragStart.Value - e.GetPosition(listBox);
            // The move counts as no drag only while both axes stay under their thresholds;
            // reaching either one starts the drag.
            if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            dragStart = null;
            EffectDescription description = FocusedEffectDescription;
            // The data format is the type's full name, so a drop target must ask for that same
            // string to get the description.
            if (description != null)
                DragDrop.DoDragDrop(listBox, new DataObject(typeof(EffectDescription).FullName, description), DragDropEffects.Copy);
        }
    }
}
