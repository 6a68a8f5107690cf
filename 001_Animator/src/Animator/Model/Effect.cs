using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// An effect that runs in a storyboard. It is an animation of a property of its own (on or
    /// off): its keyframes switch it. A derived effect writes its own CSS, stage object and
    /// on/off script functions for the HTML export, and names the control that edits it.
    /// </summary>
    [Serializable]
    public class Effect : Animation
    {
        public Effect()
        {
        }

        private string name;
        /// <summary>
        /// Displayed name of this effect
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value) return;
                DefaultChangeFactory.OnChanging(this, "Name", name, value);
                name = value;
                FirePropertyChanged("Name");
            }
        }

        private string configurationControlType;
        /// <summary>
        /// Full name of the control class that edits this effect
        /// </summary>
        public string ConfigurationControlType
        {
            get { return configurationControlType; }
            set
            {
                if (configurationControlType == value) return;
                DefaultChangeFactory.OnChanging(this, "ConfigurationControlType", configurationControlType, value);
                configurationControlType = value;
                FirePropertyChanged("ConfigurationControlType");
            }
        }
        /// <summary>
        /// Points Property at the effect's shared AnimatableProperty (also after loading).
        /// </summary>
        public virtual void SetAnimatableProperty()
        {
        }

        /// <summary>
        /// Takes over the settings of another effect of the same kind.
        /// </summary>
        public virtual void CopyEffectProperties(Effect other)
        {
            Name = other.Name;
        }

        /// <summary>
        /// CSS classes the effect needs in the exported page.
        /// </summary>
        public virtual string CreateCSSClasses()
        {
            return "";
        }

        /// <summary>
        /// Script function that switches the effect on.
        /// </summary>
        public virtual JavaScriptFunction CreateStartFunction(string name)
        {
            return null;
        }

        /// <summary>
        /// Script function that switches the effect off.
        /// </summary>
        public virtual JavaScriptFunction CreateEndFunction(string name)
        {
            return null;
        }

        /// <summary>
        /// True when the effect puts an object of its own on the stage.
        /// </summary>
        public virtual bool HasStageObject()
        {
            return false;
        }

        /// <summary>
        /// The stage object (in the stage's JSON form), when HasStageObject.
        /// </summary>
        public virtual string GetStageObjectHtml()
        {
            return "";
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }
}
