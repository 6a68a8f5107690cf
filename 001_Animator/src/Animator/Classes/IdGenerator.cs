using System;

namespace Animator.Classes
{
    /// <summary>
    /// Makes the short ids (IdExt) that name model objects in the exported HTML, CSS and script.
    /// </summary>
    public static class IdGenerator
    {
        /// <summary>
        /// A new id: the prefix and twelve hexadecimal digits of a new Guid. The prefix letter
        /// makes it a valid identifier, and the random part keeps ids of separately created or
        /// loaded objects apart.
        /// </summary>
        public static string GetNext(char prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }
    }
}
