/*
 * Declares an internal class with no state and an empty constructor.
 */
namespace WebAnimator
{
    internal class XmlFileSite
    {
        public XmlFileSite()
        {
        }
    }
}
