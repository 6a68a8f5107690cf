/*
 * Immutable triple of IdExt, HtmlKeyTime and Duration with value semantics; all three members take
 * part in Equals, GetHashCode and ToString, so instances work as keys for grouping or lookup.
 */
using System;

namespace A5Core
{
	internal sealed class ToolboxSerializer<T0, T1, T2>
	{
		[System.Diagnostics.DebuggerHidden]
		public ToolboxSerializer(T0 idExt, T1 htmlKeyTime, T2 duration)
		{
			IdExt = idExt;
			HtmlKeyTime = htmlKeyTime;
			Duration = duration;
		}
		public T0 IdExt { get; }
		public T1 HtmlKeyTime { get; }
		public T2 Duration { get; }
		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
            ToolboxSerializer<T0, T1, T2> that = value as ToolboxSerializer<T0, T1, T2>;
			// Members are checked in the order IdExt, HtmlKeyTime, Duration and stop at the first
			// mismatch, using each type's default comparer, so a null member equals only null.
			return that != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(IdExt, that.IdExt) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(HtmlKeyTime, that.HtmlKeyTime) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(Duration, that.Duration);
		}
		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode() => ((unchecked(1533075887 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(IdExt))
				* -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(HtmlKeyTime))
				* -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(Duration);
		[System.Diagnostics.DebuggerHidden]
		public override string ToString() => string.Format((IFormatProvider)null, "{{ IdExt = {0}, HtmlKeyTime = {1}, Duration = {2} }}", new object[3]
		{
			(IdExt != null) ? IdExt.ToString() : null,
			(HtmlKeyTime != null) ? HtmlKeyTime.ToString() : null,
			(Duration != null) ? Duration.ToString() : null
		});
	}
}
