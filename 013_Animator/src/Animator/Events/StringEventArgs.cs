using System;

namespace Animator.Events
{
    /// <summary>
    /// Event data that carries a text, e.g. the image path of a background.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(string stringInfo)
        {
            StringInfo = stringInfo;
        }

        public string StringInfo { get; private set; }
    }
}
