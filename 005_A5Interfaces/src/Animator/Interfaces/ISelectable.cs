/*
 * Selection state, plus a read-only flag saying whether selection is allowed.
 */
namespace Animator.Interfaces
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
        bool CanSelect { get; }
    }
}
