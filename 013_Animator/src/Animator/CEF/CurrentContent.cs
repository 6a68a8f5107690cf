/*
 * Holds one process-wide HTML string for the preview in a single shared instance. Setting and
 * reading share one lock, and a null is stored as an empty string, so readers never get null.
 */
namespace Animator.CoreScript
{
    /// <summary>
    /// The HTML the preview browser shows; CefSharpSchemeHandler serves it as
    /// custom://cefsharp/current.html.
    /// </summary>
    public class CurrentContent
    {
        private static readonly CurrentContent instance = new CurrentContent();

        private string currentHtml = "";

        public static CurrentContent Instance
        {
            get { return instance; }
        }

        public void SetCurrentHtml(string html)
        {
            lock (this)
            {
                this.currentHtml = html ?? "";
            }
        }

        public string GetCurrentHtml()
        {
            lock (this)
            {
                return this.currentHtml;
            }
        }
    }
}
