/*
 * Immutable pair of TransparentIdentifier and kf compared by value, usable as a dictionary key or
 * in grouping because equal pairs give equal hashes.
 */
using System;

namespace A5Core
{
	internal sealed class DialogToken<T0, T1>
	{
		[System.Diagnostics.DebuggerHidden]
		public DialogToken(T0 transparentIdentifier, T1 kf)
		{
			TransparentIdentifier = transparentIdentifier;
			this.kf = kf;
		}
		public T0 TransparentIdentifier { get; }
		public T1 kf { get; }
		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
			DialogToken<T0, T1> that = value as DialogToken<T0, T1>;
			// Comparison stops at the first unequal member, and a null argument fails the as cast
			// and returns false.
			return that != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(TransparentIdentifier, that.TransparentIdentifier) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(kf, that.kf);
		}
		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode() => (unchecked(-778018199 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(TransparentIdentifier))
				* -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(kf);
		[System.Diagnostics.DebuggerHidden]
		public override string ToString() => string.Format((IFormatProvider)null, "{{ <>h__TransparentIdentifier1 = {0}, kf = {1} }}", new object[2]
		{
			(TransparentIdentifier != null) ? TransparentIdentifier.ToString() : null,
			(kf != null) ? kf.ToString() : null
		});
	}
}
