/*
 * Computes a 32-bit FNV-1a hash over the string's UTF-16 characters; a null string hashes to zero.
 */
namespace WebAnimator
{
    internal sealed class AspectResolver
	{
        internal static uint FindAssembly(string text)
        {
            uint hash = default;
			if (text != null)
			{
				hash = 2166136261U;
				for (int i = 0; i < text.Length; i++)
				{
					hash = (text[i] ^ hash) * 16777619U;
				}
			}
			return hash;
		}
	}
}
