namespace Animator.Controls
{
    /// <summary>
    /// How a click in the timeline acts on the selection.
    /// </summary>
    public enum SelectionModes
    {
        Select
    }
}
