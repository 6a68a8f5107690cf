/*
 * A wizard window and its view model let the user pick a format on page 0 and then edit a slide
 * show's slides and text overlays on page 1. The window gets its view model through ViewModel,
 * which sets DataContext and listens to the model's DoOk and DoCancelEvent; those handlers set
 * Result and close the window. Slide and overlay edits run through ICommand properties, each built
 * from an action and a can-execute test that act on SlideShow.SelectedSlide and its
 * SelectedOverlay. SelectedTabPage is the shared navigation state, and CanNext/DoNext,
 * CanPrev/DoPrev and CanCancel/DoCancel dispatch to the page-specific commands.
 */
using A5Model.Fenster;
using A5Model.ViewModel;
using Animator;
using Animator.Classes;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls.Primitives;

namespace TemplateTransText
{
    /// <summary>
    /// Interaction logic for WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : BaseWindow
    {
        #region "Constructors"

        /// <summary>
        /// Wires the format chooser's double-click so that choosing a format also advances the
        /// wizard.
        /// </summary>
        public WizardWindow()
        {
            InitializeComponent();
            formatChooser.FormatDoubleClicked += new EventHandler(formatChooser_FormatDoubleClicked);
        }

        void formatChooser_FormatDoubleClicked(object sender, EventArgs e)
        {
            // Runs the same step as the page 0 Next command, moving SelectedTabPage from 0 to 1;
            // null is passed because the command takes no parameter.
            ViewModel.GotoNext_FromFormat.Execute(null);
        }

        #endregion

        #region "Data Properties"

        /// <summary>
        /// Reads DataContext with an "as" cast, so the getter yields null when DataContext holds
        /// anything other than a WizardWindowViewModel. The setter attaches the OK and cancel
        /// handlers only for a non-null model.
        /// </summary>
        public WizardWindowViewModel ViewModel
        {
            get
            {
                return DataContext as WizardWindowViewModel;
            }
            set
            {
                DataContext = value;
                if (value != null)
                {
                    value.DoOk += new EventHandler(value_DoOk);
                    value.DoCancelEvent += new EventHandler(value_DoCancel);
                }
            }
        }

        /// <summary>
        /// Raised by the view model's cancel command; marks the window's Result as Cancel before
        /// closing.
        /// </summary>
        void value_DoCancel(object sender, EventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }

        /// <summary>
        /// Closes with an OK result only while ShowChrome is true; when it is false the OK event
        /// leaves this window open.
        /// </summary>
        void value_DoOk(object sender, EventArgs e)
        {
            if (ViewModel.ShowChrome)
            {
                Result = MessageBoxResult.OK;
                Close();
            }
        }

        #endregion

    
        /// <summary>
        /// Holds the picker reported by the latest PickerOpened event, so that a mouse press
        /// elsewhere in the window can close it.
        /// </summary>
        Xceed.Wpf.Toolkit.ColorPicker lastOpenedColorPicker = null;

        private void ColorPicker_PickerClosed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Preview events arrive before the clicked element handles the press.
        /// WpfHelper.TryFindParent walks up from the original source, and only a press inside a
        /// WizardWindow closes a picker that is still open.
        /// </summary>
        private void wizardWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var wiz = WpfHelper.TryFindParent<WizardWindow>((DependencyObject)e.OriginalSource);
            if (wiz != null)
            {
                if (lastOpenedColorPicker != null && lastOpenedColorPicker.IsOpen)
                    lastOpenedColorPicker.IsOpen = false;
            }
        }

