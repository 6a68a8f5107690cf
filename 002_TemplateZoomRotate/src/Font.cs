/*
 * Holds one font choice: a font name and its display text.
 */
namespace TemplateZoomRotate
{
    public class Font
    {
        public string FontType { get; set; }
        public string DisplayName { get; set; }
    }
}
