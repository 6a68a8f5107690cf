/*
 * Computes a 32-bit FNV-1a hash, one step per UTF-16 char; null yields 0.
 */
namespace WebAnimator
{
	internal sealed class MenuManager
	{
		internal static uint HideControl(string text)
		{
			uint hash = 0;
			if (text != null)
			{
				hash = 2166136261u;
				for (int i = 0; i < text.Length; i++)
				{
					hash = unchecked((text[i] ^ hash) * 16777619u);
				}
			}
			return hash;
		}
	}
}
