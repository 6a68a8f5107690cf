
namespace Animator.Windows.Step8 {
	/// <summary>
	/// Specifies the type of a simple context.
	/// </summary>
	public enum SimpleContextType {
		/// <summary>
		/// None context type.
		/// </summary>
		None,

		/// <summary>
		/// Default context type.
		/// </summary>
		Default,

		/// <summary>
		/// FunctionDeclarationHeader context type.
		/// </summary>
		FunctionDeclarationHeader,

		/// <summary>
		/// FunctionDeclarationBlock context type.
		/// </summary>
		FunctionDeclarationBlock,

		/// <summary>
		/// FunctionReference context type.
		/// </summary>
		FunctionReference,
	}
}
