/*
 * Immutable two-member record over TransparentIdentifier and anim; Equals, GetHashCode and
 * ToString all read the same pair, so changing the member set means changing all three together.
 */
using System;

namespace A5Core
{
    internal sealed class BookmarkInvoker<T0, T1>
    {
        [System.Diagnostics.DebuggerHidden]
        public BookmarkInvoker(T0 transparentIdentifier, T1 anim)
        {
            TransparentIdentifier = transparentIdentifier;
            this.anim = anim;
        }
        public T0 TransparentIdentifier { get; }
        public T1 anim { get; }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            BookmarkInvoker<T0, T1> that = value as BookmarkInvoker<T0, T1>;
            // Members are compared through EqualityComparer<T>.Default, so two null members count
            // as equal instead of throwing.
            return that != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(TransparentIdentifier, that.TransparentIdentifier) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(anim, that.anim);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(-2020489394 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(TransparentIdentifier))
                * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(anim);
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((IFormatProvider)null, "{{ <>h__TransparentIdentifier0 = {0}, anim = {1} }}", new object[2]
        {
            (TransparentIdentifier != null) ? TransparentIdentifier.ToString() : null,
            (anim != null) ? anim.ToString() : null
        });
    }
}
