using System;
using Animator.Model;

namespace Animator.Events
{
    /// <summary>
    /// Raised by an ElementView when it shows another state of a button (normal, hover, pressed).
    /// </summary>
    public class ButtonStateEventArgs : EventArgs
    {
        public ButtonStateEventArgs(EButton.ButtonStates oldState)
        {
            OldState = oldState;
        }

        /// <summary>
        /// The state the button shows before the change.
        /// </summary>
        public EButton.ButtonStates OldState { get; private set; }
    }
}
