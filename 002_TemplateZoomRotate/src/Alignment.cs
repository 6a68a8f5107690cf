/*
 * Holds one alignment choice: a key string plus its display text.
 */
namespace TemplateZoomRotate
{
    public class Alignment
    {
        public string AlignType { get; set; }
        public string DisplayName { get; set; }

    }

    
}
