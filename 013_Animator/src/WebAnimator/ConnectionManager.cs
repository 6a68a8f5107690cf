/*
 * Holds an immutable pair of values of generic types T and C, exposed read-only through properties
 * a and kf. It gives the pair value semantics: equality, hashing and text output are all derived
 * from both components, using their default comparers.
 */
using System;
using System.Collections.Generic;

namespace WebAnimator
{
    sealed class ConnectionManager<T,C>
    {
        private readonly T currentFilter;
        private readonly C childVersion;
        public ConnectionManager(T currentFilter, C childVersion)
        {
            this.currentFilter = currentFilter;
            this.childVersion = childVersion;
        }
        public T a
        {
            get { return this.currentFilter; }
        }
        public C kf
        {
            get { return this.childVersion; }
        }
        public override bool Equals(object value)
        {
            ConnectionManager<T, C> other = value as ConnectionManager<T, C>;
            // Equal only to an instance of the same closed generic type whose two components
            // compare equal; two null components count as equal.
            return other != null
                && EqualityComparer<T>.Default.Equals(this.currentFilter, other.currentFilter)
                && EqualityComparer<C>.Default.Equals(this.childVersion, other.childVersion);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // An unchecked multiply-add seeds a constant and folds in each component's hash,
                // so equal pairs always produce equal hashes, nulls included.
                int hash = 412221618 * -1521134295 + EqualityComparer<T>.Default.GetHashCode(this.currentFilter);
                return hash * -1521134295 + EqualityComparer<C>.Default.GetHashCode(this.childVersion);
            }
        }
        public override string ToString()
        {
            // Doubled braces print literally, so a pair (1, "x") prints { a = 1, kf = x }; a null
            // component prints as empty text.
            return string.Format((IFormatProvider)null, "{{ a = {0}, kf = {1} }}",
                this.currentFilter == null ? null : this.currentFilter.ToString(),
                this.childVersion == null ? null : this.childVersion.ToString());
        }
    }
}
