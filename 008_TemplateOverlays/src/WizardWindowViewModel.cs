/*
 * Drives a two-page wizard through bound commands and a page index: SelectedTabPage 0 shows the
 * format chooser, and 1 shows the slide show with its background picture, slides and overlays.
 * Each command pairs an action with a can-execute check, and the checks read the same shared state
 * the actions change: the slide show's SelectedSlide and that slide's SelectedOverlay. Adding,
 * moving and deleting always leave the selection on the new, moved or neighbouring item, so the
 * next check has a target. The window learns the outcome only through the DoOk and DoCancelEvent
 * events. CanNext, DoNext, CanPrev, DoPrev and DoCancel route to the same page logic for callers
 * that do not use the bound commands.
 */
using System;
using System.Windows.Input;
using A5Model.ViewModel;
using Microsoft.Win32;

namespace TemplateOverlays
{
    /// <summary>
    /// View model of the wizard: page 0 chooses the banner format, page 1 the background image,
    /// the slides and their text or image overlays.
    /// </summary>
    public class WizardWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Both children exist from construction on, so the checks that test SlideShow for null
        /// pass unless a caller replaces it through the public setters.
        /// </summary>
        public WizardWindowViewModel()
        {
            this.FormatChooserViewModel = new FormatChooserViewModel();
            this.SlideShow = new SlideShow();
        }

        /// <summary>
        /// Raised only when the user finishes on the slides page; any reaction to it, such as
        /// closing, belongs to the listener.
        /// </summary>
        public event EventHandler DoOk;
        public event EventHandler DoCancelEvent;

        public FormatChooserViewModel FormatChooserViewModel { get; set; }

        public SlideShow SlideShow { get; set; }

        int selectedTabPage;
        /// <summary>
        /// Index of the shown wizard page, 0 or 1 as the navigation commands set it; the change
        /// notice fires only when the value really changes.
        /// </summary>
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

        bool showChrome = true;
        /// <summary>
        /// Defaults to true; unlike SelectedTabPage it notifies on every set, even when the value
        /// is unchanged.
        /// </summary>
        public bool ShowChrome
        {
            get { return showChrome; }
            set { showChrome = value; FirePropertyChanged("ShowChrome"); }
        }

