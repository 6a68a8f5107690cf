/*
 * Runs a wizard dialog where the user picks image files for a slide show, orders them and edits
 * their titles, with the SlideShow view model as DataContext. The model's DoOk and DoCancelEvent
 * events set the dialog result and close the window. Each added file is resized twice into temp
 * files: a 100x75 PNG thumbnail and a JPEG fitted to the stage size given to the constructor.
 * Slide order lives in each Slide's 1-based SortNum, which the list box view sorts by, so the move
 * and delete handlers rewrite SortNum and then re-add the sort description to refresh the view.
 * The handlers recompute the enabled state of the buttons after every selection or order change.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using TemplateSlideShow.Properties;
using Microsoft.Win32;
using System.IO;
using A5Model.Helper;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace TemplateSlideShow
{
    /// <summary>
    /// Interaktionslogik für WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : A5Model.Fenster.BaseWindow
    {
        /// <summary>
        /// Stage size used as the target dimensions when the full-size JPEG of each added image is
        /// created.
        /// </summary>
        private double stageWidth, stageHeight;

        public WizardWindow(double stageWidth, double stageHeight, SlideShow slideShow)
        {
            this.stageWidth = stageWidth;
            this.stageHeight = stageHeight;
            InitializeComponent();
            ViewModel = slideShow;
            // Sorting the view by SortNum lets the list follow the slide numbers rather than the
            // order of the Slides collection.
            listBoxImages.Items.SortDescriptions.Add(new SortDescription("SortNum", ListSortDirection.Ascending));
        }

        public SlideShow ViewModel
        {
            get { return this.DataContext as SlideShow; }
            // Setting the DataContext makes the model the binding source for the window, then
            // hooks its close events.
            set
            {
                this.DataContext = value;
                if (value != null)
                {
                    value.DoOk += value_DoOk;
                    value.DoCancelEvent += value_DoCancel;
                }
            }
        }

        void value_DoCancel(object sender, EventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }

        void value_DoOk(object sender, EventArgs e)
        {
            // Closes with OK only when ShowChrome is true; otherwise the event leaves the window
            // open.
            if (ViewModel.ShowChrome)
            {
                this.Result = MessageBoxResult.OK;
                this.Close();
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.tabBilderwahl.IsSelected)
            {
                var slide = this.listBoxImages.SelectedValue as Slide;
                this.btSortLeft.IsEnabled = slide != null && slide.SortNum > 1;
                // Moving right is allowed only while SortNum is below the count; with 3 slides,
                // slide 3 disables it.
                this.btSortRight.IsEnabled = slide != null && slide.SortNum < ViewModel.Slides.Count;
                this.btDelImg.IsEnabled = slide != null;
            }
        }

        private void btAddImages_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = Properties.Resources.FileFilterImg;
            dlg.Multiselect = true;
            var result = dlg.ShowDialog();
            if (result == true)
            {
                foreach (var item in dlg.FileNames)
                {
                    var slide = new Slide();
                    // New slides are appended: with 2 existing, the first picked file gets 3 and
                    // the next gets 4, since Count grows after each Add.
                    slide.SortNum = ViewModel.Slides.Count + 1;
                    slide.SourceFileName = item;
                    // A GUID file name in the temp folder keeps the outputs of repeated adds from
                    // overwriting each other.
                    slide.ThumbName = Path.Combine(Path.GetTempPath(), String.Format("{0}.png", Guid.NewGuid().ToString()));
                    
                    ImageHelper.CreateResizedImage(item, slide.ThumbName, 100, 75, new PngBitmapEncoder(), false);
                    slide.FileName = Path.Combine(Path.GetTempPath(), String.Format("{0}.jpg", Guid.NewGuid().ToString()));
                    // ResultingSize keeps the size returned by the stage-sized resize.
                    slide.ResultingSize = ImageHelper.CreateResizedImage(item, slide.FileName, stageWidth, stageHeight, new JpegBitmapEncoder(), false);
                    ViewModel.Slides.Add(slide);
                }
                btOk.IsEnabled = ViewModel.Slides.Count > 0;
            }
        }

        private void btSortLeft_Click(object sender, RoutedEventArgs e)
        {
            var slide = this.listBoxImages.SelectedValue as Slide;
            if (slide == null || slide.SortNum == 1) return;

            // Swaps numbers with the left neighbour so the numbers stay unique; selected slide 3
            // becomes 2 and the old slide 2 becomes 3.
            var newPos = slide.SortNum - 1;
            var next = FindSlideByNum(newPos);
            if(next == null) return;

            next.SortNum = slide.SortNum;
            slide.SortNum = newPos;

            // Clearing and re-adding the sort description makes the view re-sort after SortNum
            // changed in place.
            listBoxImages.Items.SortDescriptions.Clear();
            listBoxImages.Items.SortDescriptions.Add(new SortDescription("SortNum", ListSortDirection.Ascending));
            this.btSortLeft.IsEnabled = slide != null && slide.SortNum > 1;
            this.btSortRight.IsEnabled = slide != null && slide.SortNum < ViewModel.Slides.Count;
        }

        private void btSortRight_Click(object sender, RoutedEventArgs e)
        {
            var slide = this.listBoxImages.SelectedValue as Slide;
            if (slide == null || slide.SortNum == ViewModel.Slides.Count) return;

            // Mirror of the left move: selected slide 2 becomes 3 and the old slide 3 becomes 2.
            var newPos = slide.SortNum + 1; 
            var next = FindSlideByNum(newPos);
            if (next == null) return;

            next.SortNum = slide.SortNum;
            slide.SortNum = newPos;

            listBoxImages.Items.SortDescriptions.Clear();
            listBoxImages.Items.SortDescriptions.Add(new SortDescription("SortNum", ListSortDirection.Ascending));
            this.btSortLeft.IsEnabled = slide != null && slide.SortNum > 1;
            this.btSortRight.IsEnabled = slide != null && slide.SortNum < ViewModel.Slides.Count;
        }

        /// <summary>
        /// Linear search returning the first slide with that number, or null if none has it.
        /// </summary>
        private Slide FindSlideByNum(int newPos)
        {
            foreach (var slide in ViewModel.Slides)
            {
                if (slide.SortNum == newPos) return slide;
            }
            return null;
        }

        private void btDelImg_Click(object sender, RoutedEventArgs e)
        {
            var slide = this.listBoxImages.SelectedValue as Slide;
            if(slide == null) return;
            ViewModel.Slides.Remove(slide);
            // Renumbers the remaining slides from 1 in the view's sorted order, closing the gap:
            // deleting 2 from 1,2,3,4 leaves 1,2,3.
            var cnt = 1;
            foreach(var item in this.listBoxImages.Items)
            {
                (item as Slide).SortNum = cnt;
                ++cnt;
            }
            listBoxImages.Items.SortDescriptions.Clear();
            listBoxImages.Items.SortDescriptions.Add(new SortDescription("SortNum", ListSortDirection.Ascending));
            this.btSortLeft.IsEnabled = slide != null && slide.SortNum > 1;
            this.btSortRight.IsEnabled = slide != null && slide.SortNum < ViewModel.Slides.Count;
        }

        private void listBoxImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var slide = this.listBoxImages.SelectedValue as Slide;
            this.btSortLeft.IsEnabled = slide != null && slide.SortNum > 1;
            this.btSortRight.IsEnabled = slide != null && slide.SortNum < ViewModel.Slides.Count;
            this.btDelImg.IsEnabled = slide != null;
            this.btOk.IsEnabled = ViewModel != null && ViewModel.Slides.Count > 0;
            // Keeps the newly selected slide visible in the list.
            listBoxImages.ScrollIntoView(slide);
        }

        private void PART_TitleBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab or Return moves selection to the next slide by number, wrapping from the last
            // slide to slide 1; Handled suppresses the key's default action only when a slide was
            // selected.
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                var slide = this.listBoxImages.SelectedValue as Slide;
                if(slide == null) return;
                if (slide.SortNum == ViewModel.Slides.Count)
                {
                    if (ViewModel.Slides.Count > 0)
                    {
                        var next = FindSlideByNum(1);
                        if (next != null)
                        {
                            e.Handled = true;
                            next.IsSelected = true;
                        }
                    }
                    else
                        slide.IsSelected = false;    
                }
                else
                {
                    var newPos = slide.SortNum + 1;
                    var next = FindSlideByNum(newPos);
                    if (next == null) return;
                    next.IsSelected = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Clicking a title box marks the slide bound to that box as selected.
        /// </summary>
        private void PART_TitleBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var s = sender as TextBox;
            var slide = s.DataContext as Slide;
            slide.IsSelected = true;
        }
    }
}
