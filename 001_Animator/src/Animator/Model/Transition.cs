using System;

namespace Animator.Model
{
    /// <summary>
    /// How one scene replaces another. The instances are shared (TransitionCollection), so
    /// scenes and elements compare them by reference.
    /// </summary>
    [Serializable]
    public class Transition
    {
        /// <summary>Displayed (localized) name</summary>
        public string DisplayName { get; set; }

        /// <summary>Name of the transition in the exported script</summary>
        public string HtmlName { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
