namespace Animator.Windows
{
    /// <summary>
    /// Data context of EnterLicenseCode. The window shows no fields yet, so it holds nothing.
    /// </summary>
    public class EnterLicenseCodeViewModel
    {
    }
}
