using System.Windows.Controls;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace Animator.Windows.Step10
{
    public partial class SimpleCompletionProvider : CompletionProviderBase
    {
        #region Constructors...
		#pragma warning disable 1591, 1592
		
        /// <summary>
        /// Initializes a new instance of this type.
        /// </summary>
        public SimpleCompletionProvider()
        : base("Simple")
        {
        }
		
		#pragma warning restore 1591, 1592
        #endregion
    }
}
