// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), written from its callers in this
// solution (not the vendor's code). A colour button that opens a palette of the named colours
// and a box for #AARRGGBB / #RRGGBB input.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The button, palette popup and text box are built in code, and the visual child members are
    /// overridden to show only them, so the look cannot be replaced through a control template,
    /// unlike the toolkit's ColorPicker, whose look comes from its template.
    /// </summary>
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ColorPicker),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        private readonly Grid root = new Grid();
        private readonly Border swatch = new Border { Margin = new Thickness(2), MinWidth = 24, MinHeight = 12, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
        private readonly TextBox hexBox = new TextBox { Margin = new Thickness(2) };

        public ColorPicker()
        {
            ToggleButton button = new ToggleButton { Content = swatch, Focusable = false };
            button.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });

            // The popup offers only every public static colour of the framework's Colors class and
            // a text box, unlike the toolkit's popup, which offers standard, available and recent
            // colour lists and an advanced colour canvas.
            WrapPanel palette = new WrapPanel { Width = 12 * 18 };
            foreach (PropertyInfo named in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                Color color = (Color)named.GetValue(null, null);
                Button pick = new Button { Width = 16, Height = 16, Margin = new Thickness(1), ToolTip = named.Name, Background = new SolidColorBrush(color), Focusable = false };
                pick.Click += (s, e) => { SelectedColor = color; IsOpen = false; };
                palette.Children.Add(pick);
            }
            hexBox.KeyDown += HexBox_KeyDown;
            StackPanel content = new StackPanel();
            content.Children.Add(palette);
            content.Children.Add(hexBox);

            Popup popup = new Popup
            {
                PlacementTarget = button,
                StaysOpen = false,
                Child = new Border { Background = SystemColors.ControlBrush, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Padding = new Thickness(2), Child = content }
            };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });

            root.Children.Add(button);
            root.Children.Add(popup);
            AddVisualChild(root);
            AddLogicalChild(root);
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        public event RoutedEventHandler Closed
        {
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return root;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            Color? color = (Color?)e.NewValue;
            picker.swatch.Background = color.HasValue ? new SolidColorBrush(color.Value) : null;
            picker.hexBox.Text = color.HasValue ? color.Value.ToString() : string.Empty;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, color, SelectedColorChangedEvent));
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            picker.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? OpenedEvent : ClosedEvent, picker));
        }

        private void HexBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            try
            {
                SelectedColor = (Color)ColorConverter.ConvertFromString(hexBox.Text.Trim());
                IsOpen = false;
            }
            catch (FormatException)
            {
                hexBox.Text = SelectedColor.HasValue ? SelectedColor.Value.ToString() : string.Empty;
            }
        }
    }
}
