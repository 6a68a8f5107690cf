/*
 * Holds the state and commands of a two-page wizard that edits a slide show: page 0 chooses a
 * format and page 1 edits slides and their text overlays. Each command pairs a Do method with a
 * Can method that guards it, and the Do methods rely on that guard when they index lists without
 * bounds checks of their own. The window subscribes to DoOk and DoCancelEvent to close itself.
 * CanNext/DoNext, CanPrev/DoPrev and CanCancel/DoCancel repeat the page commands as plain calls
 * that choose the step by SelectedTabPage.
 */
using System;
using System.Collections.Generic;
using A5Model.ViewModel;
using System.Linq.Expressions;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using TemplateTransText;

namespace TemplatePreviewSlider
{
    public class WizardWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Always creates an empty format chooser and slide show. In the designer it also adds two
        /// sample slides with stacked overlays of rising font sizes and selects the first slide, so
        /// layouts have content to show.
        /// </summary>
        public WizardWindowViewModel()
        {
            this.FormatChooserViewModel = new FormatChooserViewModel();
            this.SlideShow = new SlideShow();
            // The default value of IsInDesignModeProperty on DependencyObject is true only when a
            // XAML designer hosts the code, so at run time the sample data is skipped.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                Slide slide1 = new Slide();
                slide1.SourceFileName=new Uri(@"C:\Users\SampleUser\Pictures\se_300.png");
                SlideShow.Slides.Add(slide1);

                var a=new Overlay();
                a.Text="Ich bin eine Wurst";
                a.BackColor = "#ff5438E3";
                a.ForeColor = "#ff000000";
                a.IsSelected = true;
                a.Alignment = "RightBottom";
                a.FontSize = 8;
                a.Font = "Arial";
                slide1.Overlays.Add(a);
                
                a = new Overlay();
                a.Text = "Kauf mich...";
                a.Alignment = "RightBottom";
                a.FontSize = 12;
                a.Font = "Arial";
                a.BackColor = "#ff5400E3";
                a.ForeColor = "#ff000000";
                slide1.Overlays.Add(a);

                a = new Overlay();
                a.Text = "...sonst knallt's!";
                a.Alignment = "RightBottom";
                a.FontSize = 16;
                a.Font = "Arial";
                a.ForeColor = "#ff000000";
                a.BackColor = "#ffffffff";
                slide1.Overlays.Add(a);

                a = new Overlay();
                a.Text = "Kauf mich...";
                a.Alignment = "RightBottom";
                a.FontSize = 20;
                a.Font = "Arial";
                a.BackColor = "#ff5400E3";
                a.ForeColor = "#ff000000";
                slide1.Overlays.Add(a);

                a = new Overlay();
                a.Text = "...sonst knallt's!";
                a.Alignment = "RightBottom";
                a.FontSize = 24;
                a.Font = "Arial";
                a.BackColor = "#ffffffff";
                a.ForeColor = "#ff000000";
                slide1.Overlays.Add(a);

                SlideShow.SelectedSlide = slide1;


                Slide slide2 = new Slide();
                slide2.SourceFileName = new Uri(@"C:\Users\SampleUser\Pictures\party_people.jpg");
                SlideShow.Slides.Add(slide2);

                a = new Overlay();
                a.Text = "Ich bin eine Wurst";
                a.BackColor = "#ff5438E3";
                a.ForeColor = "#ff000000";
                a.IsSelected = true;
                a.Alignment = "RightBottom";
                a.FontSize = 28;
                a.Font = "Arial";
                slide2.Overlays.Add(a);

                a = new Overlay();
                a.Text = "Kauf mich...";
                a.BackColor = "#ff5400E3";
                a.ForeColor = "#ff000000";
                a.Alignment = "RightBottom";
                a.FontSize = 32;
                a.Font = "Arial";
                slide2.Overlays.Add(a);

                a = new Overlay();
                a.Text = "...sonst knallt's!";
                a.BackColor = "#ffffffff";
                a.ForeColor = "#ff000000";
                a.Alignment = "RightBottom";
                a.FontSize = 36;
                a.Font = "Arial";
                slide2.Overlays.Add(a);

            }
        }
        /// <summary>
        /// Raised by DoGotoNext_FromSlides and DoGotoCancel; the window's ViewModel setter
        /// subscribes to both.
        /// </summary>
        public event EventHandler DoOk;
        public event EventHandler DoCancelEvent;

        /// <summary>
        /// Defaults to true, so an OK request closes the window unless ShowChrome has been set to
        /// false first.
        /// </summary>
        private Boolean showChrome=true;

        public FormatChooserViewModel FormatChooserViewModel { get; set; }
        public SlideShow SlideShow { get; set; }


        /// <summary>
        /// Index of the current wizard page. The commands here set only 0, the format page, or 1,
        /// the slides page.
        /// </summary>
        private int selectedTabPage;

        public int SelectedTabPage
        {
            get { return selectedTabPage; }
            set { 
                // Equal values return early, so bindings are not notified when nothing changed.
                if (selectedTabPage == value) return;
                selectedTabPage = value;
                FirePropertyChanged("SelectedTabPage");
            }
        }

        public ICommand AddSlide
        {
            // GetOrCreateCommand receives the property expression together with the execute and
            // can-execute delegates; every command below follows the same pattern.
            get { return Commands.GetOrCreateCommand(() => AddSlide, DoAddSlide, CanAddSlide); }
        }
        /// <summary>
        /// Shows a multi-select image file dialog filtered by the FileFilterImg resource and
        /// appends one slide per chosen file, in dialog order. A cancelled dialog changes nothing.
        /// </summary>
        private void DoAddSlide()
        {

            Microsoft.Win32.OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter=Properties.Resources.FileFilterImg;
            dlg.Multiselect = true;
            
            if (dlg.ShowDialog() == true)
            {

                foreach (var item in dlg.FileNames)
                {
                    Slide slide = new Slide();

                    // IsSelected is cleared on every slide before each addition, so only the
                    // newest slide stays flagged. After choosing three files, only the third is
                    // selected and it becomes SelectedSlide.
                    foreach (var i in SlideShow.Slides)
                    {
                        i.IsSelected = false;
                    }

                    slide.IsSelected = true;
                    slide.SourceFileName = new Uri(item);

                    SlideShow.Slides.Add(slide);
                    SlideShow.SelectedSlide = slide;
                }
            }

        }
        private Boolean CanAddSlide()
        {
            // Only null checks, so adding also works on an empty list.
            return SlideShow!=null && SlideShow.Slides!=null ;
        }

        public ICommand DeleteSlide
        {
            get { return Commands.GetOrCreateCommand(() => DeleteSlide, DoDeleteSlide, CanDeleteSlide); }
        }
        /// <summary>
        /// The selection moves to the slide that took the deleted one's place, else to the one
        /// before it, else to null. With slides A, B, C: deleting B selects C, deleting C selects
        /// B, and deleting the only slide clears the selection.
        /// </summary>
        private void DoDeleteSlide()
        {
            // The index is read before removal because the neighbour is chosen relative to the old
            // position.
            var si = SlideShow.Slides.IndexOf(SlideShow.SelectedSlide);
            SlideShow.Slides.Remove(SlideShow.SelectedSlide);

            if (SlideShow.Slides.Count > si)
                SlideShow.SelectedSlide = SlideShow.Slides[si];
            else if (si - 1 >= 0 && SlideShow.Slides.Count > si - 1)
                SlideShow.SelectedSlide = SlideShow.Slides[si - 1];
            else
                SlideShow.SelectedSlide = null;
        }
        private Boolean CanDeleteSlide()
        {
            var ret = SlideShow != null && SlideShow.Slides != null && SlideShow.Slides.Count > 0 &&
                SlideShow.SelectedSlide != null;
            return ret;
        }

        public ICommand MoveSlideUp
        {
            get { return Commands.GetOrCreateCommand(() => MoveSlideUp, DoMoveSlideUp, CanMoveSlideUp); }
        }
        /// <summary>
        /// Relies on CanMoveSlideUp to ensure idx &gt; 0. Example: A, B, C with B selected;
        /// removing index 1 gives A, C, and inserting at 0 gives B, A, C.
        /// </summary>
        private void DoMoveSlideUp()
        {
            var slide = SlideShow.SelectedSlide;

            var idx = SlideShow.Slides.IndexOf(slide);
            SlideShow.Slides.RemoveAt(idx);
            SlideShow.Slides.Insert(idx - 1, slide);
            // SelectedSlide is assigned again after the remove and insert so that the moved slide
            // stays selected.
            SlideShow.SelectedSlide = slide;
        }
        private Boolean CanMoveSlideUp()
        {
            var ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide!=null &&
                SlideShow.Slides.IndexOf(SlideShow.SelectedSlide)>0;
            return ret;
        }
        public ICommand MoveSlideDown
        {
            get { return Commands.GetOrCreateCommand(() => MoveSlideDown, DoMoveSlideDown, CanMoveSlideDown); }
        }
        /// <summary>
        /// Inserting at idx + 1 after removal stays in range because CanMoveSlideDown requires idx
        /// &lt; Count - 1. Example: A, B, C with B at 1 becomes A, C, then A, C, B.
        /// </summary>
        private void DoMoveSlideDown()
        {
            var slide = SlideShow.SelectedSlide;

            var idx = SlideShow.Slides.IndexOf(slide);
            SlideShow.Slides.RemoveAt(idx);
            SlideShow.Slides.Insert(idx + 1, slide);
            SlideShow.SelectedSlide = slide;
        }
        private Boolean CanMoveSlideDown()
        {
            var ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null &&
                SlideShow.Slides.IndexOf(SlideShow.SelectedSlide) < SlideShow.Slides.Count-1;
            
            return ret;
        }

        public ICommand AddOverlay
        {
            get { return Commands.GetOrCreateCommand(() => AddOverlay, DoAddOverlay, CanAddOverlay); }
        }
        /// <summary>
        /// Expects a selected slide, which CanAddOverlay requires. Every selected overlay is
        /// cleared, and if several were selected, the one latest in list order supplies the style.
        /// </summary>
        private void DoAddOverlay()
        {
            Overlay lastSelectedOverlay=null;
            foreach (var i in SlideShow.SelectedSlide.Overlays)
            {
                if (i.IsSelected)
                {
                    i.IsSelected = false;
                    lastSelectedOverlay = i;
                }
            }

            // With no previously selected overlay, the new one gets the text Text and alignment
            // LeftTop. Otherwise its font, size, colours, KlickURL and alignment are copied, but
            // not its text.
            var o = new Overlay();
            o.Text = "Text";
            o.IsSelected = true;
            o.Alignment = "LeftTop";
            if (lastSelectedOverlay != null)
            {
                o.Font = lastSelectedOverlay.Font;
                o.FontSize = lastSelectedOverlay.FontSize;
                o.ForeColor = lastSelectedOverlay.ForeColor;
                o.KlickURL = lastSelectedOverlay.KlickURL;
                o.BackColor = lastSelectedOverlay.BackColor;
                o.Alignment = lastSelectedOverlay.Alignment;
            }
            SlideShow.SelectedSlide.Overlays.Add(o);
            // The new overlay is appended last in the list and becomes the slide's
            // SelectedOverlay.
            SlideShow.SelectedSlide.SelectedOverlay = o;
        }
        private Boolean CanAddOverlay()
        {
            return SlideShow != null && SlideShow.Slides != null &&
                SlideShow.SelectedSlide != null;
        }

        public ICommand DeleteOverlay
        {
            get { return Commands.GetOrCreateCommand(() => DeleteOverlay, DoDeleteOverlay, CanDeleteOverlay); }
        }
        /// <summary>
        /// Same neighbour rule as slide deletion: when the last overlay is removed the selection
        /// is cleared.
        /// </summary>
        private void DoDeleteOverlay()
        {
            var si = SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay);
            SlideShow.SelectedSlide.Overlays.Remove(SlideShow.SelectedSlide.SelectedOverlay);

            // Example: overlays X, Y with Y selected (si 1). The count drops to 1, which is not
            // greater than 1, so the second branch selects X.
            if (SlideShow.SelectedSlide.Overlays.Count > si)
                SlideShow.SelectedSlide.SelectedOverlay = SlideShow.SelectedSlide.Overlays[si];
            else if (si - 1 >= 0 && SlideShow.SelectedSlide.Overlays.Count > si - 1)
                SlideShow.SelectedSlide.SelectedOverlay = SlideShow.SelectedSlide.Overlays[si - 1];
            else
                SlideShow.SelectedSlide.SelectedOverlay = null;
        }
        private Boolean CanDeleteOverlay()
        {
            var ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null &&
                SlideShow.SelectedSlide.SelectedOverlay != null;
            return ret;
        }


        public ICommand NavPrevSlide
        {
            get { return Commands.GetOrCreateCommand(() => NavPrevSlide, DoNavPrevSlide, CanNavPrevSlide); }
        }
        /// <summary>
        /// CanNavPrevSlide guarantees idx &gt; 0, so idx - 1 is a valid index. The slide order is
        /// unchanged; only the selection moves.
        /// </summary>
        private void DoNavPrevSlide()
        {
            var idx = SlideShow.Slides.IndexOf(SlideShow.SelectedSlide);
            SlideShow.SelectedSlide = SlideShow.Slides[idx - 1];
        }
        private Boolean CanNavPrevSlide()
        {
            var ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null &&
                SlideShow.Slides.IndexOf(SlideShow.SelectedSlide) > 0;

            return ret;
        }
        public ICommand NavNextSlide
        {
            get { return Commands.GetOrCreateCommand(() => NavNextSlide, DoNavNextSlide, CanNavNextSlide); }
        }
        /// <summary>
        /// Mirrors DoNavPrevSlide, with CanNavNextSlide keeping idx + 1 below Count.
        /// </summary>
        private void DoNavNextSlide()
        {
            var idx = SlideShow.Slides.IndexOf(SlideShow.SelectedSlide);
            SlideShow.SelectedSlide = SlideShow.Slides[idx + 1];
        }
        private Boolean CanNavNextSlide()
        {
            var ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null &&
                SlideShow.Slides.IndexOf(SlideShow.SelectedSlide) < SlideShow.Slides.Count - 1;

            return ret;
        }

        public ICommand MoveOverlayUp
        {
            get { return Commands.GetOrCreateCommand(() => MoveOverlayUp, DoMoveOverlayUp, CanMoveOverlayUp); }
        }
        /// <summary>
        /// Uses the same remove-then-insert step as DoMoveSlideUp on the selected slide's overlay
        /// list, then selects the moved overlay again.
        /// </summary>
        private void DoMoveOverlayUp()
        {
            var layer = SlideShow.SelectedSlide.SelectedOverlay;

            var idx = SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay);
            SlideShow.SelectedSlide.Overlays.RemoveAt(idx);
            SlideShow.SelectedSlide.Overlays.Insert(idx - 1, layer);
            SlideShow.SelectedSlide.SelectedOverlay = layer;
        }
        private Boolean CanMoveOverlayUp()
        {
            var ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null &&
                SlideShow.SelectedSlide.Overlays != null && 
                SlideShow.SelectedSlide.SelectedOverlay != null &&
                SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay) > 0;
            return ret;
        }
        public ICommand MoveOverlayDown
        {
            get { return Commands.GetOrCreateCommand(() => MoveOverlayDown, DoMoveOverlayDown, CanMoveOverlayDown); }
        }
        /// <summary>
        /// CanMoveOverlayDown keeps idx below Count - 1, so idx + 1 is a valid insert position once
        /// the overlay has been removed.
        /// </summary>
        private void DoMoveOverlayDown()
        {
            var layer = SlideShow.SelectedSlide.SelectedOverlay;

            var idx = SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay);
            SlideShow.SelectedSlide.Overlays.RemoveAt(idx);
            SlideShow.SelectedSlide.Overlays.Insert(idx + 1, layer);
            SlideShow.SelectedSlide.SelectedOverlay = layer;
        }
        private Boolean CanMoveOverlayDown()
        {
            var ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null &&
                SlideShow.SelectedSlide.Overlays != null &&
                SlideShow.SelectedSlide.SelectedOverlay != null &&
                SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay)
                < SlideShow.SelectedSlide.Overlays.Count-1;
            return ret;
        }

        public ICommand GotoCancel
        {
            get { return Commands.GetOrCreateCommand(() => GotoCancel, DoGotoCancel, CanGotoCancel); }
        }
        /// <summary>
        /// Raises DoCancelEvent only when a handler is attached; the window's handler closes it
        /// with a Cancel result.
        /// </summary>
        private void DoGotoCancel()
        {
            if (DoCancelEvent != null)
                DoCancelEvent(this,new EventArgs());
        }
        /// <summary>
        /// Cancel is allowed on every page.
        /// </summary>
        private Boolean CanGotoCancel()
        {
            return true;
        }

        public ICommand GotoNext_FromFormat
        {
            get { return Commands.GetOrCreateCommand(() => GotoNext_FromFormat, DoGotoNext_FromFormat, CanGotoNext_FromFormat); }
        }
        /// <summary>
        /// Moves from page 0 to page 1; the guard allows it only while SelectedTabPage is 0.
        /// </summary>
        private void DoGotoNext_FromFormat()
        {
            SelectedTabPage=1;
        }
        private Boolean CanGotoNext_FromFormat()
        {
             Boolean ret= SelectedTabPage==0;
             return ret;
        }

        public ICommand GotoPrev_FromSlides
        {
            get { return Commands.GetOrCreateCommand(() => GotoPrev_FromSlides, DoGotoPrev_FromSlides, CanGotoPrev_FromSlides); }
        }
        /// <summary>
        /// The reverse step, allowed only while SelectedTabPage is 1.
        /// </summary>
        private void DoGotoPrev_FromSlides()
        {
            SelectedTabPage = 0;
        }
        private Boolean CanGotoPrev_FromSlides()
        {
            Boolean ret = SelectedTabPage == 1;
            return ret;
        }


        public ICommand GotoNext_FromSlides
        {
            get { return Commands.GetOrCreateCommand(() => GotoNext_FromSlides, DoGotoNext_FromSlides, CanGotoNext_FromSlides); }
        }
        /// <summary>
        /// Finishing the wizard raises DoOk; the window then closes with OK only when ShowChrome is
        /// true.
        /// </summary>
        private void DoGotoNext_FromSlides()
        {

            if (DoOk != null)
                DoOk(this, new EventArgs());
        }
        /// <summary>
        /// Public, unlike the other Can methods. Besides being on page 1, finishing needs at least
        /// one slide.
        /// </summary>
        public Boolean CanGotoNext_FromSlides()
        {

            Boolean ret = SelectedTabPage == 1 && SlideShow.Slides!=null && SlideShow.Slides.Count>0;
            return ret;
        }


        public Boolean ShowChrome
        {
            get { return showChrome; }
            // Unlike SelectedTabPage, every assignment notifies, even when the value is unchanged.
            set { showChrome=value;
            FirePropertyChanged("ShowChrome");
            }
        }

        /// <summary>
        /// Page 0 uses the format check. Any other value falls to the slides check, which also
        /// needs page 1, so an unexpected page yields false.
        /// </summary>
        public Boolean CanNext
        {
            get
            {
                if (SelectedTabPage == 0)
                    return CanGotoNext_FromFormat();
                else
                    return CanGotoNext_FromSlides();
            }
        }

        /// <summary>
        /// Checks the page and the guard before acting. A call on page 0 moves to page 1, on page 1
        /// it raises DoOk when slides exist, and otherwise it does nothing.
        /// </summary>
        public void DoNext()
        {
            if (SelectedTabPage == 0 && CanGotoNext_FromFormat())
                DoGotoNext_FromFormat();
            else if (SelectedTabPage == 1 && CanGotoNext_FromSlides())
                DoGotoNext_FromSlides();
        }

        /// <summary>
        /// Page 0 has no previous page; elsewhere only page 1 can go back.
        /// </summary>
        public Boolean CanPrev
        {
            get
            {
                if (SelectedTabPage == 0)
                    return false;
                else
                    return CanGotoPrev_FromSlides();
            }

        }
        /// <summary>
        /// Acts only on page 1, returning to page 0.
        /// </summary>
        public void DoPrev()
        {
            if (SelectedTabPage == 1 && CanGotoPrev_FromSlides())
                DoGotoPrev_FromSlides();
        }

        public Boolean CanCancel
        {
            get
            {
               return CanGotoCancel();
            }
        }
        /// <summary>
        /// CanCancel is always true, so this always reaches DoGotoCancel.
        /// </summary>
        public void DoCancel()
        {
            if (CanCancel)
                DoGotoCancel();
        }
    }


}
