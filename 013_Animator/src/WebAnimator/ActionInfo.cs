/*
 * Declares an internal class whose only member is an empty parameterless constructor, so it
 * carries no state.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using Animator;
using Animator.Windows.Step4d;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace WebAnimator
{
    internal class ActionInfo
    {
        public ActionInfo()
        {
        }
    }
}
