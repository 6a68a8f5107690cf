namespace TemplatePreviewSlider
{
    /// <summary>
    /// Saves and loads the wizard settings in the same JSON form as the TransText template, whose
    /// format, slide and overlay classes this template uses; TypeName names this template.
    /// </summary>
    public class DiskModel : TemplateTransText.DiskModel
    {
        public void Save(string filename, WizardWindowViewModel vm)
        {
            Save(filename, vm.FormatChooserViewModel, vm.SlideShow);
        }

        public void Load(string json, WizardWindowViewModel vm)
        {
            Load(json, vm.FormatChooserViewModel, vm.SlideShow);
        }
    }
}
