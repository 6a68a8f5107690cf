// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), written from its callers in this
// solution (not the vendor's code). Numeric up-down boxes: a text box inside a ButtonSpinner.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>Shows its content beside an up and a down button.</summary>
    public class ButtonSpinner : ContentControl
    {
        public ButtonSpinner()
        {
            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(CreateButton("\u25B2", 1));
            buttons.AppendChild(CreateButton("\u25BC", -1));
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(buttons);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = panel };
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
        }

        /// <summary>+1 for the up button, -1 for the down button.</summary>
        internal event Action<int> Spin;

        private static FrameworkElementFactory CreateButton(string glyph, int direction)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(RepeatButton));
            button.SetValue(ContentProperty, glyph);
            button.SetValue(TagProperty, direction);
            button.SetValue(FontSizeProperty, 7d);
            button.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            button.SetValue(FocusableProperty, false);
            return button;
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            RepeatButton button = e.OriginalSource as RepeatButton;
            if (button != null && button.TemplatedParent == this && button.Tag is int)
            {
                Spin?.Invoke((int)button.Tag);
                e.Handled = true;
            }
        }
    }

    /// <summary>A nullable number kept between Minimum and Maximum, typed in or stepped by 1 with the buttons or arrow keys.</summary>
    public abstract class UpDownBase<T> : Control where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), OnRangeChanged));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private readonly ButtonSpinner spinner;
        private readonly TextBox textBox;
        private bool syncing;

        static UpDownBase()
        {
            FocusableProperty.OverrideMetadata(typeof(UpDownBase<T>), new FrameworkPropertyMetadata(false));
        }

        protected UpDownBase(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
            textBox = new TextBox { BorderThickness = new Thickness(0), VerticalContentAlignment = VerticalAlignment.Center };
            textBox.LostKeyboardFocus += (s, e) => Text = textBox.Text;
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            spinner = new ButtonSpinner { Content = textBox, BorderThickness = new Thickness(1) };
            spinner.Spin += direction => Value = Step(Value ?? default(T), direction);
            AddVisualChild(spinner);
            AddLogicalChild(spinner);
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>The value as shown; a typed text becomes the value when the box loses focus or Enter is pressed.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Every step is by 1, since the buttons and arrow keys pass only +1 or −1; the toolkit's
        /// numeric controls step by their Increment property, which this stub does not have.
        /// </summary>
        protected abstract T Step(T value, int direction);

        protected abstract bool TryParse(string text, out T value);

        protected override Visual GetVisualChild(int index)
        {
            return spinner;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            spinner.Measure(constraint);
            return spinner.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            spinner.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private T Clamp(T value)
        {
            if (value.CompareTo(Minimum) < 0)
                return Minimum;
            if (value.CompareTo(Maximum) > 0)
                return Maximum;
            return value;
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            return baseValue == null ? null : (object)((UpDownBase<T>)d).Clamp((T)baseValue);
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            upDown.ShowValue();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            if (upDown.syncing)
                return;
            string text = (string)e.NewValue;
            T parsed;
            if (string.IsNullOrWhiteSpace(text))
                upDown.Value = null;
            else if (upDown.TryParse(text, out parsed))
                upDown.Value = parsed;
            upDown.ShowValue();
        }

        private void ShowValue()
        {
            syncing = true;
            try
            {
                // The text is written with Convert.ToString in the current culture; the toolkit
                // formats it through its FormatString property, which this stub does not have.
                Text = Value.HasValue ? Convert.ToString(Value.Value, CultureInfo.CurrentCulture) : string.Empty;
                textBox.Text = Text;
            }
            finally
            {
                syncing = false;
            }
        }

        /// <summary>
        /// Only Enter and the up and down arrow keys are handled; unlike the toolkit's controls,
        /// this stub does not spin on the mouse wheel.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Text = textBox.Text;
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value = Step(Value ?? default(T), e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        public IntegerUpDown()
            : base(int.MinValue, int.MaxValue)
        {
        }

        protected override int Step(int value, int direction)
        {
            long stepped = (long)value + direction;
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, stepped));
        }

        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        public DoubleUpDown()
            : base(double.MinValue, double.MaxValue)
        {
        }

        protected override double Step(double value, int direction)
        {
            return value + direction;
        }

        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);
        }
    }
}
