/*
 * Gives a content control's drag thumb a template chosen by the element it hosts. On load, it
 * takes the first visual child of the PART_ContentPresenter part and asks ElementView for a thumb
 * template for that element. If one is returned, it is applied to the PART_DragThumb part. A
 * missing template, part, child or thumb template leaves everything unchanged, without an error.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Animator.View;

#endregion

namespace Animator.Controls
{
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof (ContentPresenter))]
    [TemplatePart(Name = "PART_DragThumb", Type = typeof (DragThumb))]
    public class WindowExpander : ContentControl
    {
        public WindowExpander()
        {
            // The handler runs on Loaded rather than in the constructor, by which time the content
            // has been generated.
            Loaded += WindowExpander_Loaded;
        }

        private void WindowExpander_Loaded(object sender, RoutedEventArgs e)
        {
            if (Template != null)
            {
                ContentPresenter contentPresenter = Template.FindName("PART_ContentPresenter", this) as ContentPresenter;
                if (contentPresenter != null)
                {
                    // The template must already be applied here, or the presenter has no children
                    // and no element is found.
                    UIElement element = VisualTreeHelper.GetChildrenCount(contentPresenter) > 0
                                            ? VisualTreeHelper.GetChild(contentPresenter, 0) as UIElement
                                            : null;
                    if (element != null)
                    {
                        var resizeMoveThumb = Template.FindName("PART_DragThumb", this) as DragThumb;
                        if (resizeMoveThumb != null)
                        {
                            // A null result leaves the thumb with its existing template.
                            ControlTemplate dragThumbTemplate = ElementView.GetDragThumbTemplate(element);
                            if (dragThumbTemplate != null)
                                resizeMoveThumb.Template = dragThumbTemplate;
                        }
                    }
                }
            }
        }
    }
}
