/*
 * A transparent box on a DesignerCanvas that stands for one model element and holds its selection,
 * edit-mode and button state. A left press selects it through the canvas's SelectionService and
 * captures the mouse. Once the pointer passes the system drag distance, each move shifts every
 * selected, unlocked view by the step since the last move. Button up ends the drag. While the view
 * is selected and not in edit mode, a nested adorner shows corner thumbs that resize it. Drag and
 * resize raise their Started, ongoing and Completed events in that order. The position lives in
 * the Canvas attached properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Animator.Events;
using Animator.Interfaces;
using Animator.Model;

namespace Animator.View
{
    /// <summary>
    /// The view of one element on the stage. The element itself is drawn by the browser below the
    /// stage; the view is a transparent box over it that can be selected, moved (mouse or
    /// DragBy), resized with the corner thumbs and put into edit mode with a double click.
    /// </summary>
    public class ElementView : ContentControl, ISelectable, IGroupable, INotifyPropertyChanged
    {
        /// <summary>
        /// Built once and shared by every instance.
        /// </summary>
        private static readonly ControlTemplate DefaultTemplate = CreateDefaultTemplate();

        private readonly Element element;
        private Guid id;
        private Guid parentID;
        private bool isGroup;
        private bool isSelected;
        private bool isInEditMode;
        private EButton.ButtonStates buttonState = EButton.ButtonStates.Normal;
        private ResizeAdorner resizeAdorner;
        /// <summary>
        /// Set only by a left press on a view that ends up selected, and cleared on button up.
        /// OnMouseMove does nothing while it is null.
        /// </summary>
        private Point? mouseDownPosition;
        /// <summary>
        /// The point of the previous move, so each move applies only the new step and not the total
        /// distance from the press.
        /// </summary>
        private Point lastMousePosition;
        /// <summary>
        /// True from the move that crosses the drag distance until button up.
        /// </summary>
        private bool isMouseDragging;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler IsInEditModeChanging;
        public event EventHandler DragStarted;
        public event EventHandler Dragging;
        public event EventHandler DragCompleted;
        public event EventHandler ResizeStarted;
        public event EventHandler Resizing;
        public event EventHandler ResizeCompleted;
        public event EventHandler<ButtonStateEventArgs> ButtonStateChanging;
        public event EventHandler<ButtonStateEventArgs> ButtonStateChanged;

        public ElementView(Element element)
        {
            this.element = element;
            Template = DefaultTemplate;
            Focusable = false;
            AllowDrop = true;
        }

        public Element Element
        {
            get { return element; }
        }

        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        public Guid ParentID
        {
            get { return parentID; }
            set { parentID = value; }
        }

        /// <summary>
        /// The position on the stage; the same value as Canvas.Left, so code that places the view
        /// through the canvas and code that uses Left see one position.
        /// </summary>
        public double Left
        {
            // Canvas.GetLeft is NaN for a view that was never placed, and 0 is used instead so
            // that += works. For example, an unplaced view given DragBy(5, 0) ends at Left 5.
            get { double left = Canvas.GetLeft(this); return double.IsNaN(left) ? 0 : left; }
            set { Canvas.SetLeft(this, value); }
        }

        public double Top
        {
            get { double top = Canvas.GetTop(this); return double.IsNaN(top) ? 0 : top; }
            set { Canvas.SetTop(this, value); }
        }

        public int ZIndex
        {
            get { return Panel.GetZIndex(this); }
            set { Panel.SetZIndex(this, value); }
        }

        public bool IsGroup
        {
            get { return isGroup; }
            set { isGroup = value; }
        }

        /// <summary>
        /// The views on the same stage whose ParentID is this view's Id.
        /// </summary>
        public IEnumerable<ElementView> SubViews
        {
            get
            {
                // Only a Panel parent has children to search; any other parent gives no sub-views.
                Panel panel = Parent as Panel;
                if (panel == null) return Enumerable.Empty<ElementView>();
                // ToList makes a snapshot, so callers can change the panel's children while they
                // walk the result.
                return panel.Children.OfType<ElementView>().Where(v => v != this && v.ParentID == Id).ToList();
            }
        }

        public bool CanSelect
        {
            get { return true; }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Setting the same value raises nothing and leaves the adorner alone.
                if (isSelected == value) return;
                isSelected = value;
                // Deselecting also leaves edit mode, which raises IsInEditModeChanging and its own
                // property change first.
                if (!isSelected) IsInEditMode = false;
                UpdateAdorner();
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// In edit mode the content is edited in the browser below, so the view lets the mouse
        /// through.
        /// </summary>
        public bool IsInEditMode
        {
            get { return isInEditMode; }
            set
            {
                if (isInEditMode == value) return;
                // Raised before the field changes, so handlers still read the old mode.
                IsInEditModeChanging?.Invoke(this, EventArgs.Empty);
                isInEditMode = value;
                UpdateAdorner();
                OnPropertyChanged("IsInEditMode");
            }
        }

        public EButton.ButtonStates ButtonState
        {
            get { return buttonState; }
            set
            {
                if (buttonState == value) return;
                // Built from the old state, so both ButtonStateChanging and ButtonStateChanged
                // carry the state being left.
                ButtonStateEventArgs args = new ButtonStateEventArgs(buttonState);
                ButtonStateChanging?.Invoke(this, args);
                buttonState = value;
                // The button shows the same state in the editor.
                EButton button = element as EButton;
                if (button != null) button.CurrentButtonState = value;
                OnPropertyChanged("ButtonState");
                ButtonStateChanged?.Invoke(this, args);
            }
        }

        public void StartDrag()
        {
            DragStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the view by the given offset and reports it through Dragging.
        /// </summary>
        public void DragBy(double x, double y)
        {
            // Moves only this view. Mouse dragging moves the other selected views itself, and
            // Dragging is raised after the new position is set.
            Left += x;
            Top += y;
            Canvas.SetLeft(this, Left);
            Canvas.SetTop(this, Top);
            Dragging?.Invoke(this, EventArgs.Empty);
        }

        public void CompleteDrag()
        {
            DragCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A drag thumb template whose hit area has the outline of the given shape, so a line or
        /// path is grabbed on its stroke and not on its bounding box. Null for any other element.
        /// </summary>
        public static ControlTemplate GetDragThumbTemplate(UIElement element)
        {
            // Only a Shape has geometry to copy; every other element gets null.
            Shape shape = element as Shape;
            if (shape == null) return null;
            Geometry geometry = shape.RenderedGeometry;
            if (geometry == null || geometry.IsEmpty()) return null;
            FrameworkElementFactory path = new FrameworkElementFactory(typeof(Path));
            path.SetValue(Path.DataProperty, geometry);
            path.SetValue(Shape.StrokeProperty, Brushes.Transparent);
            // The hit stroke is at least 6 units wide, so a thin line can still be grabbed. A
            // 1-unit stroke gives 6, and a 10-unit stroke stays 10.
            path.SetValue(Shape.StrokeThicknessProperty, Math.Max(6.0, shape.StrokeThickness));
            // A transparent fill makes the inside hit-testable. An unfilled shape keeps a null
            // fill, so only its outline can be grabbed.
            path.SetValue(Shape.FillProperty, shape.Fill == null ? null : Brushes.Transparent);
            ControlTemplate template = new ControlTemplate(typeof(DragThumb));
            template.VisualTree = path;
            return template;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DesignerCanvas designer = Parent as DesignerCanvas;
            // Only a view placed directly on a DesignerCanvas reacts, and a view in edit mode
            // leaves the mouse to the browser.
            if (designer == null || isInEditMode) return;
            // The second press of a double click enters edit mode. The first press has already
            // done the selection below.
            if (e.ClickCount == 2)
            {
                IsInEditMode = true;
                e.Handled = true;
                return;
            }
            // Ctrl or Shift toggles this view. A plain press on an unselected view makes it the
            // only selection, with its group members. A plain press on a selected view keeps the
            // whole selection, so a multi-selection can be dragged.
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != ModifierKeys.None)
            {
                if (IsSelected) designer.SelectionService.RemoveFromSelection(this);
                else designer.SelectionService.AddToSelection(this);
            }
            else if (!IsSelected)
            {
                designer.SelectionService.SelectItem(this);
            }
            // Checked after the selection change, so a Ctrl-click that deselected the view starts
            // no drag.
            if (IsSelected)
            {
                mouseDownPosition = e.GetPosition(designer);
                lastMousePosition = mouseDownPosition.Value;
                // Capture keeps move and up events coming when the pointer leaves the view.
                CaptureMouse();
            }
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            DesignerCanvas designer = Parent as DesignerCanvas;
            // Moves count only after a recorded press and while the left button is still down.
            if (designer == null || !mouseDownPosition.HasValue || e.LeftButton != MouseButtonState.Pressed) return;
            Point current = e.GetPosition(designer);
            if (!isMouseDragging)
            {
                // Both axes must stay under their thresholds to be ignored. With thresholds of 4,
                // a move of (3, 3) does nothing and a move of (5, 0) starts the drag.
                if (Math.Abs(current.X - mouseDownPosition.Value.X) < SystemParameters.MinimumHorizontalDragDistance &&
                    Math.Abs(current.Y - mouseDownPosition.Value.Y) < SystemParameters.MinimumVerticalDragDistance)
                    return;
                isMouseDragging = true;
                StartDrag();
            }
            // The press point stays in lastMousePosition until the drag starts. With a press at
            // x=100, a move to 102 is ignored and a move to 106 starts the drag with dx=6, so the
            // view catches up with the pointer.
            double dx = current.X - lastMousePosition.X;
            double dy = current.Y - lastMousePosition.Y;
            lastMousePosition = current;
            // The list is a snapshot and includes this view. Locked elements stay put, and
            // selected items that are not ElementViews are skipped.
            foreach (ElementView view in designer.SelectionService.CurrentSelection.OfType<ElementView>().ToList())
            {
                if (view.Element != null && view.Element.IsLocked) continue;
                view.Left += dx;
                view.Top += dy;
                Canvas.SetLeft(view, view.Left);
                Canvas.SetTop(view, view.Top);
            }
            // Refreshed once after all views have moved.
            designer.RefreshSelectionBounds();
            // Raised once by the view under the mouse, not once for every moved view.
            Dragging?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Cleared on every left button up, whether or not a drag happened.
            mouseDownPosition = null;
            if (IsMouseCaptured) ReleaseMouseCapture();
            // Only a real drag completes and marks the up as handled; a plain click leaves it
            // unhandled.
            if (isMouseDragging)
            {
                isMouseDragging = false;
                CompleteDrag();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The adorner exists only while the view is selected and not editing, and it is created on
        /// demand. A view with no adorner layer yet shows none until the next state change.
        /// </summary>
        private void UpdateAdorner()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            bool show = isSelected && !isInEditMode;
            if (show && resizeAdorner == null && layer != null)
            {
                resizeAdorner = new ResizeAdorner(this);
                layer.Add(resizeAdorner);
            }
            else if (!show && resizeAdorner != null)
            {
                if (layer != null) layer.Remove(resizeAdorner);
                resizeAdorner = null;
            }
            // Turning hit-testing off in edit mode lets clicks reach the browser below.
            IsHitTestVisible = !isInEditMode;
        }

        internal void OnResizeStarted()
        {
            ResizeStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called on every resize step, and also refreshes the canvas's selection bounds.
        /// </summary>
        internal void OnResizing()
        {
            Resizing?.Invoke(this, EventArgs.Empty);
            DesignerCanvas designer = Parent as DesignerCanvas;
            if (designer != null) designer.RefreshSelectionBounds();
        }

        internal void OnResizeCompleted()
        {
            ResizeCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A transparent hit area with the content on top; the Background is not drawn, because
        /// the browser below shows the element.
        /// </summary>
        private static ControlTemplate CreateDefaultTemplate()
        {
            // The transparent rectangle makes the whole box hit-testable, which a null fill would
            // not. The content is drawn above it.
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            FrameworkElementFactory hit = new FrameworkElementFactory(typeof(Rectangle));
            hit.SetValue(Shape.FillProperty, Brushes.Transparent);
            grid.AppendChild(hit);
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            grid.AppendChild(content);
            ControlTemplate template = new ControlTemplate(typeof(ElementView));
            template.VisualTree = grid;
            return template;
        }

        /// <summary>
        /// Selection frame with four corner thumbs that resize the view.
        /// </summary>
        private class ResizeAdorner : Adorner
        {
            /// <summary>
            /// Hosts the four thumbs as the adorner's visual children.
            /// </summary>
            private readonly VisualCollection visuals;
            private readonly ElementView view;
            private readonly Thumb[] thumbs = new Thumb[4];

            public ResizeAdorner(ElementView view) : base(view)
            {
                this.view = view;
                visuals = new VisualCollection(this);
                for (int i = 0; i < 4; i++)
                {
                    Thumb thumb = new Thumb { Width = 8, Height = 8, Background = Brushes.White, BorderBrush = Brushes.DodgerBlue, BorderThickness = new Thickness(1) };
                    // Corners 0 and 3 lie on the top-left to bottom-right diagonal.
                    thumb.Cursor = (i == 0 || i == 3) ? Cursors.SizeNWSE : Cursors.SizeNESW;
                    // A copy made for each pass, so each lambda keeps its own corner instead of
                    // the shared loop variable.
                    int corner = i;
                    thumb.DragStarted += (s, e) => view.OnResizeStarted();
                    thumb.DragDelta += (s, e) => Resize(corner, e.HorizontalChange, e.VerticalChange);
                    thumb.DragCompleted += (s, e) => view.OnResizeCompleted();
                    thumbs[i] = thumb;
                    visuals.Add(thumb);
                }
            }

            /// <summary>
            /// Corner 0 = top left, 1 = top right, 2 = bottom left, 3 = bottom right.
            /// </summary>
            private void Resize(int corner, double dx, double dy)
            {
                // A locked element is not resized, though its view still raises ResizeStarted and
                // ResizeCompleted.
                if (view.Element != null && view.Element.IsLocked) return;
                // ActualWidth and ActualHeight are used, so resizing works even when Width and
                // Height were never set.
                double width = view.ActualWidth;
                double height = view.ActualHeight;
                // A left corner moves Left by as much as the width shrinks, so the right edge
                // stays put. With Left 50, width 100 and dx 10, the width becomes 90 and Left 60.
                // With dx 150 the width is clamped to 1 and Left becomes 149.
                if (corner == 0 || corner == 2)
                {
                    double newWidth = Math.Max(1, width - dx);
                    view.Left += width - newWidth;
                    view.Width = newWidth;
                }
                else
                {
                    // A right corner changes only the width, never below 1.
                    view.Width = Math.Max(1, width + dx);
                }
                // Top corners work like the left ones: the bottom edge stays and Top follows.
                if (corner == 0 || corner == 1)
                {
                    double newHeight = Math.Max(1, height - dy);
                    view.Top += height - newHeight;
                    view.Height = newHeight;
                }
                else
                {
                    view.Height = Math.Max(1, height + dy);
                }
                Canvas.SetLeft(view, view.Left);
                Canvas.SetTop(view, view.Top);
                view.OnResizing();
            }

            protected override int VisualChildrenCount
            {
                get { return visuals.Count; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return visuals[index];
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // Each 8x8 thumb is offset by 4 so that it is centred on its corner of the
                // rendered size.
                double w = AdornedElement.RenderSize.Width;
                double h = AdornedElement.RenderSize.Height;
                thumbs[0].Arrange(new Rect(-4, -4, 8, 8));
                thumbs[1].Arrange(new Rect(w - 4, -4, 8, 8));
                thumbs[2].Arrange(new Rect(-4, h - 4, 8, 8));
                thumbs[3].Arrange(new Rect(w - 4, h - 4, 8, 8));
                return finalSize;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                Pen pen = new Pen(Brushes.DodgerBlue, 1);
                pen.DashStyle = DashStyles.Dash;
                // A dashed frame around the view's rendered bounds.
                drawingContext.DrawRectangle(null, pen, new Rect(AdornedElement.RenderSize));
            }
        }
    }
}
