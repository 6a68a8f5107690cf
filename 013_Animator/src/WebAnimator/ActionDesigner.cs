/*
 * Computes a 32-bit FNV-1a hash of a string, returning 0 for null.
 */
namespace WebAnimator
{
    internal sealed class ActionDesigner
    {
        #region "Private Methods"

        internal static uint ComputeStringHash(string text)
        {
            uint hash = 0;
            if (text != null)
            {
                // FNV offset basis; an empty string returns this value unchanged.
                hash = 2166136261u;

                for (int i = 0; i < text.Length; i++)
                {
                    // Each UTF-16 char is XORed in, then multiplied by the FNV prime, wrapping
                    // modulo 2^32.
                    hash = (text[i] ^ hash) * 16777619u;
                }
            }

            return hash;
        }
        #endregion
    }
}
