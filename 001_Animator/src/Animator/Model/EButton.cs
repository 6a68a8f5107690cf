using System;
using System.ComponentModel;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A button. The button itself is its normal state; HoverState and PressedState are EButtons
    /// holding the appearance while the mouse is over it or presses it. They follow the size and
    /// position of their parent button.
    /// </summary>
    [Serializable()]
    public class EButton : Element
    {
        public enum ButtonStates
        {
            Normal,
            Hover,
            Pressed
        }

        /// <summary>
        /// A new button comes with its hover and pressed states.
        /// </summary>
        public EButton()
            : this(ButtonStates.Normal)
        {
        }

        private EButton(ButtonStates state)
        {
            thisState = state;
            if (state == ButtonStates.Normal)
            {
                hoverState = new EButton(ButtonStates.Hover);
                hoverState.ListenToParentChanges(this);
                pressedState = new EButton(ButtonStates.Pressed);
                pressedState.ListenToParentChanges(this);
            }
        }

        public override string TypeDisplayname
        {
            get { return "Button"; }
        }

        private EButton hoverState;
        /// <summary>
        /// Appearance while the mouse is over the button
        /// </summary>
        public EButton HoverState
        {
            get { return hoverState; }
            set
            {
                if (hoverState == value) return;
                DefaultChangeFactory.OnChanging(this, "HoverState", hoverState, value);
                hoverState = value;
                FirePropertyChanged("HoverState");
            }
        }

        private EButton pressedState;
        /// <summary>
        /// Appearance while the button is pressed
        /// </summary>
        public EButton PressedState
        {
            get { return pressedState; }
            set
            {
                if (pressedState == value) return;
                DefaultChangeFactory.OnChanging(this, "PressedState", pressedState, value);
                pressedState = value;
                FirePropertyChanged("PressedState");
            }
        }

        private EButton parentButton;
        /// <summary>
        /// The button a state belongs to, null for the button itself
        /// </summary>
        public EButton ParentButton
        {
            get { return parentButton; }
            set
            {
                if (parentButton == value) return;
                parentButton = value;
                FirePropertyChanged("ParentButton");
            }
        }

        private ButtonStates thisState;
        /// <summary>
        /// The state this element stands for
        /// </summary>
        public ButtonStates ThisState
        {
            get { return thisState; }
            set
            {
                if (thisState == value) return;
                thisState = value;
                FirePropertyChanged("ThisState");
            }
        }
        [NonSerialized]
        private ButtonStates currentButtonState;
        /// <summary>
        /// State shown in the editor. It is a state of the editor session and is not saved.
        /// </summary>
        public ButtonStates CurrentButtonState
        {
            get { return currentButtonState; }
            set
            {
                if (currentButtonState == value) return;
                currentButtonState = value;
                FirePropertyChanged("CurrentButtonState");
                FirePropertyChanged("CurrentButton");
            }
        }

        /// <summary>
        /// The element of the state shown in the editor: the button itself in the normal state.
        /// </summary>
        public EButton CurrentButton
        {
            get
            {
                if (currentButtonState == ButtonStates.Hover && hoverState != null)
                    return hoverState;
                if (currentButtonState == ButtonStates.Pressed && pressedState != null)
                    return pressedState;
                return this;
            }
        }

        public override bool HasButtonStateHover
        {
            get { return hoverState != null; }
        }

        public override bool HasButtonStatePressed
        {
            get { return pressedState != null; }
        }

        /// <summary>
        /// Makes this state follow its parent button: a move of the parent moves the state by the
        /// same distance, and size, stacking, visibility, lock and group are taken over.
        /// </summary>
        public void ListenToParentChanges(EButton parent)
        {
            if (ParentButton != null)
                ParentButton.PropertyChanged -= Parent_PropertyChanged;
            ParentButton = parent;
            if (parent == null)
                return;
            parentLeft = parent.Left;
            parentTop = parent.Top;
            parent.PropertyChanged += Parent_PropertyChanged;
        }

        [NonSerialized]
        private double parentLeft;
        [NonSerialized]
        private double parentTop;

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            EButton parent = (EButton)sender;
            switch (e.PropertyName)
            {
                case "Left":
                    Left += parent.Left - parentLeft;
                    parentLeft = parent.Left;
                    break;
                case "Top":
                    Top += parent.Top - parentTop;
                    parentTop = parent.Top;
                    break;
                case "Width": Width = parent.Width; break;
                case "Height": Height = parent.Height; break;
                case "ZIndex": ZIndex = parent.ZIndex; break;
                case "Visible": Visible = parent.Visible; break;
                case "IsLocked": IsLocked = parent.IsLocked; break;
                case "ParentId": ParentId = parent.ParentId; break;
            }
        }

        /// <summary>
        /// The states hear their parent again: event subscriptions are not saved.
        /// </summary>
        public override void DoAfterLoad()
        {
            base.DoAfterLoad();
            if (hoverState != null)
            {
                hoverState.DoAfterLoad();
                hoverState.ListenToParentChanges(this);
            }
            if (pressedState != null)
            {
                pressedState.DoAfterLoad();
                pressedState.ListenToParentChanges(this);
            }
        }

        /// <summary>
        /// The copy gets copies of the states, which follow the copy.
        /// </summary>
        public override object Clone()
        {
            EButton clone = (EButton)CreateClone(this);
            clone.ParentButton = null;
            clone.ThisState = thisState;
            clone.CurrentButtonState = ButtonStates.Normal;
            clone.HoverState = CloneState(hoverState, clone);
            clone.PressedState = CloneState(pressedState, clone);
            return clone;
        }

        private static EButton CloneState(EButton state, EButton parent)
        {
            if (state == null)
                return null;
            EButton stateClone = (EButton)state.CreateClone(state);
            stateClone.HoverState = null;
            stateClone.PressedState = null;
            stateClone.ThisState = state.ThisState;
            stateClone.ListenToParentChanges(parent);
            return stateClone;
        }
    }
}
