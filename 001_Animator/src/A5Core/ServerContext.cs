/*
 * Hashes a string with 32-bit FNV-1a, XORing each UTF-16 char into the hash before multiplying.
 */
namespace A5Core
{
    internal sealed class ServerContext
    {
        internal static uint FindAssembly(string text)
        {
            uint hash = 0;
            if (text != null)
            {
                // Empty text returns this basis unchanged, unlike null, which returns 0.
                hash = 2166136261U;

                for (int i = 0; i < text.Length; i++)
                {
                    hash = (unchecked(((char)text[i]) ^ hash)) * 16777619U;
                }
            }
            return hash;
        }
    }
}
