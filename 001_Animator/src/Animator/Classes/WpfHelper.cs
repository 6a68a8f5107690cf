/*
 * Visual-tree search helpers for WPF. They provide depth-first downward searches by exact type or
 * by type and name, an upward search for the nearest ancestor of a type, and lookups of the
 * ListBoxItem that is selected or under a point. All of them walk the tree through
 * VisualTreeHelper and return null when nothing matches.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Animator.Classes
{
    public static class WpfHelper
    {
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
                return null;
            // Only an exact type match counts, so subclasses of type are not returned. The element
            // itself is tested before its children.
            if (element.GetType() == type)
                return element;
            Visual foundElement = null;
            // Applying the template first puts templated parts into the visual tree before the
            // children are counted.
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                // The first match in depth-first order ends the loop.
                if (foundElement != null)
                    break;
            }

        return foundElement;
        }

        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            // The starting element itself is never tested. The nearest ancestor assignable to T is
            // returned, or null once the root is passed.
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null) return null;

            T parent = parentObject as T;

            if (parent != null) return parent;

            return TryFindParent<T>(parentObject);
        }

        public static ListBoxItem GetListBoxItemFromSelectedItem(ListBox myListBox)
        {
            // Returns null when no item is selected or its container has not been generated.
            ListBoxItem listBoxItem = myListBox.ItemContainerGenerator.ContainerFromItem(myListBox.SelectedItem) as ListBoxItem;
            return listBoxItem;
        }

        public static ListBoxItem GetListBoxFromPoint(ListBox box, Point point)
        {
            // Starts at the hit element and climbs until it finds a ListBoxItem. Reaching the box
            // itself or the root yields null, so a point on the box's empty area returns null.
            object element = box.InputHitTest(point);
            while(true)
            {
                if (element == null)
                    return null;
                if(element == box)
                    return null;
                if(element is ListBoxItem)
                    return element as ListBoxItem;
                element = VisualTreeHelper.GetParent(element as DependencyObject);
            }
        }

        public static T FindChild<T>(DependencyObject parent, string childName)
        where T : DependencyObject
        {
            // Confirm parent is valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                // A child of the wrong type is not returned, but its subtree is still searched.
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // A child of type T whose name differs does not end the search; its
                    // descendants are searched next.
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }

                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    // With no name given, the first child of type T in depth-first order is
                    // returned.
                    break;
                }
            }

            return foundChild;
        }
    }
}
