/*
 * Edits a list of easing curves, each made of a name and two integer control points, against a
 * bezierFigure control. The constructor copies the caller's items into a BindingList bound to
 * listBox. Selecting an item loads its name and points into the text box and the figure. Dragging
 * the figure's points writes them back through change notifications registered on the figure's two
 * dependency properties. Figure coordinates are half the stored values, so a stored (200,800)
 * appears as (100,400). After the dialog closes, callers read GetEasings, Selected and Apply.
 */
using Animator.Classes;
using Animator.Model;
using Animator.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Point = System.Drawing.Point;

namespace Animator.Windows
{
    public partial class CustomEasingBezierEditor : Window
    {
        private event EventHandler OnBezierChange;
        /// <summary>
        /// Holds the caller's EasingItem instances themselves, not copies, so name and point edits
        /// reach the caller's objects at once, whichever button closes the dialog.
        /// </summary>
        private BindingList<EasingItem> _easings = new BindingList<EasingItem>();
        public EasingItem Selected = null;
        /// <summary>
        /// False while listBox_SelectionChanged pushes a new item into the figure. Otherwise
        /// setting StartBezierPoint would fire the change handler, which would copy the previous
        /// item's end point into the new item before EndBezierPoint is updated.
        /// </summary>
        private bool _syncEnabled = false;
        public bool Apply = false;

        public CustomEasingBezierEditor(List<EasingItem> usereasings)
        {
            InitializeComponent();
            this.tbName.Text = "";
            this.bezierFigure.StartBezierPoint = new System.Windows.Point(250, 250);
            this.bezierFigure.EndBezierPoint = new System.Windows.Point(250, 250);
            this.groupBoxEasing.IsEnabled = false;
            this.btnRemove.IsEnabled = false;
            this.btApply.IsEnabled = false;
            foreach (EasingItem item in usereasings) this._easings.Add(item);
            this.listBox.ItemsSource = this._easings;
            this.listBox.DisplayMemberPath = "Name";
            OnBezierChange += new EventHandler(CustomEasingBezierEditor_OnBezierChange);
            // AddValueChanged lets the window hear changes to either control point without the
            // figure exposing its own event, and both registrations raise OnBezierChange.
            System.ComponentModel.DependencyPropertyDescriptor dpdStart = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(BezierFigure.StartBezierPointProperty, typeof(BezierFigure));
            System.ComponentModel.DependencyPropertyDescriptor dpdEnd = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(BezierFigure.EndBezierPointProperty, typeof(BezierFigure));
            dpdStart.AddValueChanged(this.bezierFigure, this.OnBezierChange);
            dpdEnd.AddValueChanged(this.bezierFigure, this.OnBezierChange);
            if (this.listBox.Items.Count > 0)
            {
                this.listBox.SelectedIndex = 0;
            }


        }

        /// <summary>
        /// Copies both points from the figure into the selected item, doubled by GetStart and
        /// GetEnd, so a change to one point rewrites both.
        /// </summary>
        void CustomEasingBezierEditor_OnBezierChange(object sender, EventArgs e)
        {
            if (this.listBox.SelectedItem != null && this._syncEnabled)
            {
                ((EasingItem)this.listBox.SelectedItem).Start = this.GetStart();
                ((EasingItem)this.listBox.SelectedItem).End = this.GetEnd();
            }
        }

        /// <summary>
        /// Stores the raw text on each change, and only GetName trims it.
        /// </summary>
        private void BezierNameChanged(object sender, TextChangedEventArgs e)
        {
            if (this.listBox.SelectedItem != null)
            {
                ((EasingItem)this.listBox.SelectedItem).Name = tbName.Text;
            }
        }

        /// <summary>
        /// Only a click whose original source is an Image cancels the dialog, and other clicks on
        /// the expander are ignored.
        /// </summary>
        private void Expander_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Image)
            {
                this.DialogResult = false;
                this.Close();
            }
        }

        public string GetName()
        {
            return tbName.Text.Trim();
        }

        private Point GetStart()
        {
            // The int cast applies to X before the doubling, so a figure X of 100.7 becomes 100
            // and is stored as 200, and every stored value written here is even.
            return new Point((int)this.bezierFigure.StartBezierPoint.X * 2, (int)this.bezierFigure.StartBezierPoint.Y * 2);
        }

        private Point GetEnd()
        {
            return new Point((int)this.bezierFigure.EndBezierPoint.X * 2, (int)this.bezierFigure.EndBezierPoint.Y * 2);
        }

        /// <summary>
        /// Returns a new list, so adding to or removing from it leaves _easings alone, but the
        /// items in it are the same objects.
        /// </summary>
        public List<EasingItem> GetEasings()
        {
            List<EasingItem> r = new List<EasingItem>();
            foreach (EasingItem item in this._easings) r.Add(item);
            return r;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            // btApply is enabled only by the selected-item branch of listBox_SelectionChanged, so
            // an item is selected when this runs from that button.
            this.Selected = (EasingItem)this.listBox.SelectedItem;
            this.Apply = true;
            this.DialogResult = true;
            this.Close();
        }

        private void btReset_Click_1(object sender, RoutedEventArgs e)
        {
            // These become (200,800) and (800,200) on the next write-back, the same points btnAdd
            // gives a new easing.
            this.bezierFigure.StartBezierPoint = new System.Windows.Point(100, 400);
            this.bezierFigure.EndBezierPoint = new System.Windows.Point(400, 100);
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.listBox.SelectedItem != null)
            {
                this._syncEnabled = false;
                this.groupBoxEasing.IsEnabled = true;
                this.btnRemove.IsEnabled = true;
                this.btApply.IsEnabled = true;
                EasingItem easing = (EasingItem)this.listBox.SelectedItem;
                this.tbName.Text = easing.Name;
                // Start and End are System.Drawing.Point values with int coordinates, so this is
                // integer division: a stored 801 shows as 400 and is written back as 800.
                this.bezierFigure.StartBezierPoint = new System.Windows.Point(easing.Start.X / 2, easing.Start.Y / 2);
                this.bezierFigure.EndBezierPoint = new System.Windows.Point(easing.End.X / 2, easing.End.Y / 2);
                this._syncEnabled = true;
            }
            else
            {
                // With no selection, the figure shows a degenerate curve at (250,250) and the
                // editing controls are disabled, matching the constructor's starting state.
                this._syncEnabled = false;
                this.tbName.Text = "";
                this.bezierFigure.StartBezierPoint = new System.Windows.Point(250, 250);
                this.bezierFigure.EndBezierPoint = new System.Windows.Point(250, 250);
                this.groupBoxEasing.IsEnabled = false;
                this.btnRemove.IsEnabled = false;
                this.btApply.IsEnabled = false;
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (this.listBox.SelectedItem != null)
            {
                this._easings.Remove((EasingItem)this.listBox.SelectedItem);
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Model.EasingItem easing = new EasingItem(Animator.Properties.Resources.NewEasing, new Point(200, 800), new Point(800, 200));
            this._easings.Add(easing);
            // The new item becomes the selection, so it is the one edited next.
            this.listBox.SelectedItem = easing;
        }
    }
}
