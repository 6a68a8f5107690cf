/*
 * Declares a class whose only member is an empty public constructor.
 */
namespace TemplateBackgroundEffect
{
    public class Licensing
    {
        public Licensing()
        {
        }
    }
}
