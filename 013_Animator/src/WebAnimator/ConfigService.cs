/*
 * Declares an empty class with a no-argument constructor that does nothing.
 */
namespace WebAnimator
{
    class ConfigService
    {
        public ConfigService()
        {
        }
    }
}
