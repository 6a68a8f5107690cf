using System.Windows;
using System.Windows.Controls.Primitives;
using AnimatorWizard.ViewModels;

namespace AnimatorWizard.Controls
{
    /// <summary>
    /// One step of the wizard in the header. It is checked while the wizard shows its Step; a
    /// click does not toggle it, the view model decides the step.
    /// </summary>
    public class WizardStepToggleButton : ToggleButton
    {
        public static readonly DependencyProperty CurrentStepProperty =
            DependencyProperty.Register("CurrentStep", typeof(MainWindowViewModel.MainSteps), typeof(WizardStepToggleButton),
                new PropertyMetadata(MainWindowViewModel.MainSteps.ProjectSelection, OnStepChanged));

        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(MainWindowViewModel.MainSteps), typeof(WizardStepToggleButton),
                new PropertyMetadata(MainWindowViewModel.MainSteps.ProjectSelection, OnStepChanged));

        public WizardStepToggleButton()
        {
            IsChecked = Step == CurrentStep;
        }

        /// <summary>
        /// The step this button stands for.
        /// </summary>
        public MainWindowViewModel.MainSteps Step
        {
            get { return (MainWindowViewModel.MainSteps)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        /// <summary>
        /// The step the wizard shows (bound to MainWindowViewModel.CurrentMainStep).
        /// </summary>
        public MainWindowViewModel.MainSteps CurrentStep
        {
            get { return (MainWindowViewModel.MainSteps)GetValue(CurrentStepProperty); }
            set { SetValue(CurrentStepProperty, value); }
        }

        static void OnStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WizardStepToggleButton button = (WizardStepToggleButton)d;
            button.IsChecked = button.Step == button.CurrentStep;
        }

        protected override void OnToggle()
        {
            // the state follows CurrentStep only
        }
    }
}
