using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Animator.Model;

namespace Animator.View
{
    public class HelplineEventArgs : EventArgs
    {
        public HelplineEventArgs(IEnumerable<Helpline> helplines)
        {
            Helplines = helplines;
        }

        public IEnumerable<Helpline> Helplines { get; private set; }
    }

    /// <summary>
    /// The stage: holds the element views, their selection (with rubber band), the help lines and
    /// the raster.
    /// The main window forwards its preview mouse events to the HandlePreview methods (left down,
    /// move, left up, right up), so a help line can be dragged
    /// from a ruler onto the stage and removed with a right click.
    /// </summary>
    public class DesignerCanvas : Canvas
    {
        private readonly SelectionService selectionService;
        private readonly List<Helpline> ownHelplines = new List<Helpline>();
        private Helpline pendingHelpline;
        private Point? rubberbandStart;
        private Point rubberbandEnd;
        private Rect selectionBounds = Rect.Empty;

        public event EventHandler SelectionBoundsChanged;
        public event EventHandler<HelplineEventArgs> HelplinesChanged;

        public DesignerCanvas()
        {
            selectionService = new SelectionService(this);
            selectionService.SelectionChanged += (s, e) => RefreshSelectionBounds();
            Background = Brushes.Transparent;
            ClipToBounds = true;
        }

        public SelectionService SelectionService
        {
            get { return selectionService; }
        }

        /// <summary>
        /// Shows the raster of Configuration.RasterSize pixels on the stage.
        /// </summary>
        public static readonly DependencyProperty ShowRasterProperty = DependencyProperty.Register(
            "ShowRaster", typeof(bool), typeof(DesignerCanvas), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool ShowRaster
        {
            get { return (bool)GetValue(ShowRasterProperty); }
            set { SetValue(ShowRasterProperty, value); }
        }

        public Storyboard CurrentStoryboard { get; set; }

        /// <summary>
        /// The bounds of the selected views; Rect.Empty when nothing is selected.
        /// </summary>
        public Rect SelectionBounds
        {
            get { return selectionBounds; }
        }

        public void SelectStoryboard(Storyboard storyboard)
        {
            CurrentStoryboard = storyboard;
            RefreshSelectionBounds();
            InvalidateVisual();
            HelplinesChanged?.Invoke(this, new HelplineEventArgs(helplines.ToList()));
        }

        /// <summary>
        /// The help lines are saved with the project of the current storyboard.
        /// </summary>
        private IList<Helpline> helplines
        {
            get
            {
                Project project = CurrentStoryboard == null ? null : CurrentStoryboard.Project;
                if (project == null) return ownHelplines;
                if (project.Helplines == null) project.Helplines = new System.Collections.ObjectModel.ObservableCollection<Helpline>();
                return project.Helplines;
            }
        }

        public object GetPropertyValue(TimeSpan time, Element element, AnimatableProperty property)
        {
            return CurrentStoryboard == null ? null : CurrentStoryboard.GetPropertyValue(time, element, property);
        }

        public void AddElement(ElementView view)
        {
            if (!Children.Contains(view))
            {
                Children.Add(view);
                view.PropertyChanged += View_PropertyChanged;
            }
        }

        public void RemoveElement(ElementView view)
        {
            selectionService.RemoveFromSelection(view);
            view.PropertyChanged -= View_PropertyChanged;
            Children.Remove(view);
        }

        internal ElementView GetElementView(Guid id)
        {
            return Children.OfType<ElementView>().FirstOrDefault(v => v.Id == id);
        }

        public void SetNewSelectionBounds(double minLeft, double minTop, double maxRight, double maxBottom)
        {
            selectionBounds = (maxRight < minLeft || maxBottom < minTop) ? Rect.Empty : new Rect(minLeft, minTop, maxRight - minLeft, maxBottom - minTop);
            SelectionBoundsChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void RefreshSelectionBounds()
        {
            Rect bounds = Rect.Empty;
            foreach (ElementView view in selectionService.CurrentSelection.OfType<ElementView>())
            {
                double left = Canvas.GetLeft(view);
                double top = Canvas.GetTop(view);
                bounds.Union(new Rect(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top, view.ActualWidth, view.ActualHeight));
            }
            selectionBounds = bounds;
            SelectionBoundsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A click on a ruler: a new help line of that direction follows the mouse until the
        /// button is released.
        /// </summary>
        public void StartHelpline(bool isHorizontal)
        {
            pendingHelpline = new Helpline { IsHorizontal = isHorizontal, Start = Mouse.GetPosition(this) };
        }

        /// <summary>
        /// Preview of a left button press anywhere in the window. A click outside a view in edit
        /// mode ends its edit mode. True while a help line is being placed.
        /// </summary>
        public bool HandlePreviewMouseLeftButtonDown()
        {
            Point p = Mouse.GetPosition(this);
            foreach (ElementView view in Children.OfType<ElementView>().Where(v => v.IsInEditMode).ToList())
            {
                Rect r = new Rect(Canvas.GetLeft(view), Canvas.GetTop(view), view.ActualWidth, view.ActualHeight);
                if (!r.Contains(p)) view.IsInEditMode = false;
            }
            return pendingHelpline != null;
        }

        public void HandlePreviewMouseMove()
        {
            if (pendingHelpline != null)
            {
                pendingHelpline.Start = Mouse.GetPosition(this);
                InvalidateVisual();
            }
            else if (rubberbandStart.HasValue)
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    rubberbandStart = null;
                    InvalidateVisual();
                    return;
                }
                rubberbandEnd = Mouse.GetPosition(this);
                InvalidateVisual();
            }
        }

        public void HandlePreviewMouseLeftButtonUp()
        {
            if (pendingHelpline != null)
            {
                Point p = Mouse.GetPosition(this);
                if (p.X >= 0 && p.Y >= 0 && p.X <= ActualWidth && p.Y <= ActualHeight)
                    helplines.Add(pendingHelpline);
                pendingHelpline = null;
                InvalidateVisual();
                HelplinesChanged?.Invoke(this, new HelplineEventArgs(helplines.ToList()));
            }
            else if (rubberbandStart.HasValue)
            {
                Rect band = new Rect(rubberbandStart.Value, Mouse.GetPosition(this));
                rubberbandStart = null;
                InvalidateVisual();
                if (band.Width < 2 && band.Height < 2) return;
                SelectionService.SelectionBatch batch = selectionService.BeginSelection(true);
                using (batch)
                {
                    if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == ModifierKeys.None)
                        batch.Clear();
                    foreach (ElementView view in Children.OfType<ElementView>())
                    {
                        if (view.Visibility != Visibility.Visible) continue;
                        Rect r = new Rect(Canvas.GetLeft(view), Canvas.GetTop(view), view.ActualWidth, view.ActualHeight);
                        if (band.IntersectsWith(r)) batch.Add(view);
                    }
                }
            }
        }

