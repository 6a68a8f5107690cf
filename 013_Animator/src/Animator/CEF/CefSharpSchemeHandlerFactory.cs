using CefSharp;

namespace Animator.CEF
{
    /// <summary>
    /// Registered for the "custom" scheme in CefInit.
    /// </summary>
    public class CefSharpSchemeHandlerFactory : ISchemeHandlerFactory
    {
        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            return new CefSharpSchemeHandler();
        }
    }
}
