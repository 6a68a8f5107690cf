/*
 * Paints gray line numbers over a JavaScriptEditor, one per top-level block of its document, at
 * the top of each block's first character. It repaints whenever the text changes or the editor
 * scrolls, and it is excluded from hit testing so the mouse reaches the editor beneath.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Animator.Controls
{
    /// <summary>
    /// Draws the line numbers of a JavaScriptEditor in its left padding, one per paragraph at the
    /// paragraph's own position.
    /// </summary>
    public class JavaScriptLineNumberAdorner : Adorner
    {
        private readonly JavaScriptEditor editor;

        public JavaScriptLineNumberAdorner(JavaScriptEditor editor) : base(editor)
        {
            this.editor = editor;
            IsHitTestVisible = false;
            editor.TextChanged += (s, e) => InvalidateVisual();
            // Scroll changes bubble up from the editor's inner ScrollViewer as a routed event;
            // block positions move with them, so the numbers are redrawn.
            editor.AddHandler(System.Windows.Controls.ScrollViewer.ScrollChangedEvent, new RoutedEventHandler((s, e) => InvalidateVisual()));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Typeface typeface = new Typeface(editor.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            // Numbering goes by block, not by wrapped line, and the counter also advances for
            // blocks skipped off screen, so the third block is numbered 3 wherever the view is
            // scrolled.
            int number = 1;
            foreach (Block block in editor.Document.Blocks)
            {
                Rect rect = block.ContentStart.GetCharacterRect(LogicalDirection.Forward);
                // An empty rect means the block has no layout position; only blocks overlapping
                // the editor's visible height are drawn.
                if (!rect.IsEmpty && rect.Bottom >= 0 && rect.Top <= editor.ActualHeight)
                {
                    FormattedText text = new FormattedText(number.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        typeface, editor.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    drawingContext.DrawText(text, new Point(2, rect.Top));
                }
                number++;
            }
        }
    }
}