        /// <summary>
        /// Preview of a right button release: removes the help line under the mouse. True when a
        /// help line was removed.
        /// </summary>
        public bool HandlePreviewMouseRightButtonUp()
        {
            Point p = Mouse.GetPosition(this);
            Helpline hit = helplines.FirstOrDefault(h => h.IsHorizontal ? Math.Abs(h.Start.Y - p.Y) <= 3 : Math.Abs(h.Start.X - p.X) <= 3);
            if (hit == null || p.X < 0 || p.Y < 0 || p.X > ActualWidth || p.Y > ActualHeight) return false;
            helplines.Remove(hit);
            InvalidateVisual();
            HelplinesChanged?.Invoke(this, new HelplineEventArgs(helplines.ToList()));
            return true;
        }

        /// <summary>
        /// A press on the empty stage clears the selection and starts the rubber band.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Source != this || pendingHelpline != null) return;
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == ModifierKeys.None)
                selectionService.ClearSelection();
            rubberbandStart = e.GetPosition(this);
            rubberbandEnd = rubberbandStart.Value;
            Focus();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            int raster = Configuration.Instance.RasterSize;
            if (ShowRaster && raster > 1)
            {
                Pen rasterPen = new Pen(new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80)), 1);
                for (double x = raster; x < ActualWidth; x += raster)
                    dc.DrawLine(rasterPen, new Point(x + 0.5, 0), new Point(x + 0.5, ActualHeight));
                for (double y = raster; y < ActualHeight; y += raster)
                    dc.DrawLine(rasterPen, new Point(0, y + 0.5), new Point(ActualWidth, y + 0.5));
            }
            Pen helplinePen = new Pen(Brushes.DeepSkyBlue, 1);
            foreach (Helpline h in helplines.Concat(pendingHelpline == null ? new Helpline[0] : new[] { pendingHelpline }))
            {
                if (h.IsHorizontal)
                    dc.DrawLine(helplinePen, new Point(0, h.Start.Y + 0.5), new Point(ActualWidth, h.Start.Y + 0.5));
                else
                    dc.DrawLine(helplinePen, new Point(h.Start.X + 0.5, 0), new Point(h.Start.X + 0.5, ActualHeight));
            }
            if (rubberbandStart.HasValue)
            {
                Pen bandPen = new Pen(Brushes.DodgerBlue, 1) { DashStyle = DashStyles.Dash };
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x20, 0x1E, 0x90, 0xFF)), bandPen, new Rect(rubberbandStart.Value, rubberbandEnd));
            }
        }

        /// <summary>
        /// While a view is in edit mode the empty stage lets the mouse through to the browser; when
        /// the last view leaves edit mode the stage takes the mouse again.
        /// </summary>
        private void View_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsInEditMode") return;
            bool editing = Children.OfType<ElementView>().Any(v => v.IsInEditMode);
            Background = editing ? null : Brushes.Transparent;
            if (!editing) IsHitTestVisible = true;
        }
    }
}
