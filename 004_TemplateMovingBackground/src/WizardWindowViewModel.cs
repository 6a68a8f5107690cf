/*
 * Drives the two-page wizard: it owns the format chooser and the slide show, tracks the page in
 * SelectedTabPage, and exposes commands that add, delete and reorder slides and the selected
 * slide's overlays. Each command pairs an action with a can-execute check, and the actions rely on
 * those checks having passed, for example a selected slide before an overlay is touched. Finishing
 * or cancelling only raises DoOk or DoCancelEvent; the window does the closing. CanNext, DoNext,
 * CanPrev, DoPrev and DoCancel repeat the page checks for callers that drive the wizard without
 * the commands.
 */
using System;
using System.Linq;
using System.Windows.Input;
using A5Model.ViewModel;
using TemplateBackgroundEffect;

namespace TemplateMovingBackground
{
    /// <summary>
    /// Two pages: 0 chooses the format, 1 edits the slides and their texts.
    /// </summary>
    public class WizardWindowViewModel : ViewModelBase
    {
        public event EventHandler DoOk;
        public event EventHandler DoCancelEvent;

        private bool showChrome = true;
        private int selectedTabPage;

        public WizardWindowViewModel()
        {
            this.FormatChooserViewModel = new FormatChooserViewModel();
            this.SlideShow = new SlideShow();
        }

        public FormatChooserViewModel FormatChooserViewModel { get; set; }
        public SlideShow SlideShow { get; set; }

        public int SelectedTabPage
        {
            get { return selectedTabPage; }
            set
            {
                if (selectedTabPage == value) return;
                selectedTabPage = value;
                FirePropertyChanged("SelectedTabPage");
            }
        }

        /// <summary>
        /// Adding is allowed whenever the show and its list exist, even when nothing is selected.
        /// </summary>
        public ICommand AddSlide { get { return Commands.GetOrCreateCommand(() => AddSlide, DoAddSlide, CanAddSlide); } }
        /// <summary>
        /// Every chosen file becomes a slide at the end; the last one is selected.
        /// </summary>
        private void DoAddSlide()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = Properties.Resources.FileFilterImg;
            dlg.Multiselect = true;

            // ShowDialog returns bool?, so comparing with true also treats a null result as
            // cancelled.
            if (dlg.ShowDialog() == true)
            {
                foreach (var item in dlg.FileNames)
                {
                    Slide slide = new Slide();
                    // OpenFileDialog.FileNames holds full paths, so each Uri is absolute.
                    slide.SourceFileName = new Uri(item);
                    SlideShow.Slides.Add(slide);
                    SlideShow.SelectedSlide = slide;
                }
            }
        }
        private bool CanAddSlide() { return SlideShow != null && SlideShow.Slides != null; }

        public ICommand DeleteSlide { get { return Commands.GetOrCreateCommand(() => DeleteSlide, DoDeleteSlide, CanDeleteSlide); } }
        /// <summary>
        /// The neighbour that takes the deleted slide's place is selected, or the one before it.
        /// </summary>
        private void DoDeleteSlide()
        {
            // The index is taken before removal and then names the slot the next slide moves into.
            // For [A,B,C] with B selected, si is 1, the list becomes [A,C], and 2 > 1 selects C.
            // With C selected, si is 2, 2 > 2 fails, and B at index 1 is picked. Deleting the only
            // slide gives si 0 and selects null.
            var si = SlideShow.Slides.IndexOf(SlideShow.SelectedSlide);
            SlideShow.Slides.Remove(SlideShow.SelectedSlide);

            if (SlideShow.Slides.Count > si)
                SlideShow.SelectedSlide = SlideShow.Slides[si];
            else if (si - 1 >= 0)
                SlideShow.SelectedSlide = SlideShow.Slides[si - 1];
            else
                SlideShow.SelectedSlide = null;
        }
        /// <summary>
        /// Deleting needs only a selection; the action then relies on the selected slide being in
        /// Slides.
        /// </summary>
        private bool CanDeleteSlide() { return SlideShow != null && SlideShow.SelectedSlide != null; }

