/*
 * Lets a thumb inside an ElementView's visual tree move that view. When a drag starts it walks up
 * the visual parents to the nearest ElementView, keeps it for the whole drag and raises its
 * DragStarted. Each delta goes to DragBy, and the reference is cleared when the drag completes.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Animator.View
{
    /// <summary>
    /// A thumb that moves the ElementView it belongs to, with every other selected view.
    /// </summary>
    public class DragThumb : Thumb
    {
        private ElementView view;

        public DragThumb()
        {
            DragStarted += DragThumb_DragStarted;
            DragDelta += DragThumb_DragDelta;
            DragCompleted += DragThumb_DragCompleted;
        }

        private void DragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            view = FindView();
            if (view != null) view.StartDrag();
        }

        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A locked element ignores the deltas, but its view still raised DragStarted and will
            // raise DragCompleted.
            if (view == null || (view.Element != null && view.Element.IsLocked)) return;
            view.DragBy(e.HorizontalChange, e.VerticalChange);
        }

        private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (view != null) view.CompleteDrag();
            // Cleared so that the next drag looks the view up again.
            view = null;
        }

        private ElementView FindView()
        {
            DependencyObject current = this;
            // Stops at the first ElementView ancestor, or returns null when there is none.
            while (current != null && !(current is ElementView))
                current = VisualTreeHelper.GetParent(current);
            return current as ElementView;
        }
    }
}
