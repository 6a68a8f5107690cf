using System.Collections.Generic;
using A5Model.Properties;

namespace Animator.Model
{
    /// <summary>
    /// The scene transitions, one shared instance each.
    /// </summary>
    public class TransitionCollection
    {
        private static TransitionCollection instance;
        private readonly List<Transition> transitions = new List<Transition>();

        private TransitionCollection()
        {
            InstantTransition = new Transition() { DisplayName = "-", HtmlName = "none" };
            transitions.Add(InstantTransition);
            transitions.Add(new Transition() { DisplayName = Strings.TransLeft, HtmlName = "left" });
            transitions.Add(new Transition() { DisplayName = Strings.TransRight, HtmlName = "right" });
        }

        public static TransitionCollection Instance
        {
            get
            {
                if (instance == null)
                    instance = new TransitionCollection();
                return instance;
            }
        }

        /// <summary>The new scene replaces the old one at once.</summary>
        public Transition InstantTransition { get; private set; }

        /// <summary>
        /// The shared transition with that display name, or null if there is none.
        /// </summary>
        public Transition GetTransitionByDisplayName(string displayName)
        {
            foreach (Transition transition in transitions)
            {
                if (transition.DisplayName == displayName)
                    return transition;
            }
            return null;
        }
    }
}
