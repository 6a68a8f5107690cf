/*
 * Shows an item's text as a read-only, hand-cursor text box that becomes editable when the bound
 * IEditableText item raises EditModeRequested or the user presses F2. It goes back to read-only on
 * Return, Escape or loss of focus. IsReadOnly and the item's IsInEditMode are changed together at
 * every switch so the two stay in step.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Animator.Interfaces;

namespace Animator.Controls
{
    public class ListTextBoxWithInterface : TextBox
    {
        public ListTextBoxWithInterface()
        {
            IsReadOnly = true;
            Cursor = Cursors.Hand;
            this.DataContextChanged += ListTextBox_DataContextChanged;
        }

        private IEditableText EditableItem { get { return this.DataContext as IEditableText; } }

        private void ListTextBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each new context is hooked as it is assigned; a context that is not an IEditableText
            // is not hooked.
            if (EditableItem != null) EditableItem.EditModeRequested += ListTextBox_EditModeRequested;
        }

        private void ListTextBox_EditModeRequested(object sender, EventArgs e)
        {
            this.SetInEditMode();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            IsReadOnly = true;
            EditableItem.IsInEditMode = false;
            Cursor = Cursors.Hand;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Handling keys in the preview phase lets F2, Return and Escape be seen before the
            // text box's own key handling.
            if (IsReadOnly)
            {
                if (e.Key == Key.F2) this.SetInEditMode();
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    IsReadOnly = true;
                    EditableItem.IsInEditMode = false;
                }
                else if (e.Key == Key.Escape)
                {
                    IsReadOnly = true;
                    EditableItem.IsInEditMode = false;
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Needs a DataContext implementing IEditableText; focusing last means a later loss of
        /// focus runs OnLostFocus, which restores read-only.
        /// </summary>
        public void SetInEditMode()
        {
            IsReadOnly = false;
            EditableItem.IsInEditMode = true;
            this.Focus();
        }
    }
}
