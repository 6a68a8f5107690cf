using System;

namespace Animator.Windows.Step4d {
	#region LiteralExpressionKind

	/// <summary>
	/// Specifies the kind of an expression.
	/// </summary>
	public enum LiteralExpressionKind {

		/// <summary>
		/// No literal kind.
		/// </summary>
		None,

		/// <summary>
		/// null literal kind.
		/// </summary>
		Null,

		/// <summary>
		/// Boolean literal kind.
		/// </summary>
		Boolean,

		/// <summary>
		/// Numeric literal kind.
		/// </summary>
		Numeric,

		/// <summary>
		/// String literal kind.
		/// </summary>
		String,

		/// <summary>
		/// undefined literal kind.
		/// </summary>
		Undefined,

		/// <summary>
		/// RegEx literal kind.
		/// </summary>
		RegEx,
	}

	#endregion // LiteralExpressionKind
}
