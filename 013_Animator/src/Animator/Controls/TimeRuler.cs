using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
using Animator.Classes;

namespace Animator.Controls
{
  /// <summary>
  /// Represents the timeruler control for animator
  /// </summary>
  public class TimeRuler : FrameworkElement
  {
    // visuals store the actual "drawn" image
    private VisualCollection visuals;
    // converter cache
    private TimeToPositionConverter converter = new TimeToPositionConverter();

    // pen to draw the lines
    private Pen pen;
    // default typeface for the ticks
    private Typeface typeface;

    //Font size of the timeruler
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double fontsize;

    // offset into the timeline
    private TimeSpan timeOffset = TimeSpan.FromSeconds(0);
    // the time offset of the timeruler
    public TimeSpan TimeOffset
    {
      get { return timeOffset; }
      set
      {
        if (timeOffset != value)
        {
          timeOffset = value;
          // Only a changed offset triggers a redraw; setting the same value again does nothing.
          Redraw();
        }
      }
    }

    // Timeline end
    public TimeSpan TimeEnd = TimeSpan.FromSeconds(100);

    // constructor
    public TimeRuler()
    {
      visuals = new VisualCollection(this);
      // The offset is already zero, so this assignment draws nothing; the explicit redraw below
      // covers the first draw.
      TimeOffset = TimeSpan.FromSeconds(0);

      pen = new Pen(Brushes.Gray, 1);
      typeface = new Typeface("Segoe UI Semibold");
      FontSize = 9;

      Redraw();

      // Before layout ActualWidth is 0, so ticks only show up after this handler redraws at the
      // real size.
      this.SizeChanged += new SizeChangedEventHandler(TimeRuler_SizeChanged);
    }

    protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
    {
      // Every point counts as a hit, so the mouse is caught even over empty areas with no ticks
      // drawn.
      return new PointHitTestResult(this, hitTestParameters.HitPoint);
    }

    // Font size
    public double FontSize
    {
      get { return fontsize; }
      set { fontsize = value; }
    }


    // on size changed
    private void TimeRuler_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Redraw();
    }

    // has no dependency property so manual update needed
    public void ManualRefresh()
    {
      Redraw();
    }

    // the play head: drawn as a red line, set by a click or a drag on the ruler
    public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register(
      "CurrentTime", typeof(TimeSpan), typeof(TimeRuler),
      new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TimeRuler)d).Redraw()));

    public TimeSpan CurrentTime
    {
      get { return (TimeSpan)GetValue(CurrentTimeProperty); }
      set { SetValue(CurrentTimeProperty, value); }
    }

    protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);
      CaptureMouse();
      SetTimeFromPosition(e.GetPosition(this).X);
    }

    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (IsMouseCaptured)
        SetTimeFromPosition(e.GetPosition(this).X);
    }

    protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonUp(e);
      ReleaseMouseCapture();
    }

    // a position on the ruler, shifted by the scroll offset, never before zero
    private void SetTimeFromPosition(double x)
    {
      TimeSpan time = (TimeSpan)converter.ConvertBack(Math.Max(0, x), typeof(TimeSpan), null, CultureInfo.InvariantCulture) + TimeOffset;
      CurrentTime = AnimationHelper.SnapTimeToRaster(time);
    }

    private void Redraw()
    {
      // Update the timeline
      DrawingVisual visual = new DrawingVisual();
      // The ruler keeps exactly one visual, so each redraw throws away the previous drawing and
      // rebuilds every tick.
      visuals.Clear();
      visuals.Add(visual);

      // draw via a dc
      using (DrawingContext dc = visual.RenderOpen())
      {
        // the current height 
        double currentHeight = Math.Max(0, this.ActualHeight);
        // cache the start offset
        double startPos = (double)converter.Convert(TimeOffset, typeof(double), null, CultureInfo.InvariantCulture);

        // for 10x /second
        for (int index = 0; index < TimeEnd.TotalSeconds * 10; index++)
        {
          // Ticks sit at absolute tenths of a second; subtracting the offset shifts them left, so
          // with an offset of 2.5s the tick for index 30 (3.0s) lands at the position of 0.5s.
          TimeSpan time = TimeSpan.FromSeconds((double)index / 10.0) - TimeOffset;

          // get the position of the tick
          double result = (double)converter.Convert(time, typeof(double), null, CultureInfo.InvariantCulture);

          // if its out of borders
          if (result < 0 || result > this.ActualWidth)
            continue;

          // let's draw the line
          double x = (int)result + pen.Thickness / 2;
          // A plain tenth-of-a-second tick stays 2 units tall; half-second and whole-second ticks
          // replace this height below.
          double height = 2;
          // one second tick with label
          if (index % 10 == 0)
          {
            // initialize the label
            TimeSpan label = TimeSpan.FromSeconds(index / 10);

            // the text representation of the formatted label
            string text = label.Minutes.ToString("0") + ":" +
              label.Seconds.ToString("00");
            // The label uses the whole second index / 10 (integer division), so index 610 reads
            // "1:01"; hours are dropped from the text.
            FormattedText formatted = new FormattedText(text,
              CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                typeface, FontSize, Brushes.Gray);
            // our label
            dc.DrawText(formatted, new Point(x + 2, currentHeight / 2 - FontSize / 2 - 1));
            // A whole-second tick spans the full control height, drawn upward from the bottom
            // edge.
            height = currentHeight;
          }
          // half second tick
          else if (index % 5 == 0)
          {
            height = currentHeight / 2;
          }
          // the actual line
          dc.DrawLine(pen, new Point(x, currentHeight), new Point(x, currentHeight - height));
        }

        // the play head
        double head = (double)converter.Convert(CurrentTime - TimeOffset, typeof(double), null, CultureInfo.InvariantCulture);
        if (head >= 0 && head <= this.ActualWidth)
          dc.DrawLine(new Pen(Brushes.Red, 2), new Point(head, 0), new Point(head, currentHeight));
      }
    }

    // required override, returns the total amount of visuals we do have
    protected override int VisualChildrenCount
    {
      get { return visuals.Count; }
    }
    // required override, returns a visual child by index
    protected override Visual GetVisualChild(int index)
    {
      if (index < 0 || index >= visuals.Count)
      {
        // The index has to stay inside the range reported by VisualChildrenCount.
        throw new ArgumentOutOfRangeException();
      }
      return visuals[index];
    }
  }
}
