/*
 * Builds one table of every property that keyframes can animate, keyed by the name the property
 * has on the element. Each entry records a display name, a CSS name, a value type, an export group
 * and whether the value moves smoothly. The private constructor fills the dictionary through Add,
 * and Instance creates the single object on first read. GetPropertyByName then hands out the
 * stored objects, so every caller gets the same instance for a name and can compare properties by
 * reference. Nothing is added or removed after construction.
 */
using System;
using System.Collections.Generic;

namespace Animator.Model
{
    /// <summary>
    /// The animatable properties of the elements, one shared instance each.
    /// </summary>
    public class AnimatableProperties
    {
        /// <summary>
        /// Stays null until Instance is first read.
        /// </summary>
        private static AnimatableProperties instance;
        /// <summary>
        /// Keyed by PropName with the default string comparer, which is ordinal and case-sensitive:
        /// "Left" is found, but "left" (the HtmlName) is not.
        /// </summary>
        private readonly Dictionary<string, AnimatableProperty> properties = new Dictionary<string, AnimatableProperty>();

        /// <summary>
        /// In this table, hasTransition is true exactly for the entries in the Transition and
        /// Transforms groups, and false for every Changes entry. No entry uses the Events group.
        /// </summary>
        private AnimatableProperties()
        {
            // Position and size move smoothly.
            Add("Left", "Left", "left", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("Top", "Top", "top", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("Width", "Width", "width", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("Height", "Height", "height", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            // The PropName contains the character é, so a lookup must use the same spelling. The
            // value type is BezierPoint, not a number.
            Add("Bézier", "Bézier", "bezier", typeof(BezierPoint), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("Opacity", "Opacity", "opacity", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            // ZIndex and Visible hold an int and a bool, so they jump at their keyframe instead of
            // moving.
            Add("ZIndex", "Z-Index", "z-index", typeof(int), AnimatableProperty.HtmlGroupTypes.Changes, false);
            Add("Visible", "Visible", "visibility", typeof(bool), AnimatableProperty.HtmlGroupTypes.Changes, false);

            // Rotation and skew are parts of the CSS transform.
            Add("DrehungX", "Rotation X", "rotateX", typeof(double), AnimatableProperty.HtmlGroupTypes.Transforms, true);
            // For the Transforms group, HtmlName is the name of a CSS transform function (rotateY,
            // skewX), not a CSS property.
            Add("DrehungY", "Rotation Y", "rotateY", typeof(double), AnimatableProperty.HtmlGroupTypes.Transforms, true);
            Add("DrehungZ", "Rotation Z", "rotateZ", typeof(double), AnimatableProperty.HtmlGroupTypes.Transforms, true);
            Add("NeigungX", "Skew X", "skewX", typeof(double), AnimatableProperty.HtmlGroupTypes.Transforms, true);
            Add("NeigungY", "Skew Y", "skewY", typeof(double), AnimatableProperty.HtmlGroupTypes.Transforms, true);

            // Background
            Add("FillStyle", "Fill style", "fill-style", typeof(FillStyles), AnimatableProperty.HtmlGroupTypes.Changes, false);
            // The value is a colour string, but the flags still put it in the Transition group
            // with hasTransition true.
            Add("BackgroundColor", "Background color", "background-color", typeof(string), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("BackgroundImagePath", "Background image", "background-image", typeof(string), AnimatableProperty.HtmlGroupTypes.Changes, false);
            Add("GradientColor1", "Gradient color 1", "gradient-color1", typeof(string), AnimatableProperty.HtmlGroupTypes.Changes, false);
            Add("GradientColor2", "Gradient color 2", "gradient-color2", typeof(string), AnimatableProperty.HtmlGroupTypes.Changes, false);
            Add("GradientAngle", "Gradient angle", "gradient-angle", typeof(double), AnimatableProperty.HtmlGroupTypes.Changes, false);

            // Text
            Add("InnerHtml", "Text", "innerHTML", typeof(string), AnimatableProperty.HtmlGroupTypes.Changes, false);
            Add("TextColor", "Text color", "color", typeof(string), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("FontFamily", "Font", "font-family", typeof(string), AnimatableProperty.HtmlGroupTypes.Changes, false);
            Add("FontSize", "Font size", "font-size", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("LineHeight", "Line height", "line-height", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("LetterSpacing", "Letter spacing", "letter-spacing", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("WordSpacing", "Word spacing", "word-spacing", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("TextAlign", "Text alignment", "text-align", typeof(string), AnimatableProperty.HtmlGroupTypes.Changes, false);
            // Bold, Italic and Underline hold a bool. HtmlName names the CSS property that the
            // bool switches.
            Add("Bold", "Bold", "font-weight", typeof(bool), AnimatableProperty.HtmlGroupTypes.Changes, false);
            Add("Italic", "Italic", "font-style", typeof(bool), AnimatableProperty.HtmlGroupTypes.Changes, false);
            Add("Underline", "Underline", "text-decoration", typeof(bool), AnimatableProperty.HtmlGroupTypes.Changes, false);

            // Shadows and reflection
            Add("ShadowXOffset", "Shadow x offset", "box-shadow-x", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("ShadowYOffset", "Shadow y offset", "box-shadow-y", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("ShadowBlurRadius", "Shadow blur", "box-shadow-blur", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("ShadowColor", "Shadow color", "box-shadow-color", typeof(string), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("TextShadowXOffset", "Text shadow x offset", "text-shadow-x", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("TextShadowYOffset", "Text shadow y offset", "text-shadow-y", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("TextShadowBlurRadius", "Text shadow blur", "text-shadow-blur", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            Add("TextShadowColor", "Text shadow color", "text-shadow-color", typeof(string), AnimatableProperty.HtmlGroupTypes.Transition, true);
            // The reflection values are doubles but change only at their keyframe.
            Add("ReflectionDepth", "Reflection depth", "box-reflect-depth", typeof(double), AnimatableProperty.HtmlGroupTypes.Changes, false);
            Add("ReflectionOffset", "Reflection offset", "box-reflect-offset", typeof(double), AnimatableProperty.HtmlGroupTypes.Changes, false);

            // Border and padding
            foreach (string side in new[] { "Top", "Left", "Right", "Bottom" })
            {
                // Example for side "Left": css is "left", so this adds BorderColorLeft with
                // "Border color left" and "border-left-color". It also adds BorderWidthLeft,
                // BorderStyleLeft and PaddingLeft, giving sixteen entries over the four sides.
                string css = side.ToLower();
                Add("BorderColor" + side, "Border color " + css, "border-" + css + "-color", typeof(string), AnimatableProperty.HtmlGroupTypes.Transition, true);
                Add("BorderWidth" + side, "Border width " + css, "border-" + css + "-width", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
                Add("BorderStyle" + side, "Border style " + css, "border-" + css + "-style", typeof(string), AnimatableProperty.HtmlGroupTypes.Changes, false);
                Add("Padding" + side, "Padding " + css, "padding-" + css, typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            }
            foreach (string corner in new[] { "TopLeft", "TopRight", "BottomLeft", "BottomRight" })
            {
                // "TopLeft" starts with "Top", so Substring(3) gives "Left" and css becomes
                // "top-left", which leads to "border-top-left-radius". "BottomRight" takes
                // Substring(6) and gives "bottom-right".
                string css = corner.StartsWith("Top") ? "top-" + corner.Substring(3).ToLower() : "bottom-" + corner.Substring(6).ToLower();
                Add("BorderRadius" + corner, "Border radius " + css, "border-" + css + "-radius", typeof(double), AnimatableProperty.HtmlGroupTypes.Transition, true);
            }

            // Geometry, media
            Add("GeometryData", "Geometry", "geometry", typeof(GeometryData), AnimatableProperty.HtmlGroupTypes.Changes, false);
            // Playing holds a bool and is set at once, like the other Changes entries.
            Add("Playing", "Playing", "playing", typeof(bool), AnimatableProperty.HtmlGroupTypes.Changes, false);
        }

        /// <summary>
        /// The first read builds the whole table; every later read returns that same object.
        /// </summary>
        public static AnimatableProperties Instance
        {
            get
            {
                if (instance == null)
                    instance = new AnimatableProperties();
                return instance;
            }
        }

        /// <summary>
        /// Dictionary.Add throws an ArgumentException on a repeated propName, so registering the
        /// same name twice makes the constructor fail. The object stored here is the one
        /// GetPropertyByName returns.
        /// </summary>
        private void Add(string propName, string displayName, string htmlName, Type propType, AnimatableProperty.HtmlGroupTypes group, bool hasTransition)
        {
            properties.Add(propName, new AnimatableProperty()
            {
                PropName = propName,
                DisplayName = displayName,
                HtmlName = htmlName,
                PropType = propType,
                HtmlGroupType = group,
                HasTransition = hasTransition
            });
        }

        /// <summary>
        /// The shared property of that name, or null for an unknown name.
        /// </summary>
        public AnimatableProperty GetPropertyByName(string propName)
        {
            AnimatableProperty property;
            // The null check comes first because TryGetValue throws on a null key. With it, both
            // null and unknown names fall through to return null.
            if (propName != null && properties.TryGetValue(propName, out property))
                return property;
            return null;
        }
    }
}
