using System;
using Animator.Model;

namespace Animator.Events
{
    /// <summary>
    /// Raised by an ElementView when it shows another state of a button (normal, hover, pressed).
    /// </summary>
    public class ButtonStateEventArgs : EventArgs
    {
        public ButtonStateEventArgs(EButton.ButtonStates oldState, EButton.ButtonStates newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public EButton.ButtonStates OldState { get; private set; }
        public EButton.ButtonStates NewState { get; private set; }
    }
}
