// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, a WPF text editor), written from its callers
// in this solution (not the vendor's code). A multi-line, fixed-width WPF text box with the
// editor's Text and TextChanged.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        private readonly TextBox textBox = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            BorderThickness = new Thickness(0),
            FontFamily = new FontFamily("Consolas"),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        public TextEditor()
        {
            textBox.TextChanged += (s, e) => TextChanged?.Invoke(this, EventArgs.Empty);
            AddVisualChild(textBox);
            AddLogicalChild(textBox);
        }

        public event EventHandler TextChanged;

        public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value ?? string.Empty; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return textBox;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            textBox.Measure(constraint);
            return textBox.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            textBox.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
