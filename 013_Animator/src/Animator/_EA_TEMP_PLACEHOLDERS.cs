// TEMPORARY (editor-a): lets the build get past the missing A5Model types while the a5model helper writes them. Deleted before the report.
namespace A5Model.ClipboardClasses
{
    [System.Serializable]
    public class ClipKeyFrame
    {
        public ClipKeyFrame(Animator.Model.KeyFrame k, System.TimeSpan t) { }
        public string PropName { get; set; }
        public Animator.Model.AnimatableProperty Property { get; set; }
        public System.TimeSpan KeyTime { get; set; }
        public void ToKeyFrame(Animator.Model.KeyFrame k, System.TimeSpan t) { }
    }
}
namespace A5Model.Classes
{
    public enum MessageBoxResult { None, OK, Cancel, Yes, No }
    public enum MessageBoxImage { None, Question, Warning }
    public static class MessageBox { public static MessageBoxResult Show(string a, string b, System.Windows.MessageBoxButton c, MessageBoxImage d) { return MessageBoxResult.None; } }
}
