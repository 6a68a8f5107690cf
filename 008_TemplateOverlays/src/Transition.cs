/*
 * Provides the fixed list of four slide transition choices as a lazily created singleton, with
 * each entry pairing a key string in TransitionType with a localized label from Resources.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TemplateOverlays.Properties;

namespace TemplateOverlays
{
    public class Transition
    {
        public string TransitionType { get; set; }
        public string DisplayName { get; set; }
    }

    public class Transitions
    {
        static Transitions instance = null;
        public List<Transition> AllTransitions { get; set; }

        private Transitions()
        {
        }

        public static Transitions Instance
        {
            get
            {
                // Filled only on the first read of Instance, so the Resources labels are read
                // once, at that moment.
                if (instance == null)
                {
                    instance = new Transitions();
                    instance.AllTransitions = new List<Transition>();
                    instance.AllTransitions.Add(new Transition() { TransitionType = "StripesHorz", DisplayName = Resources.StripesHorz }); 
                    instance.AllTransitions.Add(new Transition() { TransitionType = "Slide", DisplayName = Resources.Slide }); 
                    instance.AllTransitions.Add(new Transition() { TransitionType = "StackSlide", DisplayName = Resources.StackSlide }); 
                    instance.AllTransitions.Add(new Transition() { TransitionType = "Slats", DisplayName = Resources.Slats }); 
                }
                return instance;
            }
        }

    }

}