        public ICommand MoveSlideUp { get { return Commands.GetOrCreateCommand(() => MoveSlideUp, DoMoveSlideUp, CanMoveSlideUp); } }
        private void DoMoveSlideUp()
        {
            var slide = SlideShow.SelectedSlide;
            var idx = SlideShow.Slides.IndexOf(slide);
            // Move raises a single Move change, so the slide stays the same object and
            // SelectedSlide stays on it. CanMoveSlideUp keeps idx above 0.
            SlideShow.Slides.Move(idx, idx - 1);
        }
        private bool CanMoveSlideUp() { return SlideShow != null && SlideShow.SelectedSlide != null && SlideShow.Slides.IndexOf(SlideShow.SelectedSlide) > 0; }

        public ICommand MoveSlideDown { get { return Commands.GetOrCreateCommand(() => MoveSlideDown, DoMoveSlideDown, CanMoveSlideDown); } }
        private void DoMoveSlideDown()
        {
            var slide = SlideShow.SelectedSlide;
            var idx = SlideShow.Slides.IndexOf(slide);
            SlideShow.Slides.Move(idx, idx + 1);
        }
        /// <summary>
        /// Example: with three slides, the last one at index 2 is not below 2, so it cannot move
        /// down.
        /// </summary>
        private bool CanMoveSlideDown() { return SlideShow != null && SlideShow.SelectedSlide != null && SlideShow.Slides.IndexOf(SlideShow.SelectedSlide) < SlideShow.Slides.Count - 1; }

        public ICommand AddOverlay { get { return Commands.GetOrCreateCommand(() => AddOverlay, DoAddOverlay, CanAddOverlay); } }
        /// <summary>
        /// The new text copies the style and duration of the selected one.
        /// </summary>
        private void DoAddOverlay()
        {
            // CanAddOverlay ensures there is a selected slide, so slide is not null here.
            Slide slide = SlideShow.SelectedSlide;
            Overlay selected = slide.SelectedOverlay;
            // The new overlay starts from Overlay's defaults with the text Text, and keeps those
            // defaults when no overlay is selected.
            var o = new Overlay() { Text = "Text" };
            if (selected != null)
            {
                o.Font = selected.Font;
                o.FontSize = selected.FontSize;
                o.ForeColor = selected.ForeColor;
                o.KlickURL = selected.KlickURL;
                o.DisplayDuration = selected.DisplayDuration;
            }
            slide.Overlays.Add(o);
            // Selecting the new overlay clears IsSelected on the others through
            // Slide.SelectedOverlay.
            slide.SelectedOverlay = o;
        }
        private bool CanAddOverlay() { return SlideShow != null && SlideShow.SelectedSlide != null; }

        public ICommand DeleteOverlay { get { return Commands.GetOrCreateCommand(() => DeleteOverlay, DoDeleteOverlay, CanDeleteOverlay); } }
        private void DoDeleteOverlay()
        {
            Slide slide = SlideShow.SelectedSlide;
            // The same neighbour rule as DoDeleteSlide, applied to the selected slide's overlays.
            var si = slide.Overlays.IndexOf(slide.SelectedOverlay);
            slide.Overlays.Remove(slide.SelectedOverlay);

            if (slide.Overlays.Count > si)
                slide.SelectedOverlay = slide.Overlays[si];
            else if (si - 1 >= 0)
                slide.SelectedOverlay = slide.Overlays[si - 1];
            else
                slide.SelectedOverlay = null;
        }
        private bool CanDeleteOverlay() { return SlideShow != null && SlideShow.SelectedSlide != null && SlideShow.SelectedSlide.SelectedOverlay != null; }

