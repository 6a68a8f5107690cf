/*
 * Empty class with a do-nothing constructor and no state or behavior.
 */
using RestSharp;
using Animator.Windows.Step4d;
namespace WebAnimator
{
    class AssemblyStack
    {
        public AssemblyStack() {
        }
    }
}
