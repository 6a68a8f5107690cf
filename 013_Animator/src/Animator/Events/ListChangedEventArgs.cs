using System;

namespace Animator.Events
{
    /// <summary>
    /// Raised by a SelectionService when its selection changed.
    /// </summary>
    public class ListChangedEventArgs : EventArgs
    {
    }
}
