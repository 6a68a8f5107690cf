// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), written from its callers in this
// solution (not the vendor's code). The plain text controls and the visual tree search.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A text box that also carries its content as Value.</summary>
    public class MaskedTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(MaskedTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((MaskedTextBox)d).Text = e.NewValue?.ToString() ?? string.Empty));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    /// <summary>The framework's rich text box under the toolkit's name.</summary>
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
    }
}

namespace Xceed.Wpf.Toolkit.Core.Utilities
{
    public static class VisualTreeHelperEx
    {
        /// <summary>The first element of type T below the given one, searched level by level; null if there is none.</summary>
        public static T FindDescendantByType<T>(Visual element) where T : Visual
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            if (element != null)
                queue.Enqueue(element);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                (current as FrameworkElement)?.ApplyTemplate();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    T found = child as T;
                    if (found != null)
                        return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
