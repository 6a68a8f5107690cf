/*
 * Backs the border editor. BorderStyleViewModel wraps each CSS border style as a list entry, and
 * UserControlBorderViewModel holds one nullable value per side or corner for style, width, colour,
 * padding and radius. Every property setter goes through Set, which updates the field and raises
 * PropertyChanged, except that a null written outside loading changes the field silently.
 * GetBorderStyle turns a CSS keyword back into one of the shared list entries, so a selected style
 * compares by reference with an entry of BorderStyles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace Animator.View
{
    /// <summary>
    /// A CSS border style offered in the border editor.
    /// </summary>
    public class BorderStyleViewModel
    {
        /// <summary>
        /// The names follow the CSS border-style keywords. ToString lowercases them, so they must
        /// keep their CSS spelling for GetBorderStyle to match.
        /// </summary>
        public enum BorderStyles
        {
            None, Hidden, Solid, Dotted, Dashed, Double, Groove, Ridge, Inset, Outset
        }

        public BorderStyleViewModel(BorderStyles styleDef)
        {
            StyleDef = styleDef;
        }

        public BorderStyles StyleDef { get; private set; }

        public override string ToString()
        {
            // Lowercasing turns, for example, Double into "double", the keyword used in CSS.
            return StyleDef.ToString().ToLower();
        }
    }

    /// <summary>
    /// The values of the border editor (style, width, colour, padding and corner radius per
    /// side). A null value means the selected elements differ. IsLoading is set while the
    /// properties panel fills the values in.
    /// </summary>
    public class UserControlBorderViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each field is null while the selected elements disagree on that side. The style fields
        /// hold entries of BorderStyles, not fresh instances.
        /// </summary>
        private BorderStyleViewModel borderStyle_Left, borderStyle_Top, borderStyle_Right, borderStyle_Bottom;
        private int? thickness_Left, thickness_Top, thickness_Right, thickness_Bottom;
        private int? padding_Left, padding_Top, padding_Right, padding_Bottom;
        private int? radius_TopLeft, radius_TopRight, radius_BottomRight, radius_BottomLeft;
        private Color? color_Left, color_Top, color_Right, color_Bottom;

        public event PropertyChangedEventHandler PropertyChanged;

        public UserControlBorderViewModel()
        {
            // There is one entry per enum value in value order, None first and Outset last. The
            // list is built once, so its entries keep their identity for selection and comparison.
            BorderStyles = Enum.GetValues(typeof(BorderStyleViewModel.BorderStyles)).Cast<BorderStyleViewModel.BorderStyles>()
                .Select(x => new BorderStyleViewModel(x)).ToList();
        }

        /// <summary>
        /// While this is true, Set also reports a change to null, so the panel can show the mixed
        /// state. Otherwise a null is stored without notice.
        /// </summary>
        public bool IsLoading { get; set; }

        public List<BorderStyleViewModel> BorderStyles { get; private set; }

        /// <summary>
        /// The entry of the list for a CSS border style; null for an unknown style.
        /// </summary>
        public BorderStyleViewModel GetBorderStyle(string css)
        {
            // The input is trimmed and compared ignoring case, so " Dashed " finds the dashed
            // entry. A null input is read as an empty string.
            return BorderStyles.FirstOrDefault(x => string.Equals(x.ToString(), (css ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public BorderStyleViewModel BorderStyle_Left { get { return borderStyle_Left; } set { Set(ref borderStyle_Left, value, "BorderStyle_Left"); } }
        public BorderStyleViewModel BorderStyle_Top { get { return borderStyle_Top; } set { Set(ref borderStyle_Top, value, "BorderStyle_Top"); } }
        public BorderStyleViewModel BorderStyle_Right { get { return borderStyle_Right; } set { Set(ref borderStyle_Right, value, "BorderStyle_Right"); } }
        public BorderStyleViewModel BorderStyle_Bottom { get { return borderStyle_Bottom; } set { Set(ref borderStyle_Bottom, value, "BorderStyle_Bottom"); } }

        public int? Thickness_Left { get { return thickness_Left; } set { Set(ref thickness_Left, value, "Thickness_Left"); } }
        public int? Thickness_Top { get { return thickness_Top; } set { Set(ref thickness_Top, value, "Thickness_Top"); } }
        public int? Thickness_Right { get { return thickness_Right; } set { Set(ref thickness_Right, value, "Thickness_Right"); } }
        public int? Thickness_Bottom { get { return thickness_Bottom; } set { Set(ref thickness_Bottom, value, "Thickness_Bottom"); } }

        public Color? Color_Left { get { return color_Left; } set { Set(ref color_Left, value, "Color_Left"); } }
        public Color? Color_Top { get { return color_Top; } set { Set(ref color_Top, value, "Color_Top"); } }
        public Color? Color_Right { get { return color_Right; } set { Set(ref color_Right, value, "Color_Right"); } }
        public Color? Color_Bottom { get { return color_Bottom; } set { Set(ref color_Bottom, value, "Color_Bottom"); } }

        public int? Padding_Left { get { return padding_Left; } set { Set(ref padding_Left, value, "Padding_Left"); } }
        public int? Padding_Top { get { return padding_Top; } set { Set(ref padding_Top, value, "Padding_Top"); } }
        public int? Padding_Right { get { return padding_Right; } set { Set(ref padding_Right, value, "Padding_Right"); } }
        public int? Padding_Bottom { get { return padding_Bottom; } set { Set(ref padding_Bottom, value, "Padding_Bottom"); } }

        public int? Radius_TopLeft { get { return radius_TopLeft; } set { Set(ref radius_TopLeft, value, "Radius_TopLeft"); } }
        public int? Radius_TopRight { get { return radius_TopRight; } set { Set(ref radius_TopRight, value, "Radius_TopRight"); } }
        public int? Radius_BottomRight { get { return radius_BottomRight; } set { Set(ref radius_BottomRight, value, "Radius_BottomRight"); } }
        public int? Radius_BottomLeft { get { return radius_BottomLeft; } set { Set(ref radius_BottomLeft, value, "Radius_BottomLeft"); } }

        /// <summary>
        /// A change is reported only for a new value; null (mixed) is never written back.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            // When the value is the same, the field is not written and no event is raised, so
            // setting Thickness_Left to 2 twice raises PropertyChanged once.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            // Example: outside loading, Thickness_Left going from 2 to null stores null and raises
            // nothing. While IsLoading is set, the same change raises the event.
            if (value == null && !IsLoading) return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
