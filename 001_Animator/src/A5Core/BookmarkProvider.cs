/*
 * Hashes a string with 32-bit FNV-1a, XORing each UTF-16 char then multiplying with wraparound;
 * null yields 0, empty yields 2166136261.
 */
namespace A5Core
{
    internal sealed class BookmarkProvider
    {
        internal static uint AddPlugin(string text)
        {
            uint num = 0u;
            if (text != null)
            {
                num = 2166136261u;
                for (int i = 0; i < text.Length; i++)
                {
                    num = (text[i] ^ num) * 16777619u;
                }
            }
            return num;
        }
    }
}
