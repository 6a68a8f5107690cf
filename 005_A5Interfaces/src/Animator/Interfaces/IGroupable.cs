/*
 * Identifies items by Guid and links each to a parent for grouping.
 */
using System;

namespace Animator.Interfaces
{
    public interface IGroupable
    {
        Guid Id { get; }
        Guid ParentID { get; set; }
        bool IsGroup { get; set; }
    }
}