        private void ColorPicker_PickerOpened(object sender, EventArgs e)
        {
            // An "as" cast, so a sender that is not a ColorPicker clears the tracked picker to
            // null.
            lastOpenedColorPicker = sender as Xceed.Wpf.Toolkit.ColorPicker;
        }
    }

    /// <summary>
    /// Holds the wizard state: the format chooser model, the slide show being edited, the current
    /// page and the commands that edit and navigate them.
    /// </summary>
    public class WizardWindowViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Always starts with a fresh FormatChooserViewModel and an empty SlideShow. Sample content
        /// is added only at design time.
        /// </summary>
        public WizardWindowViewModel()
        {
            FormatChooserViewModel = new FormatChooserViewModel();
            SlideShow = new SlideShow();

            // The default value of IsInDesignModeProperty on DependencyObject is true only inside
            // a XAML designer, so at run time this block is skipped and the slide show stays
            // empty.
            if ((bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                Slide slide = new Slide();
                slide.SourceFileName = new Uri(@"C:\Users\Designer\Pictures\se_300.png");
                slide.Transition = "StackSlide";
                SlideShow.Slides.Add(slide);

                Overlay overlay = new Overlay();
                overlay.Text = "Schokoladen-Seminare buchen";
                overlay.BackColor = "#ff5438E3";
                overlay.ForeColor = "ff000000";
                overlay.IsSelected = true;
                overlay.Alignment = "RightBottom";
                overlay.FontSize = 15;
                overlay.Font = "Arial";
                overlay.AniDurationIn = 1;
                slide.Overlays.Add(overlay);

                // Makes the first sample slide the selected one; the second sample slide below is
                // added without being selected.
                SlideShow.SelectedSlide = slide;

                slide = new Slide();
                slide.SourceFileName = new Uri(@"C:\Users\Designer\Pictures\party_people.jpg");
                slide.Transition = "StripesHorz";
                SlideShow.Slides.Add(slide);

                overlay = new Overlay();
                overlay.Text = "Ich bin eine Wurst";
                overlay.BackColor = "#ff5438E3";
                overlay.ForeColor = "ff000000";
                overlay.IsSelected = true;
                overlay.Alignment = "RightBottom";
                overlay.FontSize = 28;
                overlay.Font = "Arial";
                overlay.AniDurationIn = 1;
                slide.Overlays.Add(overlay);

                overlay = new Overlay();
                overlay.Text = "Kauf mich...";
                overlay.BackColor = "#ff5400E3";
                overlay.ForeColor = "ff000000";
                overlay.Alignment = "RightBottom";
                overlay.FontSize = 32;
                overlay.Font = "Arial";
                overlay.AniDurationIn = 1;
                slide.Overlays.Add(overlay);

                overlay = new Overlay();
                overlay.Text = "...sonst knallt's!";
                overlay.BackColor = "#ffffffff";
                overlay.ForeColor = "ff000000";
                overlay.Alignment = "RightBottom";
                overlay.FontSize = 36;
                overlay.Font = "Arial";
                overlay.AniDurationIn = 1;
                slide.Overlays.Add(overlay);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// DoOk is raised by DoGotoNext_FromSlides and DoCancelEvent by DoGotoCancel; the window
        /// subscribes to both when it is given this model.
        /// </summary>
        public event EventHandler DoOk;
        public event EventHandler DoCancelEvent;

        #endregion

        #region "Data Properties"

        public FormatChooserViewModel FormatChooserViewModel { get; set; }

        public SlideShow SlideShow { get; set; }

        /// <summary>
        /// Page index: 0 is the format page and 1 is the slides page. Any other value disables
        /// every page-specific Next and Prev command.
        /// </summary>
        int selectedTabPage;

        public int SelectedTabPage
        {
            get { return selectedTabPage; }
            set
            {
                // Skips the change notification when the page is unchanged.
                if (selectedTabPage == value) return;
                selectedTabPage = value;
                FirePropertyChanged("SelectedTabPage");
            }
        }
        #endregion

        #region "Calculated Properties"

        

        /// <summary>
        /// Each command property passes Commands.GetOrCreateCommand a lambda naming the property
        /// itself, the action to run and the can-execute test.
        /// </summary>
        public ICommand AddSlide { get { return Commands.GetOrCreateCommand(() => AddSlide, () => DoAddSlide(), () => CanAddSlide()); } }
        /// <summary>
        /// Adds one slide per file chosen in a multi-select dialog, each with the "Slide"
        /// transition and a display duration of 10. A cancelled dialog adds nothing. ShowDialog
        /// returns a nullable bool, hence the comparison with true.
        /// </summary>
        private void DoAddSlide()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Properties.Resources.FileFilterImg;
            dlg.Multiselect = true;
            var r = dlg.ShowDialog();
            if (r == true)
            {
                foreach (string s in dlg.FileNames)
                {
                    Slide sli = new Slide();
                    // Clears IsSelected on every slide for each new file, so only the newest slide
                    // stays flagged. Choosing three files therefore leaves the third one as both
                    // flagged and SelectedSlide.
                    foreach (var item in SlideShow.Slides)
                    {
                        item.IsSelected = false;
                    }
                    sli.IsSelected = true;
                    sli.Transition = "Slide";
                    sli.DisplayDuration = 10;
                    sli.SourceFileName = new Uri(s);
                    SlideShow.Slides.Add(sli);
                    SlideShow.SelectedSlide = sli;
                }
            }
        }
        private bool CanAddSlide()
        {
            return SlideShow != null && SlideShow.Slides != null;
        }

        public ICommand DeleteSlide { get { return Commands.GetOrCreateCommand(() => DeleteSlide, () => DoDeleteSlide(), () => CanDeleteSlide()); } }
        /// <summary>
        /// The index is taken before removal so that a neighbour can be selected afterwards.
        /// Example with A, B, C: deleting B (index 1) leaves count 2 &gt; 1, so C is selected;
        /// deleting C (index 2) fails the first test and selects B at index 1; deleting the only
        /// slide leaves nothing to select, so the selection becomes null.
        /// </summary>
        private void DoDeleteSlide()
        {
            int m_index = SlideShow.Slides.IndexOf(SlideShow.SelectedSlide);
            SlideShow.Slides.Remove(SlideShow.SelectedSlide);

            if (SlideShow.Slides.Count > m_index)
                SlideShow.SelectedSlide = SlideShow.Slides[m_index];
            else if (m_index - 1 >= 0 && SlideShow.Slides.Count > m_index - 1)
                SlideShow.SelectedSlide = SlideShow.Slides[m_index - 1];
            else
                SlideShow.SelectedSlide = null;
        }
        /// <summary>
        /// Needs a selected slide, because DoDeleteSlide removes SlideShow.SelectedSlide and works
        /// from its index.
        /// </summary>
        private bool CanDeleteSlide()
        {
            bool ret = SlideShow != null && SlideShow.Slides != null && SlideShow.Slides.Count > 0 && SlideShow.SelectedSlide != null;
            return ret;
        }

        public ICommand MoveSlideUp { get { return Commands.GetOrCreateCommand(() => MoveSlideUp, () => DoMoveSlideUp(), () => CanMoveSlideUp()); } }
        /// <summary>
        /// Removes the slide and reinserts it one place earlier, then sets it as SelectedSlide
        /// again. Example: in A, B, C with C selected, removing index 2 leaves A, B, and inserting
        /// at 1 gives A, C, B.
        /// </summary>
        private void DoMoveSlideUp()
        {
            Slide sel = SlideShow.SelectedSlide;
            int m_index = SlideShow.Slides.IndexOf(SlideShow.SelectedSlide);
            SlideShow.Slides.RemoveAt(m_index);
            SlideShow.Slides.Insert(m_index - 1, sel);
            SlideShow.SelectedSlide = sel;
        }
        /// <summary>
        /// An index above 0 keeps index - 1 valid in DoMoveSlideUp; a selected slide that is not in
        /// the list has index -1 and fails this test.
        /// </summary>
        private bool CanMoveSlideUp()
        {
            bool ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null && SlideShow.Slides.IndexOf(SlideShow.SelectedSlide) > 0;
            return ret;
        }

        public ICommand MoveSlideDown { get { return Commands.GetOrCreateCommand(() => MoveSlideDown, () => DoMoveSlideDown(), () => CanMoveSlideDown()); } }
        /// <summary>
        /// Mirror of DoMoveSlideUp. Example: in A, B, C with A selected, removing index 0 leaves B,
        /// C, and inserting at 1 gives B, A, C.
        /// </summary>
        private void DoMoveSlideDown()
        {
            Slide sel = SlideShow.SelectedSlide;
            int m_index = SlideShow.Slides.IndexOf(SlideShow.SelectedSlide);
            SlideShow.Slides.RemoveAt(m_index);
            SlideShow.Slides.Insert(m_index + 1, sel);
            SlideShow.SelectedSlide = sel;
        }
        /// <summary>
        /// Requires the selected slide to come before the last one, so index + 1 still fits in the
        /// shortened list after RemoveAt.
        /// </summary>
        private bool CanMoveSlideDown()
        {
            bool ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null && SlideShow.Slides.IndexOf(SlideShow.SelectedSlide) < SlideShow.Slides.Count - 1;
            return ret;
        }

        public ICommand AddOverlay { get { return Commands.GetOrCreateCommand(() => AddOverlay, () => DoAddOverlay(), () => CanAddOverlay()); } }
        /// <summary>
        /// Deselects every selected overlay on the current slide and remembers the last one in list
        /// order as a style source. The new overlay copies that overlay's timing, font, colours,
        /// link, alignment and fade-in, but not its text. Without a source it keeps the defaults
        /// "Text" and "LeftTop". The new overlay is appended at the end and selected.
        /// </summary>
        private void DoAddOverlay()
        {
            Overlay sourceOverlay = null;
            foreach (var item in SlideShow.SelectedSlide.Overlays)
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                    sourceOverlay = item;
                }
            }

            Overlay ov = new Overlay();
            ov.Text = "Text";
            ov.IsSelected = true;
            ov.Alignment = "LeftTop";
            if (sourceOverlay != null)
            {
                ov.AniDurationIn = sourceOverlay.AniDurationIn;
                ov.Font = sourceOverlay.Font;
                ov.FontSize = sourceOverlay.FontSize;
                ov.ForeColor = sourceOverlay.ForeColor;
                ov.KlickURL = sourceOverlay.KlickURL;
                ov.BackColor = sourceOverlay.BackColor;
                // Overrides the "LeftTop" default set above whenever a source overlay exists.
                ov.Alignment = sourceOverlay.Alignment;
                ov.FadeIn = sourceOverlay.FadeIn;
            }
            SlideShow.SelectedSlide.Overlays.Add(ov);
            SlideShow.SelectedSlide.SelectedOverlay = ov;
        }
        private bool CanAddOverlay()
        {
            return SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null;
        }

        public ICommand DeleteOverlay { get { return Commands.GetOrCreateCommand(() => DeleteOverlay, () => DoDeleteOverlay(), () => CanDeleteOverlay()); } }
        /// <summary>
        /// Removes the selected overlay from the selected slide, taking its index first so that a
        /// neighbouring overlay can be chosen the same way as in DoDeleteSlide.
        /// </summary>
        private void DoDeleteOverlay()
        {
            int m_index = SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay);
            SlideShow.SelectedSlide.Overlays.Remove(SlideShow.SelectedSlide.SelectedOverlay);

            // Same rule as for slides: when the last overlay is removed the selection is cleared.
            if (SlideShow.SelectedSlide.Overlays.Count > m_index)
                SlideShow.SelectedSlide.SelectedOverlay = SlideShow.SelectedSlide.Overlays[m_index];
            else if (m_index - 1 >= 0 && SlideShow.SelectedSlide.Overlays.Count > m_index - 1)
                SlideShow.SelectedSlide.SelectedOverlay = SlideShow.SelectedSlide.Overlays[m_index - 1];
            else
                SlideShow.SelectedSlide.SelectedOverlay = null;
        }
        /// <summary>
        /// Needs both a selected slide and a selected overlay, since DoDeleteOverlay reads
        /// SelectedSlide.SelectedOverlay directly.
        /// </summary>
        private bool CanDeleteOverlay()
        {
            bool ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null && SlideShow.SelectedSlide.SelectedOverlay != null;
            return ret;
        }
        
        public ICommand NavPrevSlide { get { return Commands.GetOrCreateCommand(() => NavPrevSlide, () => DoNavPrevSlide(), () => CanNavPrevSlide()); } }
        /// <summary>
        /// Changes only the selection, not the order. It relies on CanNavPrevSlide having checked
        /// that the index is above 0.
        /// </summary>
        private void DoNavPrevSlide()
        {
            int m_index = SlideShow.Slides.IndexOf(SlideShow.SelectedSlide);
           
            SlideShow.SelectedSlide = SlideShow.Slides[m_index - 1];
        }
        private bool CanNavPrevSlide()
        {
            bool ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null && SlideShow.Slides.IndexOf(SlideShow.SelectedSlide) > 0;
            return ret;
        }

        public ICommand NavNextSlide { get { return Commands.GetOrCreateCommand(() => NavNextSlide, () => DoNavNextSlide(), () => CanNavNextSlide()); } }
        /// <summary>
        /// Relies on CanNavNextSlide having checked that the selected slide is not the last one, so
        /// index + 1 is in range.
        /// </summary>
        private void DoNavNextSlide()
        {
            int m_index = SlideShow.Slides.IndexOf(SlideShow.SelectedSlide);

            SlideShow.SelectedSlide = SlideShow.Slides[m_index + 1];
        }
        private bool CanNavNextSlide()
        {
            bool ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null && SlideShow.Slides.IndexOf(SlideShow.SelectedSlide) < SlideShow.Slides.Count - 1;
            return ret;
        }

        public ICommand MoveOverlayUp { get { return Commands.GetOrCreateCommand(() => MoveOverlayUp, () => DoMoveOverlayUp(), () => CanMoveOverlayUp()); } }
        /// <summary>
        /// Same remove-and-reinsert step as DoMoveSlideUp, applied to the overlay order of the
        /// selected slide.
        /// </summary>
        private void DoMoveOverlayUp()
        {
            Overlay sel = SlideShow.SelectedSlide.SelectedOverlay;
            int m_index = SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay);
            SlideShow.SelectedSlide.Overlays.RemoveAt(m_index);
            SlideShow.SelectedSlide.Overlays.Insert(m_index - 1, sel);
            SlideShow.SelectedSlide.SelectedOverlay = sel;
        }
        /// <summary>
        /// Unlike the slide tests, this one also checks that the slide's Overlays list is non-null
        /// before asking for the index.
        /// </summary>
        private bool CanMoveOverlayUp()
        {
            bool ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null && SlideShow.SelectedSlide.Overlays != null && SlideShow.SelectedSlide.SelectedOverlay != null && SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay) > 0;
            return ret;
        }

        public ICommand MoveOverlayDown { get { return Commands.GetOrCreateCommand(() => MoveOverlayDown, () => DoMoveOverlayDown(), () => CanMoveOverlayDown()); } }
        /// <summary>
        /// Same remove-and-reinsert step as DoMoveSlideDown, applied to the overlays of the
        /// selected slide.
        /// </summary>
        private void DoMoveOverlayDown()
        {
            Overlay sel = SlideShow.SelectedSlide.SelectedOverlay;
            int m_index = SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay);
            SlideShow.SelectedSlide.Overlays.RemoveAt(m_index);
            SlideShow.SelectedSlide.Overlays.Insert(m_index + 1, sel);
            SlideShow.SelectedSlide.SelectedOverlay = sel;
        }
        private bool CanMoveOverlayDown()
        {
            // Requires the selected overlay to come before the last one, so index + 1 is still a
            // valid insert position after RemoveAt.
            bool ret = SlideShow != null && SlideShow.Slides != null && SlideShow.SelectedSlide != null && SlideShow.SelectedSlide.Overlays != null && SlideShow.SelectedSlide.SelectedOverlay != null && SlideShow.SelectedSlide.Overlays.IndexOf(SlideShow.SelectedSlide.SelectedOverlay) < SlideShow.SelectedSlide.Overlays.Count - 1;
            return ret;
        }

        /// <summary>
        /// Cancel is always enabled. Raising DoCancelEvent makes the window set a Cancel result and
        /// close.
        /// </summary>
        public ICommand GotoCancel { get { return Commands.GetOrCreateCommand(() => GotoCancel, () => DoGotoCancel(), () => CanGotoCancel()); } }
        private void DoGotoCancel()
        {
            if (DoCancelEvent != null)
                DoCancelEvent(this, new EventArgs());
        }
        private bool CanGotoCancel()
        {
            return true;
        }

        public ICommand GotoNext_FromFormat { get { return Commands.GetOrCreateCommand(() => GotoNext_FromFormat, () => DoGotoNext_FromFormat(), () => CanGotoNext_FromFormat()); } }
        /// <summary>
        /// Moves from the format page to the slides page; it is enabled only while page 0 is
        /// showing.
        /// </summary>
        private void DoGotoNext_FromFormat()
        {
            this.SelectedTabPage = 1;
        }
        private bool CanGotoNext_FromFormat()
        {
            bool ret = this.SelectedTabPage == 0;
            return ret;
        }

        public ICommand GotoPrev_FromSlides { get { return Commands.GetOrCreateCommand(() => GotoPrev_FromSlides, () => DoGotoPrev_FromSlides(), () => CanGotoPrev_FromSlides()); } }
        /// <summary>
        /// Returns to the format page; it is enabled only while page 1 is showing.
        /// </summary>
        private void DoGotoPrev_FromSlides()
        {
            this.SelectedTabPage = 0;
        }
        private bool CanGotoPrev_FromSlides()
        {
            bool ret = this.SelectedTabPage == 1;
            return ret;
        }

        public ICommand GotoNext_FromSlides { get { return Commands.GetOrCreateCommand(() => GotoNext_FromSlides, () => DoGotoNext_FromSlides(), () => CanGotoNext_FromSlides()); } }
        /// <summary>
        /// Finishing the wizard only raises DoOk; whether the window closes depends on ShowChrome
        /// in the window's handler.
        /// </summary>
        private void DoGotoNext_FromSlides()
        {
            if (DoOk != null)
                DoOk(this, new EventArgs());
        }
        /// <summary>
        /// Finishing needs page 1 and at least one slide, so an empty slide show cannot be
        /// confirmed.
        /// </summary>
        public bool CanGotoNext_FromSlides()
        {
            bool ret = this.SelectedTabPage == 1 && SlideShow.Slides != null && SlideShow.Slides.Count > 0;
            return ret;
        }

        #endregion

        #region "Calculated Properties - Wizard"

        /// <summary>
        /// Starts as true, so by default an OK from the slides page closes the window. The setter
        /// notifies on every assignment, even when the value is unchanged.
        /// </summary>
        bool showChrome = true;
        public bool ShowChrome
        {
            get { return showChrome; }
            set { showChrome = value; FirePropertyChanged("ShowChrome"); }
        }
        
        /// <summary>
        /// Page 0 uses the format test, and every other page uses the slides test, which is false
        /// unless the page is 1.
        /// </summary>
        public bool CanNext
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
        /// Checks the page and the matching can-execute test again before acting, so calling it
        /// while Next is disabled does nothing.
        /// </summary>
        public void DoNext()
        {
            if (SelectedTabPage == 0 && CanGotoNext_FromFormat())
                DoGotoNext_FromFormat();
            else if (SelectedTabPage == 1 && CanGotoNext_FromSlides())
                DoGotoNext_FromSlides();
        }

        /// <summary>
        /// Always false on page 0, because there is no page before the format page.
        /// </summary>
        public bool CanPrev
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
        /// Acts only on page 1, returning the wizard to page 0.
        /// </summary>
        public void DoPrev()
        {
            if (SelectedTabPage == 1 && CanGotoPrev_FromSlides())
                DoGotoPrev_FromSlides();
        }

        /// <summary>
        /// Mirrors the cancel command's test, which is always true.
        /// </summary>
        public bool CanCancel
        {
            get
            {
                return CanGotoCancel();
            }
        }
        /// <summary>
        /// Goes through CanCancel for symmetry with DoNext and DoPrev; it ends in the window
        /// closing with a Cancel result.
        /// </summary>
        public void DoCancel()
        {
            if (CanCancel)
                DoGotoCancel();
        }
        #endregion
    }
}
