/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace WebAnimator
{
    internal class ToolboxDesigner
    {
        public ToolboxDesigner()
        {
        }
    }
}
