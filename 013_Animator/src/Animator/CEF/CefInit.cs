/*
 * Configures and starts the CEF runtime. It sets the message-loop mode, disables GPU use, and
 * registers a scheme named custom with its handler factory.
 */
using CefSharp;

namespace Animator.CEF
{
    public static class CefInit
    {
        public static void Init(bool osr, bool multiThreadedMessageLoop)
        {
            var settings = new CefSettings();

            settings.MultiThreadedMessageLoop = multiThreadedMessageLoop;
            settings.CefCommandLineArgs.Add("disable-gpu", "1");

            settings.RegisterScheme(new CefCustomScheme { SchemeName = "custom", SchemeHandlerFactory = new CefSharpSchemeHandlerFactory() });

            // Cef.Initialize reports failure by returning false, which this check turns into an
            // exception.
            if (!Cef.Initialize(settings))
            {
                throw new System.Exception("Unable to Initialize Cef");
            }

        }
    }
}
