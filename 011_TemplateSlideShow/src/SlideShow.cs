/*
 * View model for the slide-show dialog. It holds the Slides collection and the selected tab, and
 * it offers OK and Cancel commands that only raise DoOk or DoCancelEvent for whoever listens. OK
 * is allowed only while at least one slide exists, and Cancel is always allowed. Prev and Next
 * buttons are always hidden, while the OK and Cancel buttons follow ShowChrome. The methods in the
 * code region let callers trigger the same actions under the same checks.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;
using A5Core;
using A5Model.ViewModel;

namespace TemplateSlideShow
{
    public class SlideShow : ViewModelBase
    {
        public event EventHandler DoCancelEvent;
        public event EventHandler DoOk;

        public SlideShow()
        {
            Slides = new ObservableCollection<Slide>();

        }

        public ObservableCollection<Slide> Slides { get { return slides; } set { if (slides == value) return; slides = value; FirePropertyChanged("Slides"); } }
        ObservableCollection<Slide> slides = null;
        public int SelectedTabPage { get { return selectedTabPage; } set { if (selectedTabPage == value) return; selectedTabPage = value; FirePropertyChanged("SelectedTabPage"); } }
        private int selectedTabPage = 0;


        #region  commands
        /// <summary>
        /// Execution goes to DoGotoOk and enablement to CanGotoOk, so an empty show cannot be
        /// confirmed.
        /// </summary>
        public ICommand GotoOk { get { return Commands.GetOrCreateCommand(() => GotoOk, DoGotoOk, CanGotoOk); } }
        private void DoGotoOk() { if (DoOk != null) DoOk(this, new EventArgs()); }
        /// <summary>
        /// Slides must not be null here, since Count is read directly.
        /// </summary>
        public bool CanGotoOk() { return Slides.Count > 0; }
        public ICommand GotoCancel { get { return Commands.GetOrCreateCommand(() => GotoCancel, DoGotoCancel, CanGotoCancel); } }
        private void DoGotoCancel() { if (DoCancelEvent != null) DoCancelEvent(this, new EventArgs()); }
        private bool CanGotoCancel() { return true; }
        #endregion

        #region chrome
        public bool ShowButtonPrev { get { return false; } }
        public bool ShowButtonNext { get { return false; } }
        public bool ShowButtonOk { get { return ShowChrome; } }
        public bool ShowButtonCancel { get { return ShowChrome; } }
        #endregion

        #region C# code
        public bool CanCancel { get { return CanGotoCancel(); } }
        public bool CanNext { get { return CanGotoOk(); } }
        public bool CanPrev { get { return false; } }
        /// <summary>
        /// Unlike the other setters, this one raises ShowChrome even when the value is unchanged.
        /// </summary>
        public bool ShowChrome { get { return showChrome; } set { showChrome = value; FirePropertyChanged("ShowChrome"); } }
        private bool showChrome = true;

        public void DoCancel() { if (CanCancel) DoGotoCancel(); }
        /// <summary>
        /// Next is mapped to the OK action and guarded by the same non-empty check.
        /// </summary>
        public void DoNext() { if (CanGotoOk()) DoGotoOk(); }
        /// <summary>
        /// Intentionally empty, matching CanPrev always being false.
        /// </summary>
        public void DoPrev() { }
        #endregion

    }
}
