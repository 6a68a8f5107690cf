/*
 * Provides a fixed list of slide transitions through one lazily built shared instance. Each entry
 * pairs a fixed type string with a display name read from the project resources.
 */
using System;
using System.Collections.Generic;

namespace TemplatePreviewSlider
{
    public class Transition
    {
     
        public String TransitionType { get; set; }
        public String DisplayName { get; set; }
    }
    public class Transitions
    {
        private static Transitions instance;

        public List<Transition> AllTransitions { get; set; }

        private Transitions()
        {
        }
        public static Transitions Instance
        {
            get
            {
                // The list is filled only on the first read of Instance, in the order Slide, Fade,
                // Zipper, Blocks; later reads return the same object and list.
                if (instance == null)
                {
                    instance = new Transitions();
                    instance.AllTransitions = new List<Transition>();
                    instance.AllTransitions.Add(new Transition() { TransitionType = "Slide", DisplayName = Properties.Resources.Slide });
                    instance.AllTransitions.Add(new Transition() { TransitionType = "Fade", DisplayName =Properties.Resources.Fade });
                    instance.AllTransitions.Add(new Transition() { TransitionType = "Zipper", DisplayName =Properties.Resources.Zipper });
                    instance.AllTransitions.Add(new Transition() { TransitionType = "Blocks", DisplayName = Properties.Resources.Blocks });
                }
                return instance;
            }
        }

    }

}
