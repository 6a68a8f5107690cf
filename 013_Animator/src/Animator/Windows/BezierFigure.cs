/*
 * Renders a cubic bezier from the bottom left corner to the top right corner of a fixed 500 by 500
 * square, with StartBezierPoint and EndBezierPoint as its control points. Both are dependency
 * properties that trigger a redraw, so the mouse handlers only write them and OnRender draws the
 * new curve. A left press near a handle remembers which property to drive and captures the mouse.
 * Each move then writes a clamped position into that property, and the release ends the drag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Animator.Windows
{
    /// <summary>
    /// Draws an easing curve on a 500 x 500 area, from the bottom left (start of the animation) to
    /// the top right (end), with its two bezier control points. Both points can be dragged.
    /// </summary>
    public class BezierFigure : FrameworkElement
    {
        private const double Size = 500;
        /// <summary>
        /// Handles are drawn with this radius but hit within twice it, 14 pixels, which makes them
        /// easier to grab.
        /// </summary>
        private const double HandleRadius = 7;

        /// <summary>
        /// The defaults (100,400) and (400,100) lie on the diagonal x + y = 500, so the initial
        /// curve coincides with the straight diagonal line.
        /// </summary>
        public static readonly DependencyProperty StartBezierPointProperty = DependencyProperty.Register(
            "StartBezierPoint", typeof(Point), typeof(BezierFigure),
            new FrameworkPropertyMetadata(new Point(100, 400), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndBezierPointProperty = DependencyProperty.Register(
            "EndBezierPoint", typeof(Point), typeof(BezierFigure),
            new FrameworkPropertyMetadata(new Point(400, 100), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// This is the property being dragged. It is null when no drag is active.
        /// </summary>
        private DependencyProperty dragged;

        public BezierFigure()
        {
            this.Width = Size;
            this.Height = Size;
        }

        public Point StartBezierPoint
        {
            get { return (Point)this.GetValue(StartBezierPointProperty); }
            set { this.SetValue(StartBezierPointProperty, value); }
        }

        public Point EndBezierPoint
        {
            get { return (Point)this.GetValue(EndBezierPointProperty); }
            set { this.SetValue(EndBezierPointProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // WPF's y axis points down, so (0,500) is the bottom left corner and (500,0) the top
            // right.
            Point origin = new Point(0, Size);
            Point target = new Point(Size, 0);
            Pen gridPen = new Pen(Brushes.LightGray, 1);
            Pen handlePen = new Pen(Brushes.Gray, 1);
            Pen curvePen = new Pen(Brushes.Black, 2);

            // The transparent background makes the whole area take mouse input.
            drawingContext.DrawRectangle(Brushes.Transparent, gridPen, new Rect(0, 0, Size, Size));
            drawingContext.DrawLine(gridPen, origin, target);

            StreamGeometry curve = new StreamGeometry();
            using (StreamGeometryContext context = curve.Open())
            {
                context.BeginFigure(origin, false, false);
                context.BezierTo(this.StartBezierPoint, this.EndBezierPoint, target, true, true);
            }
            curve.Freeze();
            drawingContext.DrawGeometry(null, curvePen, curve);

            drawingContext.DrawLine(handlePen, origin, this.StartBezierPoint);
            drawingContext.DrawLine(handlePen, target, this.EndBezierPoint);
            drawingContext.DrawEllipse(Brushes.OrangeRed, handlePen, this.StartBezierPoint, HandleRadius, HandleRadius);
            drawingContext.DrawEllipse(Brushes.SteelBlue, handlePen, this.EndBezierPoint, HandleRadius, HandleRadius);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point position = e.GetPosition(this);
            // The start handle is tested first, so when both handles lie within 14 pixels of the
            // press, the start handle is taken.
            if ((position - this.StartBezierPoint).Length <= HandleRadius * 2)
                this.dragged = StartBezierPointProperty;
            else if ((position - this.EndBezierPoint).Length <= HandleRadius * 2)
                this.dragged = EndBezierPointProperty;
            else
                return;
            // Capture keeps the moves and the release arriving even when the pointer leaves the
            // square.
            this.CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.dragged == null) return;
            Point position = e.GetPosition(this);
            // Each coordinate is clamped to 0..500, so a drag to (-30, 620) sets the point to (0,
            // 500).
            this.SetValue(this.dragged, new Point(Math.Max(0, Math.Min(Size, position.X)), Math.Max(0, Math.Min(Size, position.Y))));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (this.dragged == null) return;
            this.dragged = null;
            this.ReleaseMouseCapture();
            e.Handled = true;
        }
    }
}
