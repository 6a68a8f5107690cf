/*
 * Holds an immutable pair of values exposed as a and kf. Equality and hashing are based on the two
 * values, and the pair prints as "{ a = ..., kf = ... }".
 */
using A5Core;
using Animator.Windows.Step4d;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WebAnimator
{
    /// <summary>
    /// The debugger shows the pair in the same form as ToString.
    /// </summary>
    [DebuggerDisplay("\\{ a = {a}, kf = {kf} }", Type = "<Anonymous Type>")]
    internal sealed class FunctionDesigner<T0, T1>
	{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 managerSet;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 lastSyncObject;
		[System.Diagnostics.DebuggerHidden]
        public FunctionDesigner(T0 managerSet, T1 lastSyncObject)
        {
            this.managerSet = managerSet;
            this.lastSyncObject = lastSyncObject;
        }

        public T0 a => managerSet;
		public T1 kf => lastSyncObject;
		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
			FunctionDesigner<T0, T1> d = value as FunctionDesigner<T0, T1>;
			// An object of another type, including another generic instantiation, is never equal.
			// Otherwise both values are compared with their default comparers.
			return object.ReferenceEquals(this, d) || d != null && EqualityComparer<T0>.Default.Equals(managerSet, d.managerSet) && EqualityComparer<T1>.Default.Equals(lastSyncObject, d.lastSyncObject);
		}

		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode()
		{
			// Starts from a constant seed and folds in each value's default-comparer hash in
			// order, so swapping the values usually changes the result. A null value contributes
			// zero.
			return (unchecked(412221618 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(managerSet)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(lastSyncObject);
		}
		[System.Diagnostics.DebuggerHidden]
		public override string ToString()
		{
			string first = managerSet != null ? managerSet.ToString() : null;
			string second = lastSyncObject != null ? lastSyncObject.ToString() : null;
			// Doubled braces produce literal braces, and null values print as empty text: a = 1,
			// kf = null gives "{ a = 1, kf =  }".
			return string.Format(null, "{{ a = {0}, kf = {1} }}", first, second);
		}
    }
}
