/*
 * Drives the floating-image wizard: page 0 picks a format, and page 1 picks a background image, a
 * floating image and the overlay texts, all kept on one SlideShow. Commands pair an action with a
 * can-execute check. The image commands replace a URI from a single-file dialog, and the overlay
 * commands add, delete and reorder SlideShow.Overlays while keeping one overlay selected.
 * Finishing raises DoOk and cancelling raises DoCancelEvent for the window to act on. CanNext,
 * DoNext, CanPrev, DoPrev and DoCancel repeat the page checks for callers outside the commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using A5Model.ViewModel;
using TemplateFloatingImage.Properties;

namespace TemplateFloatingImage
{
    public class WizardWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// 0 is the format page; 1 is the image and text page.
        /// </summary>
        int selectedTabPage = 0;
        public event EventHandler DoOk;
        public event EventHandler DoCancelEvent;
        /// <summary>
        /// Starts true; WizardWindow closes itself on DoOk only while this is true.
        /// </summary>
        bool showChrome = true;

        public WizardWindowViewModel()
        {
            FormatChooserViewModel = new FormatChooserViewModel();

            SlideShow = new SlideShow();
        }

        public FormatChooserViewModel FormatChooserViewModel { get; set; }

        public SlideShow SlideShow { get; set; }

        public int SelectedTabPage
        {
            get { return selectedTabPage; }
            set
            {
                if (selectedTabPage == value)
                    return;

                selectedTabPage = value;

                FirePropertyChanged("SelectedTabPage");
            }
        }

        public ICommand ChooseBackground { get { return Commands.GetOrCreateCommand(() => ChooseBackground, DoChooseBackground, CanChooseBackground); } }
        private void DoChooseBackground()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Filter = Resources.FileFilterImg;
            dlg.Multiselect = false;

            bool? result = dlg.ShowDialog();

            // A null dialog result counts as cancelled and leaves the previous image in place.
            if(result ?? false)
            {
                SlideShow.BackgroundImage = new Uri(dlg.FileName);
            }
        }
        private bool CanChooseBackground() { return SlideShow != null; }

        public ICommand ChooseFloatingImage { get { return Commands.GetOrCreateCommand(() => ChooseFloatingImage, DoChooseFloatingImage, CanChooseFloatingImage); } }
        private void DoChooseFloatingImage()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Filter = Resources.FileFilterImg;
            dlg.Multiselect = false;

            bool? result = dlg.ShowDialog();

            if(result ?? false)
            {
                // Only the URI is stored; CanGotoNext_FromSlides later checks that the file still
                // exists.
                SlideShow.FloatingImage = new Uri(dlg.FileName);
            }
        }
        private bool CanChooseFloatingImage() { return SlideShow != null; }

        public ICommand AddOverlay { get { return Commands.GetOrCreateCommand(() => AddOverlay, DoAddOverlay, CanAddOverlay); } }
        private void DoAddOverlay()
        {
            Overlay selectedOverlay = null;
            // Clears every selected flag by hand and remembers the last selected overlay as the
            // style source.
            foreach(var ov in SlideShow.Overlays)
            {
                if(ov.IsSelected)
                {
                    ov.IsSelected = false;
                    selectedOverlay = ov;
                }
            }

            // The new overlay is created already selected, after the loop above has cleared the
            // others.
            var ovn = new Overlay() { Text = "Text", IsSelected = true };
            if(selectedOverlay != null)
            {
                // Copies style, timing, margin and background from the previous selection; Text
                // stays Text.
                ovn.AniDurationIn = selectedOverlay.AniDurationIn;
                ovn.Font = selectedOverlay.Font;
                ovn.FontSize = selectedOverlay.FontSize;
                ovn.ForeColor = selectedOverlay.ForeColor;
                ovn.KlickURL = selectedOverlay.KlickURL;
                ovn.Margin = selectedOverlay.Margin;
                ovn.BackColor = selectedOverlay.BackColor;
                ovn.DisplayDuration = selectedOverlay.DisplayDuration;
                ovn.HasBackground = selectedOverlay.HasBackground;
            }
            SlideShow.Overlays.Add(ovn);
            SlideShow.SelectedOverlay = ovn;
        }
        private bool CanAddOverlay() { return SlideShow != null; }

        public ICommand DeleteOverlay { get { return Commands.GetOrCreateCommand(() => DeleteOverlay, DoDeleteOverlay, CanDeleteOverlay); } }
        private void DoDeleteOverlay()
        {
            // The neighbour that takes the removed overlay's place is selected, or else the one
            // before it. For [A,B] with B selected, idx is 1, the list becomes [A], 1 > 1 fails,
            // and A at index 0 is picked. The extra count check keeps idx - 1 inside the list.
            var idx = SlideShow.Overlays.IndexOf(SlideShow.SelectedOverlay);
            SlideShow.Overlays.Remove(SlideShow.SelectedOverlay);

            if (SlideShow.Overlays.Count > idx)
                SlideShow.SelectedOverlay = SlideShow.Overlays[idx];
            else if (idx - 1 >= 0 && SlideShow.Overlays.Count > idx - 1)
                SlideShow.SelectedOverlay = SlideShow.Overlays[idx - 1];
            else
                SlideShow.SelectedOverlay = null;
        }
        private bool CanDeleteOverlay() { return SlideShow != null && SlideShow.Overlays != null && SlideShow.SelectedOverlay != null; }


        public ICommand MoveOverlayUp { get { return Commands.GetOrCreateCommand(() => MoveOverlayUp, DoMoveOverlayUp, CanMoveOverlayUp); } }
        private void DoMoveOverlayUp()
        {
            var ov = SlideShow.SelectedOverlay;
            var idx = SlideShow.Overlays.IndexOf(SlideShow.SelectedOverlay);

            // Removes the overlay and reinserts it one place earlier: [A,B,C] with C at index 2
            // becomes [A,C,B].
            SlideShow.Overlays.RemoveAt(idx);
            SlideShow.Overlays.Insert(idx - 1, ov);
            // Reassigned after reinsertion so that the moved overlay is still the selection.
            SlideShow.SelectedOverlay = ov;
        }
        private bool CanMoveOverlayUp() { return SlideShow != null && SlideShow.SelectedOverlay != null && SlideShow.Overlays.IndexOf(SlideShow.SelectedOverlay) > 0; }


        public ICommand MoveOverlayDown { get { return Commands.GetOrCreateCommand(() => MoveOverlayDown, DoMoveOverlayDown, CanMoveOverlayDown); } }
        private void DoMoveOverlayDown()
        {
            var ov = SlideShow.SelectedOverlay;
            var idx = SlideShow.Overlays.IndexOf(SlideShow.SelectedOverlay);

            SlideShow.Overlays.RemoveAt(idx);
            SlideShow.Overlays.Insert(idx+1, ov);
            SlideShow.SelectedOverlay = ov;
        }
        /// <summary>
        /// Example: with three overlays, index 2 is not below 2, so the last one cannot move down.
        /// </summary>
        private bool CanMoveOverlayDown() { return SlideShow != null && SlideShow.Overlays != null && SlideShow.SelectedOverlay != null && SlideShow.Overlays.IndexOf(SlideShow.SelectedOverlay) < SlideShow.Overlays.Count - 1; }
        
        public ICommand GotoCancel { get { return Commands.GetOrCreateCommand(() => GotoCancel, DoGotoCancel, CanGotoCancel); } }
        private void DoGotoCancel()             { if(DoCancelEvent != null) DoCancelEvent(this, new EventArgs()); }
        private bool CanGotoCancel()            { return true; }


        public ICommand GotoNext_FromFormat { get { return Commands.GetOrCreateCommand(() => GotoNext_FromFormat, DoGotoNext_FromFormat, CanGotoNext_FromFormat); } }
        private void DoGotoNext_FromFormat()    { SelectedTabPage = 1; }
        /// <summary>
        /// Leaving page 0 requires only being on it; no format check is made.
        /// </summary>
        private bool CanGotoNext_FromFormat()   { return SelectedTabPage == 0; }

        public ICommand GotoPrev_FromSlides { get { return Commands.GetOrCreateCommand(() => GotoPrev_FromSlides, DoGotoPrev_FromSlides, CanGotoPrev_FromSlides); } }
        private void DoGotoPrev_FromSlides()    { SelectedTabPage = 0; }
        private bool CanGotoPrev_FromSlides()   { return SelectedTabPage == 1; }

        public ICommand GotoNext_FromSlides { get { return Commands.GetOrCreateCommand(() => GotoNext_FromSlides, DoGotoNext_FromSlides, CanGotoNext_FromSlides); } }
        private void DoGotoNext_FromSlides()    { if(DoOk != null) DoOk(this, new EventArgs()); }
        public bool CanGotoNext_FromSlides()
        {
            // OriginalString is the path given to the Uri. The file must exist on disk when the
            // check runs, so a moved or deleted file disables Next.
            var backFileExists = SlideShow.BackgroundImage != null && !string.IsNullOrEmpty(SlideShow.BackgroundImage.OriginalString) && System.IO.File.Exists(SlideShow.BackgroundImage.OriginalString);
            var floatingFileExists = SlideShow.FloatingImage != null && !string.IsNullOrEmpty(SlideShow.FloatingImage.OriginalString) && System.IO.File.Exists(SlideShow.FloatingImage.OriginalString);

            // Example: both files present but no overlay gives false, and so does any check made
            // while on page 0.
            return SelectedTabPage == 1 && backFileExists && floatingFileExists && SlideShow.Overlays.Count > 0;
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
        /// Any page other than 0 is treated as the image and text page.
        /// </summary>
        public bool CanNext { get { if(SelectedTabPage == 0) return CanGotoNext_FromFormat(); else return CanGotoNext_FromSlides(); } }
        public void DoNext()
        {
            // The page and the guard are both checked again, so a disabled step does nothing.
            if (SelectedTabPage == 0 && CanGotoNext_FromFormat())
                DoGotoNext_FromFormat();
            else if (SelectedTabPage == 1 && CanGotoNext_FromSlides())
                DoGotoNext_FromSlides();
        }

        public bool CanPrev { get { if(SelectedTabPage == 0) return false; else return CanGotoPrev_FromSlides(); } }
        public void DoPrev()
        {
            if (SelectedTabPage == 1 && CanGotoPrev_FromSlides())
                DoGotoPrev_FromSlides();
        }

        public bool CanCancel { get { return CanGotoCancel(); } }
        public void DoCancel()
        {
            // CanGotoCancel returns true, so this always raises DoCancelEvent when a handler is
            // attached.
            if (CanCancel)
                DoGotoCancel();
        }

    }
}
