namespace Animator.Windows.Step8
{
    /// <summary>
    /// The context at the caret that SimpleContextFactory creates for a completion request.
    /// </summary>
    public class SimpleContext
    {
    }
}
