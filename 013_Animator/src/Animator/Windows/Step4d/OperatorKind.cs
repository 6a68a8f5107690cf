/*
 * Enumerates arithmetic and equality operators, with None meaning no operator.
 */
namespace Animator.Windows.Step4d {
	public enum OperatorKind {
		None,
		Addition,
		Subtraction,
		Multiplication,
		Division,
		Equality,
		Inequality
	}
}
