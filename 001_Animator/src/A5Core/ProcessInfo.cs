/*
 * Immutable value-equal pair of scene and sb; equality, hashing and text output all depend on
 * exactly these two members.
 */
using System;

namespace A5Core
{
	internal sealed class ProcessInfo<T0, T1>
	{
		[System.Diagnostics.DebuggerHidden]
		public ProcessInfo(T0 scene, T1 sb)
		{
			this.scene = scene;
			this.sb = sb;
		}
		public T0 scene { get; }
		public T1 sb { get; }
		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
			ProcessInfo<T0, T1> that = value as ProcessInfo<T0, T1>;
			// Both members must match under default equality; an instance of another ProcessInfo
			// instantiation never equals this one.
			return that != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(scene, that.scene) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(sb, that.sb);
		}
		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode() => (unchecked(1283531521 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(scene))
				* -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(sb);
		[System.Diagnostics.DebuggerHidden]
		public override string ToString() => string.Format((IFormatProvider)null, "{{ scene = {0}, sb = {1} }}", new object[2]
		{
			(scene != null) ? scene.ToString() : null,
			(sb != null) ? sb.ToString() : null
		});
	}
}
