/*
 * A side bar that splits its grid between two star-sized rows, switching which one fills the space
 * when a group box is clicked, and passes focus queries through to its child controls lac and elc.
 * Clicking the library box shrinks both rows. On load, the Editor, Player and WebAnimator variants
 * hide the library box and pin the second row at zero pixels.
 */
namespace Animator.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public partial class SideBarControl : UserControl {
        public SideBarControl() {
            this.InitializeComponent();
        }

        /// <summary>
        /// The live section is expanded before delegating, so the animations that get opened are on
        /// screen.
        /// </summary>
        public void OpenUserLiveAnimations() {
            this.ExpandLiveSection();
            this.lac.OpenUserLiveAnimations();
        }

        public LiveAnimationListControl FocusedSetControl {
            get { return lac.FocusedSetControl; }
        }

        public Animator.Model.LiveAnimationSet FocusedSet {
            get { return this.lac.FocusedSet; }
        }

        public Animator.Model.EffectDescription FocusedEffectDescription
        {
            get { return this.elc.FocusedEffectDescription; }
        }

        private void GroupBoxLive_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ExpandLiveSection();
        }
        private void ExpandLiveSection()
        {
            // Star weights 1 and 0 give the first row all the leftover height and the second none.
            this.grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            this.grid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
        }
        private void GroupBoxFx_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.grid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Star);
            this.grid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
        }
        private void GroupBoxLib_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // With both weights at zero, neither row takes any leftover height.
            this.grid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Star);
            this.grid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Licensing.Instance.ProgramVariant == Classes.Constants.ProgramVariants.Editor || Licensing.Instance.ProgramVariant == Classes.Constants.ProgramVariants.Player || Licensing.Instance.ProgramVariant == Classes.Constants.ProgramVariants.WebAnimator)
            {
                this.GroupBoxLib.Visibility = Visibility.Collapsed;
                // MinHeight is cleared first; a nonzero minimum would keep the row open despite
                // the zero-pixel height.
                this.grid.RowDefinitions[1].MinHeight = 0;
                this.grid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
            }
        }
    }
}
