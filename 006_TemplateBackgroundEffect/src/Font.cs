/*
 * Holds one font choice: a font key string and its displayed label.
 */
namespace TemplateBackgroundEffect
{
    public class Font
    {
        public string FontType { get; set; }
        public string DisplayName { get; set; }

    }
}
