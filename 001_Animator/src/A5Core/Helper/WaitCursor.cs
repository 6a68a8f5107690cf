using System;
using System.Windows.Input;

namespace A5Core.Helper
{
    /// <summary>
    /// Shows the wait cursor until disposed, then puts back the cursor that was set before.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor previousCursor;

        public WaitCursor()
        {
            this.previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = this.previousCursor;
        }
    }
}