        /// <summary>
        /// Opens a file dialog; the chosen picture is stretched over the whole stage by the
        /// template.
        /// </summary>
        public ICommand ChooseBackground { get { return Commands.GetOrCreateCommand(() => ChooseBackground, DoChooseBackground, CanChooseBackground); } }
        /// <summary>
        /// Only a confirmed dialog replaces SourceFileName. ShowDialog must return true, not false
        /// or null, and the chosen path is stored as an absolute Uri.
        /// </summary>
        private void DoChooseBackground()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Properties.Resources.FileFilterImg;
            dlg.Multiselect = false;
            if (dlg.ShowDialog() == true)
                this.SlideShow.SourceFileName = new Uri(dlg.FileName);
        }
        private bool CanChooseBackground() { return this.SlideShow != null; }

        public ICommand AddSlide { get { return Commands.GetOrCreateCommand(() => AddSlide, DoAddSlide, CanAddSlide); } }
        /// <summary>
        /// The new empty slide is appended and selected, so the overlay commands act on it at once.
        /// </summary>
        private void DoAddSlide()
        {
            Slide slide = new Slide();
            this.SlideShow.Slides.Add(slide);
            this.SlideShow.SelectedSlide = slide;
        }
        private bool CanAddSlide() { return this.SlideShow != null && this.SlideShow.Slides != null; }

        public ICommand DeleteSlide { get { return Commands.GetOrCreateCommand(() => DeleteSlide, DoDeleteSlide, CanDeleteSlide); } }
        private void DoDeleteSlide()
        {
            // The index is taken before removal because that position is where the next slide
            // moves up to. Example: deleting index 2 of 3 slides leaves 2 slides, Count > 2 fails,
            // and slide 1 is chosen; deleting the only slide gives Count 0, and the selection is
            // cleared.
            int index = this.SlideShow.Slides.IndexOf(this.SlideShow.SelectedSlide);
            this.SlideShow.Slides.Remove(this.SlideShow.SelectedSlide);

            // The slide that moved into the old place is selected, else the one before it.
            if (this.SlideShow.Slides.Count > index)
                this.SlideShow.SelectedSlide = this.SlideShow.Slides[index];
            else if (index - 1 >= 0 && this.SlideShow.Slides.Count > index - 1)
                this.SlideShow.SelectedSlide = this.SlideShow.Slides[index - 1];
            else
                this.SlideShow.SelectedSlide = null;
        }
        /// <summary>
        /// Deleting is offered only while a slide is selected, which the index lookup in
        /// DoDeleteSlide needs.
        /// </summary>
        private bool CanDeleteSlide() { return this.SlideShow != null && this.SlideShow.SelectedSlide != null; }

        public ICommand MoveSlideUp { get { return Commands.GetOrCreateCommand(() => MoveSlideUp, DoMoveSlideUp, CanMoveSlideUp); } }
        private void DoMoveSlideUp()
        {
            // The selected slide is held across the Move and assigned back, so the selection stays
            // on the slide that moved up.
            Slide sel = this.SlideShow.SelectedSlide;
            int index = this.SlideShow.Slides.IndexOf(sel);
            this.SlideShow.Slides.Move(index, index - 1);
            this.SlideShow.SelectedSlide = sel;
        }
        /// <summary>
        /// Enabled only from index 1 on, so Move never gets -1 as its target.
        /// </summary>
        private bool CanMoveSlideUp() { return this.SlideShow != null && this.SlideShow.SelectedSlide != null && this.SlideShow.Slides.IndexOf(this.SlideShow.SelectedSlide) > 0; }

        public ICommand MoveSlideDown { get { return Commands.GetOrCreateCommand(() => MoveSlideDown, DoMoveSlideDown, CanMoveSlideDown); } }
        private void DoMoveSlideDown()
        {
            Slide sel = this.SlideShow.SelectedSlide;
            int index = this.SlideShow.Slides.IndexOf(sel);
            this.SlideShow.Slides.Move(index, index + 1);
            this.SlideShow.SelectedSlide = sel;
        }
        /// <summary>
        /// Enabled only below the last index, so index + 1 stays inside the collection; with 3
        /// slides, the one at index 2 cannot move down.
        /// </summary>
        private bool CanMoveSlideDown() { return this.SlideShow != null && this.SlideShow.SelectedSlide != null && this.SlideShow.Slides.IndexOf(this.SlideShow.SelectedSlide) < this.SlideShow.Slides.Count - 1; }

        /// <summary>
        /// A new text overlay takes font, colour, link, margin and duration of the overlay selected
        /// before.
        /// </summary>
        public ICommand AddOverlay { get { return Commands.GetOrCreateCommand(() => AddOverlay, DoAddOverlay, CanAddOverlay); } }
        private void DoAddOverlay()
        {
            // The overlay selected before is the style template; without one, the new overlay
            // keeps the Overlay defaults except for its text.
            Overlay source = this.SlideShow.SelectedSlide.SelectedOverlay;
            Overlay ov = new Overlay();
            ov.Text = "Text";
            if (source != null)
            {
                ov.AniDurationIn = source.AniDurationIn;
                ov.Font = source.Font;
                ov.FontSize = source.FontSize;
                ov.ForeColor = source.ForeColor;
                ov.KlickURL = source.KlickURL;
                ov.Margin = source.Margin;
            }
            // Appended and selected, so repeated adds carry the style forward from each newest
            // overlay.
            this.SlideShow.SelectedSlide.Overlays.Add(ov);
            this.SlideShow.SelectedSlide.SelectedOverlay = ov;
        }
        private bool CanAddOverlay() { return this.SlideShow != null && this.SlideShow.SelectedSlide != null; }

        /// <summary>
        /// Shares the image-change check, so deleting needs both a selected slide and a selected
        /// overlay.
        /// </summary>
        public ICommand DeleteOverlay { get { return Commands.GetOrCreateCommand(() => DeleteOverlay, DoDeleteOverlay, CanChangeOverlayImage); } }
        private void DoDeleteOverlay()
        {
            Slide slide = this.SlideShow.SelectedSlide;
            // Same neighbour choice as DoDeleteSlide, applied to the selected slide's overlays:
            // the next overlay in the old place, else the one before, else none.
            int index = slide.Overlays.IndexOf(slide.SelectedOverlay);
            slide.Overlays.Remove(slide.SelectedOverlay);

            if (slide.Overlays.Count > index)
                slide.SelectedOverlay = slide.Overlays[index];
            else if (index - 1 >= 0 && slide.Overlays.Count > index - 1)
                slide.SelectedOverlay = slide.Overlays[index - 1];
            else
                slide.SelectedOverlay = null;
        }
        public ICommand MoveOverlayUp { get { return Commands.GetOrCreateCommand(() => MoveOverlayUp, DoMoveOverlayUp, CanMoveOverlayUp); } }
        private void DoMoveOverlayUp()
        {
            Slide slide = this.SlideShow.SelectedSlide;
            // Held across the Move and assigned back, so the moved overlay stays selected, as with
            // slides.
            Overlay sel = slide.SelectedOverlay;
            int index = slide.Overlays.IndexOf(sel);
            slide.Overlays.Move(index, index - 1);
            slide.SelectedOverlay = sel;
        }
        /// <summary>
        /// An index above 0 keeps the target index non-negative.
        /// </summary>
        private bool CanMoveOverlayUp() { return CanChangeOverlayImage() && this.SlideShow.SelectedSlide.Overlays.IndexOf(this.SlideShow.SelectedSlide.SelectedOverlay) > 0; }

        public ICommand MoveOverlayDown { get { return Commands.GetOrCreateCommand(() => MoveOverlayDown, DoMoveOverlayDown, CanMoveOverlayDown); } }
        private void DoMoveOverlayDown()
        {
            Slide slide = this.SlideShow.SelectedSlide;
            Overlay sel = slide.SelectedOverlay;
            int index = slide.Overlays.IndexOf(sel);
            slide.Overlays.Move(index, index + 1);
            slide.SelectedOverlay = sel;
        }
        /// <summary>
        /// An index below Count - 1 keeps the target inside the overlay list.
        /// </summary>
        private bool CanMoveOverlayDown() { return CanChangeOverlayImage() && this.SlideShow.SelectedSlide.Overlays.IndexOf(this.SlideShow.SelectedSlide.SelectedOverlay) < this.SlideShow.SelectedSlide.Overlays.Count - 1; }

        /// <summary>
        /// Public so the view can gate its own overlay-image control; it is also the base check of
        /// the overlay delete and move commands.
        /// </summary>
        public bool CanChangeOverlayImage()
        {
            return this.SlideShow != null && this.SlideShow.SelectedSlide != null && this.SlideShow.SelectedSlide.SelectedOverlay != null;
        }

        /// <summary>
        /// Lets the user pick a picture for the selected overlay, which then becomes an image
        /// overlay; cancelling the dialog leaves the overlay as it was.
        /// </summary>
        public void DoChangeOverlayImage()
        {
            // Uses the same single-file image filter as the background picker; the overlay's text
            // and style are left as they were.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Properties.Resources.FileFilterImg;
            dlg.Multiselect = false;
            if (dlg.ShowDialog() == true)
            {
                Overlay overlay = this.SlideShow.SelectedSlide.SelectedOverlay;
                overlay.ImageSource = new Uri(dlg.FileName);
                overlay.IsImage = true;
            }
        }

        public ICommand GotoCancel { get { return Commands.GetOrCreateCommand(() => GotoCancel, DoGotoCancel, CanGotoCancel); } }
        /// <summary>
        /// Raises the event only if someone subscribed; closing the window is the listener's job.
        /// </summary>
        private void DoGotoCancel()
        {
            if (DoCancelEvent != null)
                DoCancelEvent(this, new EventArgs());
        }
        /// <summary>
        /// Cancelling is allowed on either page at any time.
        /// </summary>
        private bool CanGotoCancel() { return true; }

        public ICommand GotoNext_FromFormat { get { return Commands.GetOrCreateCommand(() => GotoNext_FromFormat, DoGotoNext_FromFormat, CanGotoNext_FromFormat); } }
        private void DoGotoNext_FromFormat() { this.SelectedTabPage = 1; }
        /// <summary>
        /// Leaving page 0 needs a format chosen in the FormatChooserViewModel.
        /// </summary>
        private bool CanGotoNext_FromFormat() { return this.SelectedTabPage == 0 && this.FormatChooserViewModel.SelectedFormat != null; }

        public ICommand GotoPrev_FromSlides { get { return Commands.GetOrCreateCommand(() => GotoPrev_FromSlides, DoGotoPrev_FromSlides, CanGotoPrev_FromSlides); } }
        private void DoGotoPrev_FromSlides() { this.SelectedTabPage = 0; }
        /// <summary>
        /// Going back exists only from page 1.
        /// </summary>
        private bool CanGotoPrev_FromSlides() { return this.SelectedTabPage == 1; }

        public ICommand GotoNext_FromSlides { get { return Commands.GetOrCreateCommand(() => GotoNext_FromSlides, DoGotoNext_FromSlides, CanGotoNext_FromSlides); } }
        private void DoGotoNext_FromSlides()
        {
            // Finishing only raises DoOk; the slide show stays as edited for the listener to read.
            if (DoOk != null)
                DoOk(this, new EventArgs());
        }
        /// <summary>
        /// Finishing needs the slides page, a background picture and at least one slide.
        /// </summary>
        public bool CanGotoNext_FromSlides()
        {
            return this.SelectedTabPage == 1 && this.SlideShow.SourceFileName != null && this.SlideShow.Slides.Count > 0;
        }

        public bool CanNext
        {
            // Uses the current page's check: page 0 needs a chosen format, and any other page
            // index falls to the finishing conditions of the slides page.
            get { return this.SelectedTabPage == 0 ? CanGotoNext_FromFormat() : CanGotoNext_FromSlides(); }
        }
        public void DoNext()
        {
            // Each branch checks its page's condition again, so calling DoNext while CanNext is
            // false does nothing.
            if (this.SelectedTabPage == 0 && CanGotoNext_FromFormat())
                DoGotoNext_FromFormat();
            else if (this.SelectedTabPage == 1 && CanGotoNext_FromSlides())
                DoGotoNext_FromSlides();
        }

        public bool CanPrev
        {
            get { return CanGotoPrev_FromSlides(); }
        }
        public void DoPrev()
        {
            if (CanGotoPrev_FromSlides())
                DoGotoPrev_FromSlides();
        }

        public bool CanCancel
        {
            get { return CanGotoCancel(); }
        }
        public void DoCancel()
        {
            // Cancel is always allowed, so this always raises DoCancelEvent.
            if (CanCancel)
                DoGotoCancel();
        }
    }
}
