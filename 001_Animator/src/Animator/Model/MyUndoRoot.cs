using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A single shared undo root. Model objects return it from GetUndoRoot, so their changes are
    /// grouped under one root.
    /// </summary>
    public class MyUndoRoot : ISupportsUndo
    {
        private static MyUndoRoot instance;

        private MyUndoRoot()
        {
        }

        public static MyUndoRoot Instance
        {
            get
            {
                if (MyUndoRoot.instance == null)
                    MyUndoRoot.instance = new MyUndoRoot();
                return MyUndoRoot.instance;
            }
        }

        /// <summary>
        /// While true, elements, animations and key frames name no undo root, so their changes are
        /// not recorded: Copy sets it while it makes the copies for the clipboard, which change no
        /// document.
        /// </summary>
        public static bool IsCopying { get; set; }

        public object GetUndoRoot()
        {
            return this;
        }
    }
}
