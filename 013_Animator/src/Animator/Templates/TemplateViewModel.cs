using A5Interfaces;

namespace Animator.Templates
{
    /// <summary>
    /// A template as the template chooser lists it.
    /// </summary>
    public class TemplateViewModel
    {
        public TemplateViewModel(ITemplate template)
        {
            this.Template = template;
        }

        public ITemplate Template { get; }

        public override string ToString()
        {
            return this.Template.DisplayName;
        }
    }
}
