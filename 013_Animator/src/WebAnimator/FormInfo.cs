/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace WebAnimator
{
	internal class FormInfo
	{
		public FormInfo()
		{
		}
	}
}