        public ICommand MoveOverlayUp { get { return Commands.GetOrCreateCommand(() => MoveOverlayUp, DoMoveOverlayUp, CanMoveOverlayUp); } }
        private void DoMoveOverlayUp()
        {
            Slide slide = SlideShow.SelectedSlide;
            var idx = slide.Overlays.IndexOf(slide.SelectedOverlay);
            slide.Overlays.Move(idx, idx - 1);
        }
        /// <summary>
        /// Reuses CanDeleteOverlay for the slide and overlay checks, then requires that the overlay
        /// is not first.
        /// </summary>
        private bool CanMoveOverlayUp() { return CanDeleteOverlay() && SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay) > 0; }

        public ICommand MoveOverlayDown { get { return Commands.GetOrCreateCommand(() => MoveOverlayDown, DoMoveOverlayDown, CanMoveOverlayDown); } }
        private void DoMoveOverlayDown()
        {
            Slide slide = SlideShow.SelectedSlide;
            var idx = slide.Overlays.IndexOf(slide.SelectedOverlay);
            slide.Overlays.Move(idx, idx + 1);
        }
        private bool CanMoveOverlayDown() { return CanDeleteOverlay() && SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay) < SlideShow.SelectedSlide.Overlays.Count - 1; }

        public ICommand GotoCancel { get { return Commands.GetOrCreateCommand(() => GotoCancel, DoGotoCancel, CanGotoCancel); } }
        private void DoGotoCancel() { if (DoCancelEvent != null) DoCancelEvent(this, new EventArgs()); }
        private bool CanGotoCancel() { return true; }

        public ICommand GotoNext_FromFormat { get { return Commands.GetOrCreateCommand(() => GotoNext_FromFormat, DoGotoNext_FromFormat, CanGotoNext_FromFormat); } }
        private void DoGotoNext_FromFormat() { SelectedTabPage = 1; }
        /// <summary>
        /// Page 0 can only be left once a format is chosen; DiskModel.Load may set it from a saved
        /// file.
        /// </summary>
        private bool CanGotoNext_FromFormat() { return SelectedTabPage == 0 && FormatChooserViewModel.SelectedFormat != null; }

        public ICommand GotoPrev_FromSlides { get { return Commands.GetOrCreateCommand(() => GotoPrev_FromSlides, DoGotoPrev_FromSlides, CanGotoPrev_FromSlides); } }
        private void DoGotoPrev_FromSlides() { SelectedTabPage = 0; }
        private bool CanGotoPrev_FromSlides() { return SelectedTabPage == 1; }

        public ICommand GotoNext_FromSlides { get { return Commands.GetOrCreateCommand(() => GotoNext_FromSlides, DoGotoNext_FromSlides, CanGotoNext_FromSlides); } }
        private void DoGotoNext_FromSlides() { if (DoOk != null) DoOk(this, new EventArgs()); }
        /// <summary>
        /// GetResult needs at least one slide, each with an image.
        /// </summary>
        public bool CanGotoNext_FromSlides()
        {
            // All over an empty list returns true, so the count check is what rejects an empty
            // show.
            return SelectedTabPage == 1 && SlideShow.Slides.Count > 0 && SlideShow.Slides.All(s => s.SourceFileName != null);
        }

        public bool ShowChrome
        {
            get { return showChrome; }
            set
            {
                showChrome = value;
                FirePropertyChanged("ShowChrome");
            }
        }

        /// <summary>
        /// Any page other than 0 is treated as the slide page.
        /// </summary>
        public bool CanNext { get { if (SelectedTabPage == 0) return CanGotoNext_FromFormat(); else return CanGotoNext_FromSlides(); } }
        public void DoNext()
        {
            // Both the page and the guard are checked, so a call on a disabled step does nothing.
            if (SelectedTabPage == 0 && CanGotoNext_FromFormat())
                DoGotoNext_FromFormat();
            else if (SelectedTabPage == 1 && CanGotoNext_FromSlides())
                DoGotoNext_FromSlides();
        }

        /// <summary>
        /// Page 0 has no previous page.
        /// </summary>
        public bool CanPrev { get { if (SelectedTabPage == 0) return false; else return CanGotoPrev_FromSlides(); } }
        public void DoPrev()
        {
            if (SelectedTabPage == 1 && CanGotoPrev_FromSlides())
                DoGotoPrev_FromSlides();
        }

        public bool CanCancel { get { return CanGotoCancel(); } }
        /// <summary>
        /// CanGotoCancel returns true, so this always raises DoCancelEvent when a handler is
        /// attached.
        /// </summary>
        public void DoCancel()
        {
            if (CanCancel)
                DoGotoCancel();
        }
    }
}
