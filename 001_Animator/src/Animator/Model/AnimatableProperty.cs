using System;

namespace Animator.Model
{
    /// <summary>
    /// Describes a property of an element that keyframes can change: its name on the element
    /// (PropName), its CSS name (HtmlName), its value type and how the HTML export writes it.
    /// The instances are shared (AnimatableProperties.Instance), so they are compared by
    /// reference; a loaded animation is pointed back at the shared instance after loading.
    /// </summary>
    [Serializable]
    public class AnimatableProperty
    {
        /// <summary>
        /// How the HTML export writes a change of the property.
        /// </summary>
        public enum HtmlGroupTypes
        {
            /// <summary>Set at once when its keyframe is reached.</summary>
            Changes,
            /// <summary>Part of the CSS transform, moved smoothly to the next keyframe.</summary>
            Transforms,
            /// <summary>A CSS transition to the next keyframe.</summary>
            Transition,
            /// <summary>Switches an effect on or off.</summary>
            Events
        }

        public AnimatableProperty()
        {
        }

        public string DisplayName { get; set; }

        /// <summary>The value moves smoothly between two keyframes instead of jumping.</summary>
        public bool HasTransition { get; set; }

        public HtmlGroupTypes HtmlGroupType { get; set; }

        public string HtmlName { get; set; }

        public string PropName { get; set; }

        public Type PropType { get; set; }

        public override string ToString()
        {
            return DisplayName ?? PropName;
        }
    }
}
