using System.Windows;

namespace Animator.Lic
{
    /// <summary>
    /// Which parts of the editor the running licence variant offers. The free variant has no
    /// JavaScript editor and no video element (see the FREE_NO_JAVASCRIPT and FREE_NO_VIDEO texts);
    /// every other part is in every variant. Read again after a licence change.
    /// </summary>
    public static class ProgramFeatures
    {
        public static bool HasJavaScriptEditor
        {
            get { return !Licensing.Instance.IsFree(); }
        }

        public static bool HasVideoElement
        {
            get { return !Licensing.Instance.IsFree(); }
        }

        public static bool HasButtonElement
        {
            get { return true; }
        }

        public static bool HasAudioElement
        {
            get { return true; }
        }

        public static bool HasCustomLiveAnimations
        {
            get { return true; }
        }

        public static bool HasEffects
        {
            get { return true; }
        }

        public static Visibility GetVisibility(bool feature)
        {
            return feature ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
