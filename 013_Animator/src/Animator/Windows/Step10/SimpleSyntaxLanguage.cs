namespace Animator.Windows.Step10
{
    using ActiproSoftware.Text.Implementation;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
    using Animator.Windows.Step8;

    /// <summary>
    /// The JavaScript language of the function editor: registers the completion list and the
    /// context factory it asks for.
    /// </summary>
    public class SimpleSyntaxLanguage : SyntaxLanguage
    {
        public SimpleSyntaxLanguage()
            : base("Simple")
        {
            this.RegisterService(new SimpleContextFactory());
            this.RegisterService<ICompletionProvider>(new SimpleCompletionProvider());
        }
    }
}
