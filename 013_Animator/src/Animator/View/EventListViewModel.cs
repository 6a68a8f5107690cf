/*
 * Offers an element's mouse-event settings by reading and writing Element properties by name
 * through reflection. At construction each of the five triggers goes into exactly one list: Events
 * when its property is not None, or TriggerTypes otherwise. AddEvent and RemoveEvent move a
 * trigger between the lists while writing ExecCustomFunction or None to the property.
 * EventViewModel keeps no copy: Action and Param read and write the trigger property and its
 * "Param" companion on the element on every access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Animator.Model;

namespace Animator.View
{
    /// <summary>
    /// The mouse events of an element (OnMouseClick, OnMouseOver, ...) that have an action. Adding
    /// an event gives the trigger an action, removing it sets the action back to None.
    /// </summary>
    public class EventListViewModel : INotifyPropertyChanged
    {
        public enum EventTargetTypes
        {
            Element
        }

        /// <summary>
        /// A trigger that can be added; Type is the name of the element's event property.
        /// </summary>
        public class TriggerType
        {
            public TriggerType(string type)
            {
                Type = type;
            }

            public string Type { get; private set; }

            public override string ToString()
            {
                // For example, "OnMouseClick" shows as "MouseClick".
                return Type.StartsWith("On") ? Type.Substring(2) : Type;
            }
        }

        /// <summary>
        /// Each name must match an Element property of type EventTypes, and a string property named
        /// with the "Param" suffix.
        /// </summary>
        private static readonly string[] Triggers = { "OnMouseClick", "OnMouseOver", "OnMouseOut", "OnMouseDown", "OnMouseUp" };

        private readonly Element element;
        private TriggerType newTriggerType;

        public event PropertyChangedEventHandler PropertyChanged;

        public EventListViewModel(EventTargetTypes targetType, Scene scene, Element element)
        {
            this.element = element;
            Events = new ObservableCollection<EventViewModel>();
            TriggerTypes = new ObservableCollection<TriggerType>();
            foreach (string trigger in Triggers)
            {
                // With no element, every trigger is offered as addable.
                if (element != null && (EventTypes)GetProperty(trigger).GetValue(element, null) != EventTypes.None)
                    Events.Add(new EventViewModel(element, trigger));
                else
                    TriggerTypes.Add(new TriggerType(trigger));
            }
        }

        public ObservableCollection<EventViewModel> Events { get; private set; }

        /// <summary>
        /// The triggers that have no action yet.
        /// </summary>
        public ObservableCollection<TriggerType> TriggerTypes { get; private set; }

        public TriggerType NewTriggerType
        {
            get { return newTriggerType; }
            set
            {
                newTriggerType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NewTriggerType"));
            }
        }

        public void AddEvent(string type)
        {
            // Does nothing without an element or when the trigger already has an event.
            if (element == null || Events.Any(x => x.Trigger == type)) return;
            // A new event starts with the ExecCustomFunction action.
            GetProperty(type).SetValue(element, EventTypes.ExecCustomFunction, null);
            Events.Add(new EventViewModel(element, type));
            TriggerType trigger = TriggerTypes.FirstOrDefault(t => t.Type == type);
            if (trigger != null) TriggerTypes.Remove(trigger);
            // Clears the picker after the chosen trigger leaves the list.
            NewTriggerType = null;
        }

        public void RemoveEvent(EventViewModel eventViewModel)
        {
            if (element == null || !Events.Contains(eventViewModel)) return;
            // The trigger goes back to the end of TriggerTypes as a new object, so its position
            // can differ from the order in Triggers.
            GetProperty(eventViewModel.Trigger).SetValue(element, EventTypes.None, null);
            Events.Remove(eventViewModel);
            TriggerTypes.Add(new TriggerType(eventViewModel.Trigger));
        }

        internal static PropertyInfo GetProperty(string name)
        {
            // A public instance property looked up by exact name.
            return typeof(Element).GetProperty(name);
        }
    }

    /// <summary>
    /// One event of an element: its trigger, the action and the action's parameter (function,
    /// scene, timeline or URL).
    /// </summary>
    public class EventViewModel : INotifyPropertyChanged
    {
        private readonly Element element;

        public event PropertyChangedEventHandler PropertyChanged;

        public EventViewModel(Element element, string trigger)
        {
            this.element = element;
            Trigger = trigger;
        }

        public string Trigger { get; private set; }

        public IEnumerable<EventTypes> Actions
        {
            // None is not among the choices; an event goes back to None only through RemoveEvent.
            get { return new[] { EventTypes.ExecCustomFunction, EventTypes.LoadScene, EventTypes.LoadTimeLine, EventTypes.GoToUrl }; }
        }

        public EventTypes Action
        {
            get { return (EventTypes)EventListViewModel.GetProperty(Trigger).GetValue(element, null); }
            set
            {
                EventListViewModel.GetProperty(Trigger).SetValue(element, value, null);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Action"));
            }
        }

        public string Param
        {
            // The parameter property is the trigger name plus "Param", for example
            // "OnMouseClickParam".
            get { return (string)EventListViewModel.GetProperty(Trigger + "Param").GetValue(element, null); }
            set
            {
                EventListViewModel.GetProperty(Trigger + "Param").SetValue(element, value, null);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Param"));
            }
        }

        public override string ToString()
        {
            // Drops the first two characters, so "OnMouseOver" becomes "MouseOver".
            return Trigger.Substring(2);
        }
    }
}
