/*
 * Defines an empty class whose single constructor does nothing.
 */
using System.Security.Cryptography;

namespace WebAnimator
{
    internal class Condition
    {
        public Condition()
        {

        }
    }
}
