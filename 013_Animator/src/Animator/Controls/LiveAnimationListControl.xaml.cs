/*
 * Lists the live animation sets of a LiveAnimationSetCollection sorted by Name, and lets the user
 * drag a set out of the list. The collection is held as the list box's DataContext. Predefined
 * collections get the ReadOnlyTemplate item template and all others get EditableTemplate, both
 * taken from this control's resources. A drag starts once the pointer has moved past the system
 * drag distance from where the left button was pressed.
 */
using Animator.Classes;
using Animator.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Animator.Controls
{
    public partial class LiveAnimationListControl : UserControl
    {
        public LiveAnimationListControl()
        {
            InitializeComponent();
        }

        public LiveAnimationSetCollection Collection
        {
            // Returns null when the DataContext holds anything other than a
            // LiveAnimationSetCollection.
            get { return listBox.DataContext as LiveAnimationSetCollection; }
            set
            {
                listBox.DataContext = value;
                // The sort applies to the list box's item view, not to the collection itself, so
                // the collection's own order is left as it is.
                listBox.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                if (value != null)
                {
                    if (value.IsPredefinedSet)
                        listBox.ItemTemplate = (DataTemplate)Resources["ReadOnlyTemplate"];
                    else
                        listBox.ItemTemplate = (DataTemplate)Resources["EditableTemplate"];
                }
            }
        }

        public LiveAnimationSet FocusedSet
        {
            get { return listBox.SelectedItem as LiveAnimationSet; }
            set { listBox.SelectedItem = value; }
        }

        Point startPoint;

        private void listBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event tunnels, so the start point is recorded even when an item handles
            // the press. Both points are taken relative to the same root, which keeps them
            // comparable.
            startPoint = e.GetPosition(null);
        }

        private void listBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                ListBox lb = sender as ListBox;
                // The helper returns the item under the pointer. Over empty list space it is null
                // and no drag starts.
                ListBoxItem lbi = WpfHelper.GetListBoxFromPoint(lb, e.GetPosition(lb));
                if (lbi == null)
                    return;
                LiveAnimationSet set = (LiveAnimationSet)lb.ItemContainerGenerator.ItemFromContainer(lbi);
                // The set is stored under its type's full name as the format string, so a drop
                // target must ask for that same string.
                DataObject dragData = new DataObject(typeof(LiveAnimationSet).FullName, set);
                DragDrop.DoDragDrop(lbi, dragData, DragDropEffects.Move);
            }
        }
    }
}
