/*
 * Holds an immutable pair exposed as a and kf, with value-based equality, hashing and text form.
 */
using System.Diagnostics;

namespace WebAnimator
{
    /// <summary>
    /// The debugger shows the pair as "{ a = …, kf = … }" and hides the backing fields.
    /// </summary>
    [DebuggerDisplay("\\{ a = {a}, kf = {kf} }", Type = "<Anonymous Type>")]
    internal sealed class RegistryStack<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [DebuggerHidden]
        public RegistryStack(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 a => first;

        public T1 kf => second;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            RegistryStack<T0, T1> other = value as RegistryStack<T0, T1>;
            // The "as" cast gives null for any other type, including a pair with different type
            // arguments, so those never compare equal. Each element is compared with its type's
            // default comparer.
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash mixes a fixed seed with each element's hash, so (x, y) and (y, x) usually
            // hash differently.
            return (unchecked(412221618 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Null elements print as empty text, for example "{ a = , kf = 3 }".
            return string.Format(null, "{{ a = {0}, kf = {1} }}", first?.ToString(), second?.ToString());
        }
    }
}
