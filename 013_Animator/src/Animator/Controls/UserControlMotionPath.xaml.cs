/*
 * Loads the control's XAML layout and keeps the control's own surface out of point hit testing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Animator.Controls
{
    /// <summary>
    /// Interaction logic for MotionPathControl.xaml
    /// </summary>
    public partial class MotionPathControl : UserControl
    {
        public MotionPathControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning null means a point hit test never counts this control's own surface as hit.
        /// </summary>
        protected override System.Windows.Media.HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            Point p = hitTestParameters.HitPoint;
            return null;
        }
    }
}
