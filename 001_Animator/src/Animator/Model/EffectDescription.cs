using System;
using System.Collections.Generic;
using A5Model.Properties;

namespace Animator.Model
{
    /// <summary>
    /// An entry of the effect list: which effect it creates, how it is applied, and whether it
    /// can be applied to the selected elements.
    /// </summary>
    [Serializable]
    public class EffectDescription
    {
        private static List<EffectDescription> effectDescriptions;

        /// <summary>
        /// The effects the editor offers.
        /// </summary>
        public static IEnumerable<EffectDescription> EffectDescriptions
        {
            get
            {
                if (effectDescriptions == null)
                    effectDescriptions = new List<EffectDescription>()
                    {
                        new EffectDescription()
                        {
                            EffectType = typeof(Effect_CloudsForeground),
                            DisplayName = Strings.EffeCloudsForeground,
                            IsBackgroundAnimation = true,
                            CanApply = Effect_CloudsForeground.CanApplyForAllElements
                        },
                        new EffectDescription()
                        {
                            EffectType = typeof(Effect_FallingLeaves),
                            DisplayName = Effect_FallingLeaves.GetAnimatableProperty().DisplayName,
                            IsBackgroundAnimation = true,
                            CanApply = Effect_FallingLeaves.CanApplyForAllElements
                        }
                    };
                return effectDescriptions;
            }
        }

        /// <summary>Type of the Effect that is created.</summary>
        public Type EffectType { get; set; }

        public string DisplayName { get; set; }

        /// <summary>A background effect runs on an ESceneBackground of the scene instead of on the selected elements.</summary>
        public bool IsBackgroundAnimation { get; set; }

        /// <summary>
        /// Whether the effect can be applied to the given elements in the given storyboard (null:
        /// not applicable).
        /// </summary>
        public Func<EffectDescription, IEnumerable<Element>, Storyboard, bool?> CanApply { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
