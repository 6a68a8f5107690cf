/*
 * Declares an empty class that holds no state.
 */
namespace WebAnimator
{
    class LineInfo
    {
        public LineInfo()
        {
        }
    }
}
