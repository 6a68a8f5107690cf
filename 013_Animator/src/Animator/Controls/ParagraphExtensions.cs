using System.Windows.Documents;

namespace Animator.Controls
{
    /// <summary>
    /// Plain text of a paragraph, all of it or the part before or after a position in it.
    /// </summary>
    public static class ParagraphExtensions
    {
        public static string GetText(this Paragraph paragraph)
        {
            return new TextRange(paragraph.ContentStart, paragraph.ContentEnd).Text;
        }

        public static string GetTextBefore(this Paragraph paragraph, TextPointer position)
        {
            return new TextRange(paragraph.ContentStart, position).Text;
        }

        public static string GetTextAfter(this Paragraph paragraph, TextPointer position)
        {
            return new TextRange(position, paragraph.ContentEnd).Text;
        }
    }
}
