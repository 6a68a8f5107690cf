/*
 * Lazily builds one shared list of four slide transitions. Each pairs a TransitionType key with a
 * display name read from resources when the list is first built.
 */
using System.Collections.Generic;

namespace TemplateTransText
{
  public class Transition
  {
    public string TransitionType { get; set; }
    public string DisplayName { get; set; }
  }

  public class Transitions
  {
    private static Transitions instance;

    public List<Transition> AllTransitions { get; set; }

    private Transitions() { }

    /// <summary>
    /// The first read creates the list; later reads return the same instance.
    /// </summary>
    public static Transitions Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new Transitions();
          instance.AllTransitions = new List<Transition>();
          instance.AllTransitions.Add(new Transition { TransitionType = "StripesHorz", DisplayName = Properties.Resources.StripesHorz });
          // New Slide objects start with Transition "Slide", the same string as this key.
          instance.AllTransitions.Add(new Transition { TransitionType = "Slide", DisplayName = Properties.Resources.Slide });
          instance.AllTransitions.Add(new Transition { TransitionType = "StackSlide", DisplayName = Properties.Resources.StackSlide });
          instance.AllTransitions.Add(new Transition { TransitionType = "Slats", DisplayName = Properties.Resources.Slats });
        }
        return instance;
      }
    }
  }
}
