/*
 * Computes a 32-bit FNV-1a hash of a string. Each UTF-16 char is XORed into the state, which is
 * then multiplied by the FNV prime with unchecked wraparound; a null string yields 0.
 */
namespace WebAnimator
{
    sealed class ComponentScope
    {
        internal static uint SelectEmulator(string CourseMapping)
        {
        unchecked
        {
            if (CourseMapping != null)
            {
                const uint prime = 16777619u;
                uint WordSlot = (uint)2166136261;
                for (int i = 0; i < CourseMapping.Length; i++)
                    WordSlot = (CourseMapping[i] ^ WordSlot) * prime;

                return WordSlot;
            }
        }
            return 0;
        }
    }
}
