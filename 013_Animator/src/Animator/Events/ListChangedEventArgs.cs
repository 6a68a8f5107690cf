using System;
using System.Collections;

namespace Animator.Events
{
    /// <summary>
    /// Raised by a SelectionService: the items that were added to and removed from the selection.
    /// </summary>
    public class ListChangedEventArgs : EventArgs
    {
        public ListChangedEventArgs(IList addedItems, IList removedItems)
        {
            AddedItems = addedItems ?? new object[0];
            RemovedItems = removedItems ?? new object[0];
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }
}
