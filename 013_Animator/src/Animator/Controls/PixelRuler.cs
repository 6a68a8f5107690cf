/*
 * Draws a horizontal or vertical pixel ruler whose zero lines up with the origin of a stage
 * element, with a tick every 10 pixels and a longer, labelled line every 100 pixels. PixelRuler
 * renders its scale into one DrawingVisual, rebuilt on load, on size change and by ManualRefresh.
 * Ruler and stage positions are both taken in the coordinates of the nearest ancestor Grid,
 * CommonParent. A PixelRulerAdorner on the ruler's adorner layer draws green marks on top for the
 * designer canvas's selection edges and centre, and for helplines that cross the ruler.
 * InjectDependencies supplies that canvas, whose events repaint the adorner; RemoveDependencies
 * detaches those events again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Animator.Classes;
using Animator.Model;
using Animator.View;
using System.Linq;

namespace Animator.Controls
{
    public class PixelRuler : FrameworkElement
    {
        /// <summary>
        /// Created with this element as its parent, so visuals added to it become this ruler's
        /// visual children; DrawRuler clears it and refills it on every draw.
        /// </summary>
        private VisualCollection collection;
        /// <summary>
        /// Copy of the StageElement property, kept by OnStageElementChanged; DrawRuler reads this
        /// field, while the adorner reads the property.
        /// </summary>
        private FrameworkElement stageElement;
        /// <summary>
        /// One pixel wide; half its thickness is added to every tick coordinate so each line covers
        /// a whole pixel.
        /// </summary>
        private Pen borderPen;
        private SolidColorBrush shadedBrush;
        private SolidColorBrush lightBrush;
        private Typeface typeface;

        /// <summary>
        /// Set by InjectDependencies and cleared by RemoveDependencies; the adorner reads its
        /// SelectionBounds, and mouse clicks call into it.
        /// </summary>
        public DesignerCanvas Designer;
        /// <summary>
        /// Null until the Loaded handler runs, which is why the event handlers test it before use.
        /// </summary>
        private PixelRulerAdorner PixelRulerAdorner;
        /// <summary>
        /// Nearest ancestor Grid; until Loaded sets it, DrawRuler draws nothing.
        /// </summary>
        public Grid CommonParent;

        public PixelRuler()
        {
            collection = new VisualCollection(this);
            // Dark fill for the ruler background, with a lighter grey for ticks and labels.
            lightBrush = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            shadedBrush = new SolidColorBrush(Color.FromRgb(150, 150, 150));
            borderPen = new Pen(shadedBrush, 1.0);
            typeface = new Typeface("Verdana");

            this.SizeChanged += new SizeChangedEventHandler(PixelRuler_SizeChanged);
            this.Loaded += new RoutedEventHandler(PixelRuler_Loaded);
            this.MouseDown += PixelRuler_MouseDown;

            // Labels near the far end can run past the ruler, and with a negative zero offset
            // ticks start off the ruler, so drawing is clipped to its bounds.
            ClipToBounds = true;
        }

        /// <summary>
        /// The change callback only stores the new value; setting it does not redraw the scale
        /// until the next size change or ManualRefresh.
        /// </summary>
        public static readonly DependencyProperty StageElementProperty = DependencyProperty.Register(
            "StageElement", typeof(FrameworkElement), typeof(PixelRuler), new UIPropertyMetadata(null, OnStageElementChanged));

        /// <summary>
        /// Defaults to true; there is no change callback, so a new value shows on the next
        /// DrawRuler or adorner render.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalProperty = DependencyProperty.Register(
            "IsHorizontal", typeof(bool), typeof(PixelRuler), new UIPropertyMetadata(true));

        /// <summary>
        /// A null argument is passed on as null, and SetHelplines keeps the previous list in that
        /// case, so the adorner simply repaints.
        /// </summary>
        void Designer_HelplinesChanged(object sender, HelplineEventArgs e)
        {
            if (PixelRulerAdorner != null)
                PixelRulerAdorner.SetHelplines(e == null ? null : e.Helplines);
        }

        private void PixelRuler_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a helpline matching the ruler's orientation; Designer must already be
            // injected, as it is used without a check.
            if (e.LeftButton == MouseButtonState.Pressed)
                Designer.StartHelpline(IsHorizontal);
        }

        /// <summary>
        /// Pairs with RemoveDependencies, which unsubscribes the same two handlers and clears
        /// Designer.
        /// </summary>
        public void InjectDependencies(DesignerCanvas designer)
        {
            Designer = designer;
            Designer.SelectionBoundsChanged += designer_SelectionBoundsChanged;
            Designer.HelplinesChanged += Designer_HelplinesChanged;
        }

        public void RemoveDependencies()
        {
            // Designer must still be set here, since both unsubscriptions go through it.
            Designer.SelectionBoundsChanged -= designer_SelectionBoundsChanged;
            Designer.HelplinesChanged -= Designer_HelplinesChanged;
            Designer = null;
        }

        /// <summary>
        /// Selection changes move only the green marks, so only the adorner is repainted, not the
        /// scale.
        /// </summary>
        void designer_SelectionBoundsChanged(object sender, EventArgs e)
        {
            if (PixelRulerAdorner != null)
                PixelRulerAdorner.InvalidateVisual();
        }

        /// <summary>
        /// CommonParent must be found before the first draw, because DrawRuler returns early
        /// without it. The adorner is created only once the element has an adorner layer.
        /// </summary>
        private void PixelRuler_Loaded(object sender, RoutedEventArgs e)
        {
            CommonParent = WpfHelper.TryFindParent<Grid>(this);
            DrawRuler();

            var layer = AdornerLayer.GetAdornerLayer(this);
            // Snapping on the layer keeps the adorner's one-pixel lines on whole device pixels.
            layer.SnapsToDevicePixels = true;
            layer.UseLayoutRounding = true;
            PixelRulerAdorner = new PixelRulerAdorner(this);
            layer.Add(PixelRulerAdorner);
        }

        public UIElement StageElement
        {
            get { return (UIElement)GetValue(StageElementProperty); }
            set { SetValue(StageElementProperty, value); }
        }

        /// <summary>
        /// A value that is not a FrameworkElement is stored as null in the field.
        /// </summary>
        private static void OnStageElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ruler = d as PixelRuler;
            if (ruler == null) return;
            ruler.stageElement = e.NewValue as FrameworkElement;
        }

        /// <summary>
        /// Load and size change are the only other triggers for DrawRuler, so this is the way to
        /// redraw the scale after the stage moves inside CommonParent.
        /// </summary>
        public void ManualRefresh()
        {
            DrawRuler();
            if (PixelRulerAdorner != null)
                PixelRulerAdorner.InvalidateVisual();
        }

        public bool IsHorizontal
        {
            get { return (bool)GetValue(IsHorizontalProperty); }
            set { SetValue(IsHorizontalProperty, value); }
        }

        private void PixelRuler_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawRuler();
        }

        /// <summary>
        /// The zero tick sits at remainder, the stage origin minus the ruler origin. With the ruler
        /// at x 20 and the stage at 55, remainder is 35: the first loop draws ticks at 35, 25, 15
        /// and 5 (distances 0, -10, -20, -30) and the second draws 35, 45, 55 and on while below
        /// ActualWidth, so the zero tick is drawn twice. With remainder 135 the first loop also
        /// reaches 35, a major tick labelled -100.
        /// </summary>
        private void DrawRuler()
        {
            try
            {
                // In the designer no drawing is done, and the visual collection is left as it is.
                if (DesignerProperties.GetIsInDesignMode(this)) return;
                if (CommonParent == null) return;

                var drawingVisual = new DrawingVisual();
                // Clearing before adding keeps at most one visual in the collection.
                collection.Clear();
                collection.Add(drawingVisual);
                using (var dc = drawingVisual.RenderOpen())
                {
                    // Both origins are truncated to whole pixels below, so the zero tick always
                    // falls on an integer position.
                    var origin = this.TransformToAncestor(CommonParent).Transform(new Point(0, 0));
                    var stageOrigin = stageElement.TransformToAncestor(CommonParent).Transform(new Point(0, 0));
                    dc.DrawRectangle(lightBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));
                    if (IsHorizontal)
                    {
                        int remainder = (int)stageOrigin.X - (int)origin.X;
                        for (int i = remainder; i >= 0; i -= 10)
                        {
                            DrawHorizontalTick(dc, remainder, i, i - remainder);
                        }
                        for (int i = remainder; i < ActualWidth; i += 10)
                        {
                            DrawHorizontalTick(dc, remainder, i, i - remainder);
                        }
                    }
                    else
                    {
                        int remainder = (int)stageOrigin.Y - (int)origin.Y;
                        for (int i = remainder; i >= 0; i -= 10)
                        {
                            DrawVerticalTick(dc, remainder, i, i - remainder);
                        }
                        for (int i = remainder; i < ActualHeight; i += 10)
                        {
                            DrawVerticalTick(dc, remainder, i, i - remainder);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        private void DrawHorizontalTick(DrawingContext dc, int remainder, int position, int distance)
        {
            // The position is always a multiple of 10 away from remainder, so the test below is
            // true every tenth tick, including at negative distances, since -100 % 100 is 0 in C#.
            var adjust = position + borderPen.Thickness / 2;
            if ((position - remainder) % (100) == 0)
            {
                // A major line runs from the top to 5 pixels above the bottom, with a 7-point
                // label placed just right of it near the bottom.
                dc.DrawLine(borderPen, new Point(adjust, 0), new Point(adjust, ActualHeight - 5));
                var text = new FormattedText(distance.ToString() ?? "", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 7, shadedBrush);
                dc.DrawText(text, new Point(adjust + 1, ActualHeight - 12));
            }
            else
            {
                // A minor tick is 4 pixels long, starting at the top edge.
                dc.DrawLine(borderPen, new Point(adjust, 0), new Point(adjust, 4));
            }
        }

        /// <summary>
        /// Same scheme as DrawHorizontalTick with the axes swapped; major lines run to 5 pixels
        /// short of the right edge.
        /// </summary>
        private void DrawVerticalTick(DrawingContext dc, int remainder, int position, int distance)
        {
            var adjust = position + borderPen.Thickness / 2;
            if ((position - remainder) % (100) == 0)
            {
                dc.DrawLine(borderPen, new Point(0, adjust), new Point(ActualWidth - 5, adjust));
                var text = (distance.ToString() ?? "");
                var items = "";
                // Each character is put on its own line so the label reads top to bottom, e.g.
                // -100 becomes four stacked lines at x 8, starting at the tick.
                for (int i = 0; i < text.Length; i++)
                {
                    items += text[i].ToString() + "\r\n";
                }
                var formattedText = new FormattedText(items, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 7, shadedBrush);
                dc.DrawText(formattedText, new Point(8, adjust));
            }
            else
            {
                dc.DrawLine(borderPen, new Point(0, adjust), new Point(4, adjust));
            }
        }

        protected override int VisualChildrenCount
        {
            // Zero until the first successful DrawRuler, then one.
            get { return collection.Count; }
        }

        /// <summary>
        /// The collection holds only the single DrawingVisual built by DrawRuler.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= collection.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            return collection[index];
        }
    }

    /// <summary>
    /// Overlay on a PixelRuler that draws green lines for the designer's selection bounds and
    /// helplines.
    /// </summary>
    public class PixelRulerAdorner : Adorner
    {
        private PixelRuler pixelRuler;
        /// <summary>
        /// Stays null if the resource is not found, and OnRender then draws nothing.
        /// </summary>
        private Pen GreenPen;
        /// <summary>
        /// Kept from the last non-null SetHelplines call and enumerated several times per render.
        /// </summary>
        private IEnumerable<Helpline> helplines;

        public PixelRulerAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The adorned element must be a PixelRuler, or this cast throws.
            pixelRuler = (PixelRuler)adornedElement;
            SolidColorBrush brush = TryFindResource("TheGreenSolidColorBrush") as SolidColorBrush;
            if (brush != null)
                GreenPen = new Pen(brush, 1);
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Returns with nothing drawn when the pen or designer is missing, or when there is
            // neither a selection nor any helpline.
            if (GreenPen == null || pixelRuler == null || pixelRuler.Designer == null || 
                (pixelRuler.Designer.SelectionBounds == Rect.Empty && (helplines == null || helplines.Count() == 0))) return;
            Point ruleOrigin = pixelRuler.TransformToAncestor(pixelRuler.CommonParent).Transform(new Point(0, 0));
            Point stageOrigin = pixelRuler.StageElement.TransformToAncestor(pixelRuler.CommonParent).Transform(new Point(0, 0));
            var guidlineSet = new GuidelineSet();
            Point? nearEdgeStart = null;
            Point? nearEdgeEnd = null;
            Point? centreStart = null;
            Point? centreEnd = null;
            Point? farEdgeStart = null;
            Point? farEdgeEnd = null;
            // The same stage-minus-ruler whole-pixel offset that DrawRuler uses as its zero, added
            // to selection and helpline positions to place them on the ruler.
            var offsetX = (int)stageOrigin.X - (int)ruleOrigin.X;
            var offsetY = (int)stageOrigin.Y - (int)ruleOrigin.Y;
            if (pixelRuler.IsHorizontal)
            {
                // The selection's left edge is rounded to the nearest pixel by adding 0.5 and
                // truncating. For example, with offsetX 35, Left 10.6 and Width 20.9, the left
                // edge is 46, the right edge is 66 and the centre is 56.
                var leftEdge = offsetX + (int)(pixelRuler.Designer.SelectionBounds.Left + 0.5);
                var rightEdge = leftEdge + (int)(pixelRuler.Designer.SelectionBounds.Width);
                var centreX = leftEdge + (rightEdge - leftEdge) / 2;
                // Each mark is kept only when it falls within the ruler's length; marks left null
                // are skipped in both the guideline and drawing steps.
                if (leftEdge >= 0 && leftEdge <= pixelRuler.ActualWidth)
                {
                    nearEdgeStart = new Point(leftEdge, 0);
                    nearEdgeEnd = new Point(leftEdge, ActualHeight);
                }
                if (centreX >= 0 && centreX <= pixelRuler.ActualWidth)
                {
                    centreStart = new Point(centreX, 0);
                    centreEnd = new Point(centreX, ActualHeight);
                }
                if (rightEdge >= 0 && rightEdge <= pixelRuler.ActualWidth)
                {
                    farEdgeStart = new Point(rightEdge, 0);
                    farEdgeEnd = new Point(rightEdge, ActualHeight);
                }
            }
            else
            {
                // Top is truncated rather than rounded: with offsetY 20, Top 10.6 and Height 20.9,
                // the top edge is 30, the bottom 50 and the centre 40.
                var topEdge = offsetY + (int)(pixelRuler.Designer.SelectionBounds.Top);
                var bottomEdge = topEdge + (int)(pixelRuler.Designer.SelectionBounds.Height);
                var centreY = topEdge + (bottomEdge - topEdge) / 2;
                if (topEdge >= 0 && topEdge <= pixelRuler.ActualHeight)
                {
                    nearEdgeStart = new Point(0, topEdge);
                    nearEdgeEnd = new Point(ActualWidth, topEdge);
                }
                if (centreY >= 0 && centreY <= pixelRuler.ActualHeight)
                {
                    centreStart = new Point(0, centreY);
                    centreEnd = new Point(ActualWidth, centreY);
                }
                if (bottomEdge >= 0 && bottomEdge <= pixelRuler.ActualHeight)
                {
                    farEdgeStart = new Point(0, bottomEdge);
                    farEdgeEnd = new Point(ActualWidth, bottomEdge);
                }
            }
            // Guidelines half a pixel past each integer position make the one-pixel green lines
            // snap to a single pixel column or row.
            if (nearEdgeStart != null)
            {
                guidlineSet.GuidelinesX.Add(nearEdgeStart.Value.X + 0.5);
                guidlineSet.GuidelinesY.Add(nearEdgeStart.Value.Y + 0.5);
            }
            if (nearEdgeEnd != null)
            {
                guidlineSet.GuidelinesX.Add(nearEdgeEnd.Value.X + 0.5);
                guidlineSet.GuidelinesY.Add(nearEdgeEnd.Value.Y + 0.5);
            }
            if (centreStart != null)
            {
                guidlineSet.GuidelinesX.Add(centreStart.Value.X + 0.5);
                guidlineSet.GuidelinesY.Add(centreStart.Value.Y + 0.5);
            }
            if (centreEnd != null)
            {
                guidlineSet.GuidelinesX.Add(centreEnd.Value.X + 0.5);
                guidlineSet.GuidelinesY.Add(centreEnd.Value.Y + 0.5);
            }
            if (farEdgeStart != null)
            {
                guidlineSet.GuidelinesX.Add(farEdgeStart.Value.X + 0.5);
                guidlineSet.GuidelinesY.Add(farEdgeStart.Value.Y + 0.5);
            }
            if (farEdgeEnd != null)
            {
                guidlineSet.GuidelinesX.Add(farEdgeEnd.Value.X + 0.5);
                guidlineSet.GuidelinesY.Add(farEdgeEnd.Value.Y + 0.5);
            }
            if (helplines != null)
            {
                foreach (var helpline in helplines)
                {
                    // Only helplines that cross the ruler get guidelines: vertical ones on a
                    // horizontal ruler, horizontal ones on a vertical ruler.
                    if (pixelRuler.IsHorizontal && !helpline.IsHorizontal)
                    {
                        guidlineSet.GuidelinesX.Add(offsetX + helpline.Start.X + 0.5);
                    } 
                    else if (!pixelRuler.IsHorizontal && helpline.IsHorizontal)
                    {
                        guidlineSet.GuidelinesY.Add(offsetY + helpline.Start.Y + 0.5);
                    }
                }
            }
            // The guideline set must be pushed before the lines are drawn; the matching Pop is at
            // the end.
            dc.PushGuidelineSet(guidlineSet);
            base.OnRender(dc);
            if (nearEdgeStart != null && nearEdgeEnd != null)
                dc.DrawLine(GreenPen, nearEdgeStart.Value, nearEdgeEnd.Value);
            if (centreStart != null && centreEnd != null)
                dc.DrawLine(GreenPen, centreStart.Value, centreEnd.Value);
            if (farEdgeStart != null && farEdgeEnd != null)
                dc.DrawLine(GreenPen, farEdgeStart.Value, farEdgeEnd.Value);
            if (helplines != null)
            {
                foreach (var helpline in helplines)
                {
                    if (pixelRuler.IsHorizontal && !helpline.IsHorizontal)
                    {
                        // The helpline is drawn only when its start, mapped into CommonParent, has
                        // a positive X and its ruler position is below the ruler's width; the line
                        // extends one pixel past the bottom.
                        Point begin = pixelRuler.Designer.TransformToAncestor(pixelRuler.CommonParent).Transform(helpline.Start);
                        double rulerPosition = offsetX + helpline.Start.X;
                        if (rulerPosition < pixelRuler.ActualWidth && begin.X > 0)
                            dc.DrawLine(GreenPen, new Point(offsetX + helpline.Start.X, 0), new Point(offsetX + helpline.Start.X, ActualHeight + 1));
                    }
                    else if (!pixelRuler.IsHorizontal && helpline.IsHorizontal)
                    {
                        // Same test on the Y axis for horizontal helplines on a vertical ruler.
                        Point begin = pixelRuler.Designer.TransformToAncestor(pixelRuler.CommonParent).Transform(helpline.Start);
                        double rulerPosition = offsetY + helpline.Start.Y;
                        if (rulerPosition < pixelRuler.ActualHeight && begin.Y > 0)
                            dc.DrawLine(GreenPen, new Point(0, offsetY + helpline.Start.Y), new Point(ActualWidth + 1, offsetY + helpline.Start.Y));
                    }
                }
            }
            // Removes the guideline set pushed before drawing.
            dc.Pop();
        }

        internal void SetHelplines(IEnumerable<Helpline> helplines)
        {
            // A null list keeps the current helplines, but the adorner is repainted in either
            // case.
            if (helplines != null)
                this.helplines = helplines;
            this.InvalidateVisual();
        }
    }
}
