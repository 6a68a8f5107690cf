/*
 * Two edit-mode contracts; the text variant also raises an event when edit mode is requested.
 */
using System;

namespace Animator.Interfaces
{
    public interface IEditable
    {
        bool IsInEditMode { 
            get; 
            set; 
        }
    }

    public interface IEditableText
    {
        bool IsInEditMode { 
            get; 
            set; 
        }
        event EventHandler EditModeRequested;
    }
}
