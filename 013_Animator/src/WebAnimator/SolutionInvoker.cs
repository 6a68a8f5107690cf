/*
 * Holds an immutable pair exposed as a and kf, with value equality over both, a combined hash and
 * text like "{ a = 1, kf = 2 }"; debugger attributes show it as an anonymous type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WebAnimator
{
	[DebuggerDisplay("\\{ a = {a}, kf = {kf} }", Type = "<Anonymous Type>")]
	internal sealed class SolutionInvoker<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 first;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 second;

		[DebuggerHidden]
		public SolutionInvoker(T0 first, T1 second)
		{
			this.first = first;
			this.second = second;
		}

		public T0 a
		{
			get { return first; }
		}

		public T1 kf
		{
			get { return second; }
		}

		[DebuggerHidden]
		public override bool Equals(object value)
		{
			// Needs the same closed generic type; each field uses its default comparer, so two
			// nulls match.
			SolutionInvoker<T0, T1> other = value as SolutionInvoker<T0, T1>;
			return other != null
				&& EqualityComparer<T0>.Default.Equals(first, other.first)
				&& EqualityComparer<T1>.Default.Equals(second, other.second);
		}

		[DebuggerHidden]
		public override int GetHashCode()
		{
			unchecked
			{
				// Multiplies the running hash and adds each field's hash in turn; unchecked lets
				// overflow wrap.
				int hash = 412221618 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(first);
				return hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
			}
		}

		[DebuggerHidden]
		public override string ToString()
		{
			// Null fields print as empty text, and doubled braces print as literal braces.
			return string.Format((IFormatProvider)null, "{{ a = {0}, kf = {1} }}", new object[] { first?.ToString(), second?.ToString() });
		}
	}
}
