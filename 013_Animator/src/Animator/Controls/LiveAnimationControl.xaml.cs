/*
 * Hosts two LiveAnimationListControl instances, one under tabDefault and ctrlTemplateLive
 * elsewhere. It exposes each one's collection, and also the list and selected set that belong to
 * the selected tab. Callers can select tabType through OpenUserLiveAnimations. For three listed
 * program variants, tabType is collapsed when ctrlTemplateLive loads.
 */
using Animator.Classes;
using Animator.Model;
using System.Windows;
using System.Windows.Controls;

namespace Animator.Controls
{
    public partial class LiveAnimationControl : UserControl
    {
        public LiveAnimationControl()
        {
            InitializeComponent();
        }

        public void OpenUserLiveAnimations()
        {
            tabType.IsSelected = true;
        }

        public LiveAnimationListControl FocusedSetControl
        {
            get
            {
                // Any selection other than tabDefault resolves to ctrlTemplateLive. So the control
                // returned is never null, though its FocusedSet is null when nothing in it is
                // selected.
                if (tabDefault.IsSelected) return ctrlTemplateLiveDefault;
                return ctrlTemplateLive;
            }
        }

        public LiveAnimationSet FocusedSet
        {
            get
            {
                if (tabDefault.IsSelected) return ctrlTemplateLiveDefault.FocusedSet;
                return ctrlTemplateLive.FocusedSet;
            }
        }

        public LiveAnimationSetCollection LiveUserCollection
        {
            get { return ctrlTemplateLive.Collection; }
            set { ctrlTemplateLive.Collection = value; }
        }

        public LiveAnimationSetCollection LiveDefaultCollection
        {
            get { return ctrlTemplateLiveDefault.Collection; }
            set { ctrlTemplateLiveDefault.Collection = value; }
        }

        private void ctrlTemplateLive_Loaded(object sender, RoutedEventArgs e)
        {
            // The variant is read from the Licensing singleton at load time, not in the
            // constructor.
            if (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.ProMSI
                || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.ProMSIMailPayPal
                || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.ProSchuleDradatra)
            {
                tabType.Visibility = Visibility.Collapsed;
            }
        }
    }
}
