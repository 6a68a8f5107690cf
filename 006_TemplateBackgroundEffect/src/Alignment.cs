/*
 * Holds one alignment choice: a key string and its displayed label.
 */
namespace TemplateBackgroundEffect
{
    public class Alignment
    {
        public string AlignType { get; set; }
        public string DisplayName { get; set; }
    }
}
