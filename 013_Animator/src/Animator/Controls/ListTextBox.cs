/*
 * A text box that stays read-only with a hand cursor until the user asks to edit it. Editing
 * starts on a second left click on the same box between 0.2 and 1.2 seconds after the previous
 * click, or on F2. Return keeps the edited text, Escape restores the text cached when editing
 * began, and losing focus also ends editing. Static fields shared by all instances hold the edit
 * flag, the last clicked box and the time of that click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Animator.Controls
{
    public class ListTextBox : TextBox
    {
        /// <summary>
        /// Shared by all instances. It is set true on entering edit mode and false on Return,
        /// Escape or lost focus.
        /// </summary>
        public static bool InEditMode = false;

        /// <summary>
        /// The text as it was when editing began. Escape writes it back.
        /// </summary>
        private string textCache;

        public ListTextBox()
        {
            this.IsReadOnly = true;
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// These are static so that a click on a different box never counts as the second click.
        /// </summary>
        static ListTextBox prevListTextBox = null;
        static DateTime prevListTextBoxSelection = DateTime.MinValue;

        private void ListTextBox_EditModeRequested(object sender, EventArgs e)
        {
            SetInEditMode();
        }

        ~ListTextBox()
        {
            if (prevListTextBox == this)
                prevListTextBox = null;
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.MouseDevice.LeftButton != MouseButtonState.Pressed)
            {
                prevListTextBox = this;
                prevListTextBoxSelection = DateTime.Now;
                e.Handled = false;
            }
            else
            {
                e.Handled = false;
                // For example, clicks at 0 s and 0.5 s on the same box enter edit mode. A second
                // click at 0.1 s or at 1.5 s only restarts the timing.
                if (prevListTextBox == this && DateTime.Now - prevListTextBoxSelection < TimeSpan.FromSeconds(1.2) && DateTime.Now - prevListTextBoxSelection > TimeSpan.FromSeconds(.2))
                {
                    textCache = this.Text;
                    this.IsReadOnly = false;
                    InEditMode = true;
                    e.Handled = true;
                    this.Cursor = Cursors.IBeam;
                }
                else
                {
                    e.Handled = false;
                    this.Cursor = Cursors.Hand;
                }
                // Every left click restarts the timing, so each click is measured against the one
                // just before it.
                prevListTextBox = this;
                prevListTextBoxSelection = DateTime.Now;

            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            this.IsReadOnly = true;
            InEditMode = false;
            this.Cursor = Cursors.Hand;
        }


        /// <summary>
        /// If focus leaves while the box is editable, forgetting the last box means the next click
        /// counts as a first click again.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (!this.IsReadOnly)
                prevListTextBox = null;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // F2 only acts while the box is read-only; Return and Escape only act while it is
            // editable.
            if (this.IsReadOnly)
            {
                if (e.Key == Key.F2)
                    SetInEditMode();
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    this.IsReadOnly = true;
                    InEditMode = false;
                }
                else if (e.Key == Key.Escape)
                {
                    this.Text = textCache;
                    this.IsReadOnly = true;
                    InEditMode = false;
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Records this box as the last one clicked and moves focus to it so key presses reach it.
        /// Unlike the click path, it leaves the cursor unchanged.
        /// </summary>
        public void SetInEditMode()
        {
            textCache = this.Text;
            prevListTextBox = this;
            this.IsReadOnly = false;
            InEditMode = true;
            this.Focus();
        }
    }
}
