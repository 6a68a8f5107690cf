/*
 * Computes a 32-bit FNV-1a hash over the string's UTF-16 chars. Null hashes to 0, and an empty
 * string hashes to the offset basis.
 */
namespace WebAnimator
{
    internal sealed class DirectoryTable
    {
        internal static uint ConnectConnection(string text)
        {
            uint hash = 0u;
            if (text != null)
            {
                hash = 2166136261u;
                for (int i = 0; i < text.Length; i++)
                {
                    hash = ((uint)text[i] ^ hash) * 16777619u;
                }
            }
            return hash;
        }
    }
}
