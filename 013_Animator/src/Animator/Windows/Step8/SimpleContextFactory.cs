namespace Animator.Windows.Step8
{
    using ActiproSoftware.Text;

    /// <summary>
    /// Language service that gives the completion provider the context at an offset.
    /// </summary>
    public class SimpleContextFactory
    {
        public SimpleContext CreateContext(TextSnapshotOffset snapshotOffset, bool forParameterInfo)
        {
            return new SimpleContext();
        }
    }
}
