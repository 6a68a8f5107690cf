/*
 * Immutable pair holding TransparentIdentifier and ani with value equality: two instances are
 * equal when both members compare equal under their default comparers, and the hash and text form
 * use the same two members.
 */
using System;

namespace A5Core
{
    internal sealed class BitmapInfo<T0, T1>
    {
        [System.Diagnostics.DebuggerHidden]
        public BitmapInfo(T0 transparentIdentifier, T1 ani)
        {
            TransparentIdentifier = transparentIdentifier;
            this.ani = ani;
        }
        public T0 TransparentIdentifier { get; }
        public T1 ani { get; }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast gives null for a null argument or any other type, including other type
            // arguments, so those cases compare unequal.
            BitmapInfo<T0, T1> that = value as BitmapInfo<T0, T1>;
            return that != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(TransparentIdentifier, that.TransparentIdentifier) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(ani, that.ani);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(875219195 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(TransparentIdentifier))
                * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(ani);
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((IFormatProvider)null, "{{ <>h__TransparentIdentifier0 = {0}, ani = {1} }}", new object[2]
        {
            (TransparentIdentifier != null) ? TransparentIdentifier.ToString() : null,
            (ani != null) ? ani.ToString() : null
        });
    }
}
