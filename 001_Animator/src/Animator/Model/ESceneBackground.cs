using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// An element off the stage that hosts a background effect of its scene.
    /// </summary>
    [Serializable()]
    public class ESceneBackground : Element
    {
        public override string TypeDisplayname
        {
            get { return "Background"; }
        }

        private Type effectType;
        /// <summary>
        /// Type of the Effect this background runs, e.g. Effect_FallingLeaves
        /// </summary>
        public Type EffectType
        {
            get { return effectType; }
            set
            {
                if (effectType == value) return;
                DefaultChangeFactory.OnChanging(this, "EffectType", effectType, value);
                effectType = value;
                FirePropertyChanged("EffectType");
            }
        }

        private Storyboard storyboard;
        /// <summary>
        /// Storyboard the effect runs in
        /// </summary>
        public Storyboard Storyboard
        {
            get { return storyboard; }
            set
            {
                if (storyboard == value) return;
                DefaultChangeFactory.OnChanging(this, "Storyboard", storyboard, value);
                storyboard = value;
                FirePropertyChanged("Storyboard");
            }
        }
    }
}
