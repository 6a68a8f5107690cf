/*
 * Keeps one stage element's own property values and makes each edit undoable. Each undoable setter
 * returns early on an equal value, then passes the property name, old value and new value to
 * DefaultChangeFactory.OnChanging, which reaches the undo root through GetUndoRoot, then stores
 * the field and raises FirePropertyChanged. The constructor and InitDefaults write fields directly
 * instead, so a new element starts with no undo entries. GetDefaultValueByProperty and CreateClone
 * both work by reflection over public properties, so a property renamed away from the PropName an
 * animation uses silently falls back to its type default. DoAfterLoad has to run after
 * deserialization.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// Base of every stage element. Holds the static value of each animatable property; a
    /// storyboard's animations override these values over time.
    /// </summary>
    [Serializable()]
    public class Element : ModelBase, ISupportsUndo, ICloneable
    {
        #region Constructor

        /// <summary>
        /// Standard ctor
        /// </summary>
        public Element()
        {
            // Each new element gets its own id. Clones replace theirs as well.
            Id = Guid.NewGuid();
            // Derived constructors run after this body, so a subclass can overwrite any of these
            // defaults in its own constructor; until then every element kind starts from the same
            // values.
            InitDefaults();
        }

        /// <summary>
        /// Only the listed fields get values here; all others keep their C# defaults. Left, Top,
        /// ZIndex, the rotations, skews, gradient angle, shadow and reflection values, border
        /// widths, radii and paddings are 0. Name, InnerHtml, BackgroundImagePath and the event
        /// parameters are null, the flags are false, and ParentId is Guid.Empty, so a new element
        /// is in no group. A new element is therefore a fully opaque 100 by 100 box at 0,0.
        /// </summary>
        private void InitDefaults()
        {
            // The fields are written directly, so setting the defaults creates no undo entries.
            width = 100d;
            height = 100d;
            opacity = 1d;
            visible = true;
            isVisibleInProg = true;
            fillStyle = FillStyles.None;
            // Colors are plain strings; no setter checks their format. A new element starts with
            // white background and gradient start, a black gradient end, and black text, shadows
            // and borders.
            backgroundColor = "#ffffff";
            gradientColor1 = "#ffffff";
            gradientColor2 = "#000000";
            textColor = "#000000";
            fontFamily = "Arial";
            fontSize = 12d;
            lineHeight = 1.2d;
            textAlign = "left";
            shadowColor = "#000000";
            textShadowColor = "#000000";
            // Chained assignment gives all four sides "#000000", and the next line gives all four
            // "solid". The border widths are not set and stay 0, so each side starts with a color
            // and a style but no thickness.
            borderColorTop = borderColorLeft = borderColorRight = borderColorBottom = "#000000";
            borderStyleTop = borderStyleLeft = borderStyleRight = borderStyleBottom = "solid";
            // All five mouse event kinds start at EventTypes.None. Their Param strings stay null,
            // and the click transition stays null with a duration of 0.
            onMouseClick = EventTypes.None;
            onMouseOver = EventTypes.None;
            onMouseOut = EventTypes.None;
            onMouseDown = EventTypes.None;
            onMouseUp = EventTypes.None;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Free text; nothing here enforces uniqueness. When it is null or empty, ToString falls
        /// back to TypeDisplayname.
        /// </summary>
        private string name;
        /// <summary>
        /// Displayed name of this element
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // The guard keeps a repeated assignment of the same value from adding an undo
                // entry or a notification. OnChanging runs before the field is overwritten because
                // it needs the old value that an undo restores. Every undoable setter below keeps
                // this order: guard, OnChanging, store, notify.
                if (name == value) return;
                DefaultChangeFactory.OnChanging(this, "Name", name, value);
                name = value;
                FirePropertyChanged("Name");
            }
        }

        private Scene scene;
        /// <summary>
        /// Scene containing this element (not recorded for undo, like Scene.Project)
        /// </summary>
        public Scene Scene
        {
            get { return scene; }
            set
            {
                // Unlike the other setters, only the notification follows. Moving an element
                // between scenes is therefore invisible to undo, and an undo never moves it back.
                if (scene == value) return;
                scene = value;
                FirePropertyChanged("Scene");
            }
        }

        /// <summary>
        /// Holds the group's Id rather than a reference to it, so the group is found by matching
        /// this value against element Ids. CreateClone copies it unchanged.
        /// </summary>
        private Guid parentId;
        /// <summary>
        /// Id of the ElementGroup this element belongs to, Guid.Empty if none
        /// </summary>
        public Guid ParentId
        {
            get { return parentId; }
            set
            {
                if (parentId == value) return;
                DefaultChangeFactory.OnChanging(this, "ParentId", parentId, value);
                parentId = value;
                FirePropertyChanged("ParentId");
            }
        }

        /// <summary>
        /// The lock is only stored here. The Left and Top setters don't consult it, so any code
        /// that moves elements has to check IsLocked itself.
        /// </summary>
        private bool isLocked;
        /// <summary>
        /// A locked element can't be moved on the stage
        /// </summary>
        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                if (isLocked == value) return;
                DefaultChangeFactory.OnChanging(this, "IsLocked", isLocked, value);
                isLocked = value;
                FirePropertyChanged("IsLocked");
            }
        }

        private bool isExpanded;
        /// <summary>
        /// Expanded state in the element tree
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // Although this is tree view state, it goes through OnChanging, so expanding or
                // collapsing a node is recorded like a property edit.
                if (isExpanded == value) return;
                DefaultChangeFactory.OnChanging(this, "IsExpanded", isExpanded, value);
                isExpanded = value;
                FirePropertyChanged("IsExpanded");
            }
        }

        private bool isInEditMode;
        /// <summary>
        /// The element's text is being edited on the stage
        /// </summary>
        public bool IsInEditMode
        {
            get { return isInEditMode; }
            set
            {
                // There is no undo call, so entering or leaving text editing is never an undo
                // step. DoAfterLoad also clears the field directly after loading.
                if (isInEditMode == value) return;
                isInEditMode = value;
                FirePropertyChanged("IsInEditMode");
            }
        }

        private bool isVisibleInProg;
        /// <summary>
        /// Shown on the editor stage
        /// </summary>
        public bool IsVisibleInProg
        {
            get { return isVisibleInProg; }
            set
            {
                // Separate from Visible, and both start true. Switching this one is recorded for
                // undo like any other property.
                if (isVisibleInProg == value) return;
                DefaultChangeFactory.OnChanging(this, "IsVisibleInProg", isVisibleInProg, value);
                isVisibleInProg = value;
                FirePropertyChanged("IsVisibleInProg");
            }
        }

        private bool hasAnimations;
        /// <summary>
        /// Set by the editor when the element has keyframes
        /// </summary>
        public bool HasAnimations
        {
            get { return hasAnimations; }
            set
            {
                // There is no undo call, so undoing a keyframe change does not restore this flag
                // by itself. It stays as the last code that set it left it.
                if (hasAnimations == value) return;
                hasAnimations = value;
                FirePropertyChanged("HasAnimations");
            }
        }

        private BezierPoint bezierStart;
        /// <summary>
        /// Start point of a Bézier path of this element
        /// </summary>
        public BezierPoint BezierStart
        {
            get { return bezierStart; }
            set
            {
                // Only replacing the BezierPoint object passes through this setter. Changing a
                // value inside the existing object records nothing here.
                if (bezierStart == value) return;
                DefaultChangeFactory.OnChanging(this, "BezierStart", bezierStart, value);
                bezierStart = value;
                FirePropertyChanged("BezierStart");
            }
        }

        #endregion

        #region Position and size
        private double left;
        /// <summary>
        /// Left, Top, Width and Height accept any double, negative sizes included; nothing in this
        /// region clamps or validates a value.
        /// </summary>
        public double Left
        {
            get { return left; }
            set
            {
                // For doubles, == is false when both sides are NaN, so assigning NaN again still
                // passes the guard and records another change.
                if (left == value) return;
                DefaultChangeFactory.OnChanging(this, "Left", left, value);
                left = value;
                FirePropertyChanged("Left");
            }
        }

        private double top;
        public double Top
        {
            get { return top; }
            set
            {
                if (top == value) return;
                DefaultChangeFactory.OnChanging(this, "Top", top, value);
                top = value;
                FirePropertyChanged("Top");
            }
        }

        private double width;
        public double Width
        {
            get { return width; }
            set
            {
                if (width == value) return;
                DefaultChangeFactory.OnChanging(this, "Width", width, value);
                width = value;
                FirePropertyChanged("Width");
            }
        }

        private double height;
        public double Height
        {
            get { return height; }
            set
            {
                if (height == value) return;
                DefaultChangeFactory.OnChanging(this, "Height", height, value);
                height = value;
                FirePropertyChanged("Height");
            }
        }

        private int zIndex;
        /// <summary>
        /// Every new element starts at 0, so the constructor sets no stacking order among newly
        /// created elements.
        /// </summary>
        public int ZIndex
        {
            get { return zIndex; }
            set
            {
                if (zIndex == value) return;
                DefaultChangeFactory.OnChanging(this, "ZIndex", zIndex, value);
                zIndex = value;
                FirePropertyChanged("ZIndex");
            }
        }

        private double opacity;
        /// <summary>
        /// Starts at 1. A value outside 0..1, such as 1.5, is stored as given.
        /// </summary>
        public double Opacity
        {
            get { return opacity; }
            set
            {
                if (opacity == value) return;
                DefaultChangeFactory.OnChanging(this, "Opacity", opacity, value);
                opacity = value;
                FirePropertyChanged("Opacity");
            }
        }

        private bool visible;
        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value) return;
                DefaultChangeFactory.OnChanging(this, "Visible", visible, value);
                visible = value;
                FirePropertyChanged("Visible");
            }
        }

        private double drehungX;
        /// <summary>
        /// Rotation around the x axis in degrees
        /// </summary>
        public double DrehungX
        {
            get { return drehungX; }
            set
            {
                // Degrees are stored as given, not normalized: 370 stays 370 and is not folded to
                // 10. The same holds for the other rotations and both skews.
                if (drehungX == value) return;
                DefaultChangeFactory.OnChanging(this, "DrehungX", drehungX, value);
                drehungX = value;
                FirePropertyChanged("DrehungX");
            }
        }

        private double drehungY;
        /// <summary>
        /// Rotation around the y axis in degrees
        /// </summary>
        public double DrehungY
        {
            get { return drehungY; }
            set
            {
                if (drehungY == value) return;
                DefaultChangeFactory.OnChanging(this, "DrehungY", drehungY, value);
                drehungY = value;
                FirePropertyChanged("DrehungY");
            }
        }

        private double drehungZ;
        /// <summary>
        /// Rotation in the stage plane in degrees
        /// </summary>
        public double DrehungZ
        {
            get { return drehungZ; }
            set
            {
                if (drehungZ == value) return;
                DefaultChangeFactory.OnChanging(this, "DrehungZ", drehungZ, value);
                drehungZ = value;
                FirePropertyChanged("DrehungZ");
            }
        }

        private double neigungX;
        /// <summary>
        /// Skew along the x axis in degrees
        /// </summary>
        public double NeigungX
        {
            get { return neigungX; }
            set
            {
                if (neigungX == value) return;
                DefaultChangeFactory.OnChanging(this, "NeigungX", neigungX, value);
                neigungX = value;
                FirePropertyChanged("NeigungX");
            }
        }

        private double neigungY;
        /// <summary>
        /// Skew along the y axis in degrees
        /// </summary>
        public double NeigungY
        {
            get { return neigungY; }
            set
            {
                if (neigungY == value) return;
                DefaultChangeFactory.OnChanging(this, "NeigungY", neigungY, value);
                neigungY = value;
                FirePropertyChanged("NeigungY");
            }
        }
        #endregion

        #region Background
        private FillStyles fillStyle;
        /// <summary>
        /// Starts at FillStyles.None while BackgroundColor and both gradient colors already hold
        /// defaults, so those values exist before a fill style that uses them is chosen.
        /// </summary>
        public FillStyles FillStyle
        {
            get { return fillStyle; }
            set
            {
                if (fillStyle == value) return;
                DefaultChangeFactory.OnChanging(this, "FillStyle", fillStyle, value);
                fillStyle = value;
                FirePropertyChanged("FillStyle");
            }
        }

        private string backgroundColor;
        /// <summary>
        /// Background color as "#RRGGBB"
        /// </summary>
        public string BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                if (backgroundColor == value) return;
                DefaultChangeFactory.OnChanging(this, "BackgroundColor", backgroundColor, value);
                backgroundColor = value;
                FirePropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// Null on a new element. Only the file name is kept; the media directory is joined to it
        /// where the file is read, as Effect_FallingLeaves does with
        /// StorageHelper.GetProjectMediaDir for its image.
        /// </summary>
        private string backgroundImagePath;
        /// <summary>
        /// File name of the background image in the project's media directory
        /// </summary>
        public string BackgroundImagePath
        {
            get { return backgroundImagePath; }
            set
            {
                if (backgroundImagePath == value) return;
                DefaultChangeFactory.OnChanging(this, "BackgroundImagePath", backgroundImagePath, value);
                backgroundImagePath = value;
                FirePropertyChanged("BackgroundImagePath");
            }
        }

        private string gradientColor1;
        public string GradientColor1
        {
            get { return gradientColor1; }
            set
            {
                if (gradientColor1 == value) return;
                DefaultChangeFactory.OnChanging(this, "GradientColor1", gradientColor1, value);
                gradientColor1 = value;
                FirePropertyChanged("GradientColor1");
            }
        }

        private string gradientColor2;
        public string GradientColor2
        {
            get { return gradientColor2; }
            set
            {
                if (gradientColor2 == value) return;
                DefaultChangeFactory.OnChanging(this, "GradientColor2", gradientColor2, value);
                gradientColor2 = value;
                FirePropertyChanged("GradientColor2");
            }
        }

        /// <summary>
        /// Starts at 0 and, like the rotations, is stored without normalization.
        /// </summary>
        private double gradientAngle;
        public double GradientAngle
        {
            get { return gradientAngle; }
            set
            {
                if (gradientAngle == value) return;
                DefaultChangeFactory.OnChanging(this, "GradientAngle", gradientAngle, value);
                gradientAngle = value;
                FirePropertyChanged("GradientAngle");
            }
        }
        #endregion

        #region Text
        private string innerHtml;
        /// <summary>
        /// A raw markup string, null on a new element. The setter stores it as given, without
        /// checking or escaping.
        /// </summary>
        public string InnerHtml
        {
            get { return innerHtml; }
            set
            {
                if (innerHtml == value) return;
                DefaultChangeFactory.OnChanging(this, "InnerHtml", innerHtml, value);
                innerHtml = value;
                FirePropertyChanged("InnerHtml");
            }
        }

        private string textColor;
        public string TextColor
        {
            get { return textColor; }
            set
            {
                if (textColor == value) return;
                DefaultChangeFactory.OnChanging(this, "TextColor", textColor, value);
                textColor = value;
                FirePropertyChanged("TextColor");
            }
        }

        private string fontFamily;
        public string FontFamily
        {
            get { return fontFamily; }
            set
            {
                if (fontFamily == value) return;
                DefaultChangeFactory.OnChanging(this, "FontFamily", fontFamily, value);
                fontFamily = value;
                FirePropertyChanged("FontFamily");
            }
        }

        private double fontSize;
        /// <summary>
        /// Starts at 12, and LineHeight at 1.2. Like the spacing values below, neither is range
        /// checked, so 0 or negative values are accepted.
        /// </summary>
        public double FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize == value) return;
                DefaultChangeFactory.OnChanging(this, "FontSize", fontSize, value);
                fontSize = value;
                FirePropertyChanged("FontSize");
            }
        }

        private double lineHeight;
        public double LineHeight
        {
            get { return lineHeight; }
            set
            {
                if (lineHeight == value) return;
                DefaultChangeFactory.OnChanging(this, "LineHeight", lineHeight, value);
                lineHeight = value;
                FirePropertyChanged("LineHeight");
            }
        }

        private double letterSpacing;
        public double LetterSpacing
        {
            get { return letterSpacing; }
            set
            {
                if (letterSpacing == value) return;
                DefaultChangeFactory.OnChanging(this, "LetterSpacing", letterSpacing, value);
                letterSpacing = value;
                FirePropertyChanged("LetterSpacing");
            }
        }

        private double wordSpacing;
        public double WordSpacing
        {
            get { return wordSpacing; }
            set
            {
                if (wordSpacing == value) return;
                DefaultChangeFactory.OnChanging(this, "WordSpacing", wordSpacing, value);
                wordSpacing = value;
                FirePropertyChanged("WordSpacing");
            }
        }

        private string textAlign;
        /// <summary>
        /// A free string starting as "left"; no setter restricts it to a fixed set of values.
        /// </summary>
        public string TextAlign
        {
            get { return textAlign; }
            set
            {
                if (textAlign == value) return;
                DefaultChangeFactory.OnChanging(this, "TextAlign", textAlign, value);
                textAlign = value;
                FirePropertyChanged("TextAlign");
            }
        }

        private bool bold;
        /// <summary>
        /// Bold, Italic and Underline start false.
        /// </summary>
        public bool Bold
        {
            get { return bold; }
            set
            {
                if (bold == value) return;
                DefaultChangeFactory.OnChanging(this, "Bold", bold, value);
                bold = value;
                FirePropertyChanged("Bold");
            }
        }

        private bool italic;
        public bool Italic
        {
            get { return italic; }
            set
            {
                if (italic == value) return;
                DefaultChangeFactory.OnChanging(this, "Italic", italic, value);
                italic = value;
                FirePropertyChanged("Italic");
            }
        }

        private bool underline;
        public bool Underline
        {
            get { return underline; }
            set
            {
                if (underline == value) return;
                DefaultChangeFactory.OnChanging(this, "Underline", underline, value);
                underline = value;
                FirePropertyChanged("Underline");
            }
        }
        #endregion

        #region Shadow and reflection
        private double shadowXOffset;
        /// <summary>
        /// The box shadow values (offsets, blur, color) are separate from the TextShadow values
        /// below. All offsets and blur radii start at 0 with a black color.
        /// </summary>
        public double ShadowXOffset
        {
            get { return shadowXOffset; }
            set
            {
                if (shadowXOffset == value) return;
                DefaultChangeFactory.OnChanging(this, "ShadowXOffset", shadowXOffset, value);
                shadowXOffset = value;
                FirePropertyChanged("ShadowXOffset");
            }
        }

        private double shadowYOffset;
        public double ShadowYOffset
        {
            get { return shadowYOffset; }
            set
            {
                if (shadowYOffset == value) return;
                DefaultChangeFactory.OnChanging(this, "ShadowYOffset", shadowYOffset, value);
                shadowYOffset = value;
                FirePropertyChanged("ShadowYOffset");
            }
        }

        private double shadowBlurRadius;
        public double ShadowBlurRadius
        {
            get { return shadowBlurRadius; }
            set
            {
                if (shadowBlurRadius == value) return;
                DefaultChangeFactory.OnChanging(this, "ShadowBlurRadius", shadowBlurRadius, value);
                shadowBlurRadius = value;
                FirePropertyChanged("ShadowBlurRadius");
            }
        }

        private string shadowColor;
        public string ShadowColor
        {
            get { return shadowColor; }
            set
            {
                if (shadowColor == value) return;
                DefaultChangeFactory.OnChanging(this, "ShadowColor", shadowColor, value);
                shadowColor = value;
                FirePropertyChanged("ShadowColor");
            }
        }

        private double textShadowXOffset;
        public double TextShadowXOffset
        {
            get { return textShadowXOffset; }
            set
            {
                if (textShadowXOffset == value) return;
                DefaultChangeFactory.OnChanging(this, "TextShadowXOffset", textShadowXOffset, value);
                textShadowXOffset = value;
                FirePropertyChanged("TextShadowXOffset");
            }
        }

        private double textShadowYOffset;
        public double TextShadowYOffset
        {
            get { return textShadowYOffset; }
            set
            {
                if (textShadowYOffset == value) return;
                DefaultChangeFactory.OnChanging(this, "TextShadowYOffset", textShadowYOffset, value);
                textShadowYOffset = value;
                FirePropertyChanged("TextShadowYOffset");
            }
        }

        private double textShadowBlurRadius;
        public double TextShadowBlurRadius
        {
            get { return textShadowBlurRadius; }
            set
            {
                if (textShadowBlurRadius == value) return;
                DefaultChangeFactory.OnChanging(this, "TextShadowBlurRadius", textShadowBlurRadius, value);
                textShadowBlurRadius = value;
                FirePropertyChanged("TextShadowBlurRadius");
            }
        }

        private string textShadowColor;
        public string TextShadowColor
        {
            get { return textShadowColor; }
            set
            {
                if (textShadowColor == value) return;
                DefaultChangeFactory.OnChanging(this, "TextShadowColor", textShadowColor, value);
                textShadowColor = value;
                FirePropertyChanged("TextShadowColor");
            }
        }

        private double reflectionDepth;
        /// <summary>
        /// Both reflection values start at 0.
        /// </summary>
        public double ReflectionDepth
        {
            get { return reflectionDepth; }
            set
            {
                if (reflectionDepth == value) return;
                DefaultChangeFactory.OnChanging(this, "ReflectionDepth", reflectionDepth, value);
                reflectionDepth = value;
                FirePropertyChanged("ReflectionDepth");
            }
        }

        private double reflectionOffset;
        public double ReflectionOffset
        {
            get { return reflectionOffset; }
            set
            {
                if (reflectionOffset == value) return;
                DefaultChangeFactory.OnChanging(this, "ReflectionOffset", reflectionOffset, value);
                reflectionOffset = value;
                FirePropertyChanged("ReflectionOffset");
            }
        }
        #endregion

        #region Border
        private string borderColorTop;
        public string BorderColorTop
        {
            get { return borderColorTop; }
            set
            {
                if (borderColorTop == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderColorTop", borderColorTop, value);
                borderColorTop = value;
                FirePropertyChanged("BorderColorTop");
            }
        }

        private string borderColorLeft;
        public string BorderColorLeft
        {
            get { return borderColorLeft; }
            set
            {
                if (borderColorLeft == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderColorLeft", borderColorLeft, value);
                borderColorLeft = value;
                FirePropertyChanged("BorderColorLeft");
            }
        }

        private string borderColorRight;
        public string BorderColorRight
        {
            get { return borderColorRight; }
            set
            {
                if (borderColorRight == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderColorRight", borderColorRight, value);
                borderColorRight = value;
                FirePropertyChanged("BorderColorRight");
            }
        }

        private string borderColorBottom;
        public string BorderColorBottom
        {
            get { return borderColorBottom; }
            set
            {
                if (borderColorBottom == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderColorBottom", borderColorBottom, value);
                borderColorBottom = value;
                FirePropertyChanged("BorderColorBottom");
            }
        }

        private double borderWidthTop;
        public double BorderWidthTop
        {
            get { return borderWidthTop; }
            set
            {
                if (borderWidthTop == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderWidthTop", borderWidthTop, value);
                borderWidthTop = value;
                FirePropertyChanged("BorderWidthTop");
            }
        }

        private double borderWidthLeft;
        public double BorderWidthLeft
        {
            get { return borderWidthLeft; }
            set
            {
                if (borderWidthLeft == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderWidthLeft", borderWidthLeft, value);
                borderWidthLeft = value;
                FirePropertyChanged("BorderWidthLeft");
            }
        }

        private double borderWidthRight;
        public double BorderWidthRight
        {
            get { return borderWidthRight; }
            set
            {
                if (borderWidthRight == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderWidthRight", borderWidthRight, value);
                borderWidthRight = value;
                FirePropertyChanged("BorderWidthRight");
            }
        }

        private double borderWidthBottom;
        public double BorderWidthBottom
        {
            get { return borderWidthBottom; }
            set
            {
                if (borderWidthBottom == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderWidthBottom", borderWidthBottom, value);
                borderWidthBottom = value;
                FirePropertyChanged("BorderWidthBottom");
            }
        }

        private string borderStyleTop;
        /// <summary>
        /// Border styles are free strings starting as "solid"; each side is set and recorded for
        /// undo on its own.
        /// </summary>
        public string BorderStyleTop
        {
            get { return borderStyleTop; }
            set
            {
                if (borderStyleTop == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderStyleTop", borderStyleTop, value);
                borderStyleTop = value;
                FirePropertyChanged("BorderStyleTop");
            }
        }

        private string borderStyleLeft;
        public string BorderStyleLeft
        {
            get { return borderStyleLeft; }
            set
            {
                if (borderStyleLeft == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderStyleLeft", borderStyleLeft, value);
                borderStyleLeft = value;
                FirePropertyChanged("BorderStyleLeft");
            }
        }

        private string borderStyleRight;
        public string BorderStyleRight
        {
            get { return borderStyleRight; }
            set
            {
                if (borderStyleRight == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderStyleRight", borderStyleRight, value);
                borderStyleRight = value;
                FirePropertyChanged("BorderStyleRight");
            }
        }

        private string borderStyleBottom;
        public string BorderStyleBottom
        {
            get { return borderStyleBottom; }
            set
            {
                if (borderStyleBottom == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderStyleBottom", borderStyleBottom, value);
                borderStyleBottom = value;
                FirePropertyChanged("BorderStyleBottom");
            }
        }

        private double borderRadiusTopLeft;
        /// <summary>
        /// The four corner radii are independent doubles starting at 0.
        /// </summary>
        public double BorderRadiusTopLeft
        {
            get { return borderRadiusTopLeft; }
            set
            {
                if (borderRadiusTopLeft == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderRadiusTopLeft", borderRadiusTopLeft, value);
                borderRadiusTopLeft = value;
                FirePropertyChanged("BorderRadiusTopLeft");
            }
        }

        private double borderRadiusTopRight;
        public double BorderRadiusTopRight
        {
            get { return borderRadiusTopRight; }
            set
            {
                if (borderRadiusTopRight == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderRadiusTopRight", borderRadiusTopRight, value);
                borderRadiusTopRight = value;
                FirePropertyChanged("BorderRadiusTopRight");
            }
        }

        private double borderRadiusBottomLeft;
        public double BorderRadiusBottomLeft
        {
            get { return borderRadiusBottomLeft; }
            set
            {
                if (borderRadiusBottomLeft == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderRadiusBottomLeft", borderRadiusBottomLeft, value);
                borderRadiusBottomLeft = value;
                FirePropertyChanged("BorderRadiusBottomLeft");
            }
        }

        private double borderRadiusBottomRight;
        public double BorderRadiusBottomRight
        {
            get { return borderRadiusBottomRight; }
            set
            {
                if (borderRadiusBottomRight == value) return;
                DefaultChangeFactory.OnChanging(this, "BorderRadiusBottomRight", borderRadiusBottomRight, value);
                borderRadiusBottomRight = value;
                FirePropertyChanged("BorderRadiusBottomRight");
            }
        }

        private double paddingTop;
        /// <summary>
        /// Paddings start at 0 on every side and are not validated.
        /// </summary>
        public double PaddingTop
        {
            get { return paddingTop; }
            set
            {
                if (paddingTop == value) return;
                DefaultChangeFactory.OnChanging(this, "PaddingTop", paddingTop, value);
                paddingTop = value;
                FirePropertyChanged("PaddingTop");
            }
        }

        private double paddingLeft;
        public double PaddingLeft
        {
            get { return paddingLeft; }
            set
            {
                if (paddingLeft == value) return;
                DefaultChangeFactory.OnChanging(this, "PaddingLeft", paddingLeft, value);
                paddingLeft = value;
                FirePropertyChanged("PaddingLeft");
            }
        }

        private double paddingRight;
        public double PaddingRight
        {
            get { return paddingRight; }
            set
            {
                if (paddingRight == value) return;
                DefaultChangeFactory.OnChanging(this, "PaddingRight", paddingRight, value);
                paddingRight = value;
                FirePropertyChanged("PaddingRight");
            }
        }

        private double paddingBottom;
        public double PaddingBottom
        {
            get { return paddingBottom; }
            set
            {
                if (paddingBottom == value) return;
                DefaultChangeFactory.OnChanging(this, "PaddingBottom", paddingBottom, value);
                paddingBottom = value;
                FirePropertyChanged("PaddingBottom");
            }
        }
        #endregion

        #region OnEvents
        private EventTypes onMouseClick;
        /// <summary>
        /// Only the click event carries a Transition and a duration besides its parameter; the
        /// other four events carry just a parameter string.
        /// </summary>
        public EventTypes OnMouseClick
        {
            get { return onMouseClick; }
            set
            {
                if (onMouseClick == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseClick", onMouseClick, value);
                onMouseClick = value;
                FirePropertyChanged("OnMouseClick");
            }
        }

        private string onMouseClickParam;
        public string OnMouseClickParam
        {
            get { return onMouseClickParam; }
            set
            {
                if (onMouseClickParam == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseClickParam", onMouseClickParam, value);
                onMouseClickParam = value;
                FirePropertyChanged("OnMouseClickParam");
            }
        }

        private Transition onMouseClickTransition;
        public Transition OnMouseClickTransition
        {
            get { return onMouseClickTransition; }
            set
            {
                // Transitions are compared by reference here. A deserialized transition is a
                // different object from the shared one until DoAfterLoad swaps it, so before that
                // swap this guard treats equal-looking transitions as different.
                if (onMouseClickTransition == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseClickTransition", onMouseClickTransition, value);
                onMouseClickTransition = value;
                FirePropertyChanged("OnMouseClickTransition");
            }
        }

        private int onMouseClickTransDuration;
        /// <summary>
        /// An int starting at 0; it is not checked against the chosen transition.
        /// </summary>
        public int OnMouseClickTransDuration
        {
            get { return onMouseClickTransDuration; }
            set
            {
                if (onMouseClickTransDuration == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseClickTransDuration", onMouseClickTransDuration, value);
                onMouseClickTransDuration = value;
                FirePropertyChanged("OnMouseClickTransDuration");
            }
        }

        private EventTypes onMouseOver;
        public EventTypes OnMouseOver
        {
            get { return onMouseOver; }
            set
            {
                if (onMouseOver == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseOver", onMouseOver, value);
                onMouseOver = value;
                FirePropertyChanged("OnMouseOver");
            }
        }

        private string onMouseOverParam;
        public string OnMouseOverParam
        {
            get { return onMouseOverParam; }
            set
            {
                if (onMouseOverParam == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseOverParam", onMouseOverParam, value);
                onMouseOverParam = value;
                FirePropertyChanged("OnMouseOverParam");
            }
        }

        private EventTypes onMouseOut;
        public EventTypes OnMouseOut
        {
            get { return onMouseOut; }
            set
            {
                if (onMouseOut == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseOut", onMouseOut, value);
                onMouseOut = value;
                FirePropertyChanged("OnMouseOut");
            }
        }

        private string onMouseOutParam;
        public string OnMouseOutParam
        {
            get { return onMouseOutParam; }
            set
            {
                if (onMouseOutParam == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseOutParam", onMouseOutParam, value);
                onMouseOutParam = value;
                FirePropertyChanged("OnMouseOutParam");
            }
        }

        private EventTypes onMouseDown;
        public EventTypes OnMouseDown
        {
            get { return onMouseDown; }
            set
            {
                if (onMouseDown == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseDown", onMouseDown, value);
                onMouseDown = value;
                FirePropertyChanged("OnMouseDown");
            }
        }

        private string onMouseDownParam;
        public string OnMouseDownParam
        {
            get { return onMouseDownParam; }
            set
            {
                if (onMouseDownParam == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseDownParam", onMouseDownParam, value);
                onMouseDownParam = value;
                FirePropertyChanged("OnMouseDownParam");
            }
        }

        private EventTypes onMouseUp;
        public EventTypes OnMouseUp
        {
            get { return onMouseUp; }
            set
            {
                if (onMouseUp == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseUp", onMouseUp, value);
                onMouseUp = value;
                FirePropertyChanged("OnMouseUp");
            }
        }

        private string onMouseUpParam;
        public string OnMouseUpParam
        {
            get { return onMouseUpParam; }
            set
            {
                if (onMouseUpParam == value) return;
                DefaultChangeFactory.OnChanging(this, "OnMouseUpParam", onMouseUpParam, value);
                onMouseUpParam = value;
                FirePropertyChanged("OnMouseUpParam");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Name of the element kind, used for new element names such as "Image #3".
        /// </summary>
        public virtual string TypeDisplayname
        {
            // Overridden per element kind: EVideo returns "Video" and EYoutube "YouTube". ToString
            // uses it when Name is empty.
            get { return "Element"; }
        }

        /// <summary>
        /// Only an EButton has a hover state.
        /// </summary>
        public virtual bool HasButtonStateHover
        {
            get { return false; }
        }

        /// <summary>
        /// Only an EButton has a pressed state.
        /// </summary>
        public virtual bool HasButtonStatePressed
        {
            get { return false; }
        }

        /// <summary>
        /// True for an ElementGroup, which only bundles other elements.
        /// </summary>
        public bool IsGroup()
        {
            // The is test is also true for any class derived from ElementGroup.
            return this is ElementGroup;
        }

        /// <summary>
        /// The element's own (not animated) value of the property: the value an animation starts
        /// from. "Bézier" is the element's BezierStart. A property the element kind doesn't have,
        /// such as "Playing" on an image or an effect's switch, yields the default of its type.
        /// </summary>
        public object GetDefaultValueByProperty(AnimatableProperty property)
        {
            // A null property yields null rather than an exception.
            if (property == null)
                return null;
            // Example: PropName "Left" looks up Left and returns the boxed left field, 0.0 on a
            // new element. PropName "Bézier" is mapped to BezierStart and returns that
            // BezierPoint, or null if none is set.
            string name = property.PropName == "Bézier" ? "BezierStart" : property.PropName;
            // GetProperty on the runtime type finds public properties only, by exact
            // case-sensitive name, including those a subclass adds such as EYoutube.RatioPercent.
            // If two public properties share the name, for example one hidden with new, it throws
            // AmbiguousMatchException.
            PropertyInfo pi = GetType().GetProperty(name);
            // Write-only properties and indexers are skipped, because GetValue with no index
            // arguments needs a readable property without parameters.
            if (pi != null && pi.CanRead && pi.GetIndexParameters().Length == 0)
                return pi.GetValue(this, null);
            // Fallback when the element kind lacks the property: a value type gets its zero value,
            // such as false for Effect_FallingLeaves' bool switch or 0.0 for a double. A reference
            // type, or a missing PropType, gives null.
            if (property.PropType != null && property.PropType.IsValueType)
                return Activator.CreateInstance(property.PropType);
            return null;
        }

        /// <summary>
        /// Runs after deserialization, which does not call the constructor.
        /// </summary>
        public virtual void DoAfterLoad()
        {
            // Edit mode is a state of the editor session, not of the document.
            isInEditMode = false;
            // As in Scene.DoAfterLoad: the loaded transition is swapped for the shared instance
            // with the same DisplayName, because transitions are compared by reference.
            if (OnMouseClickTransition != null)
                OnMouseClickTransition = TransitionCollection.Instance.GetTransitionByDisplayName(OnMouseClickTransition.DisplayName);
        }

        #endregion

        #region ISupportsUndo Members
        /// <summary>
        /// Get the top most undo instance
        /// </summary>
        public object GetUndoRoot()
        {
            // Returns null while MyUndoRoot.IsCopying is set; otherwise every element returns the
            // same MyUndoRoot.Instance, so all elements report their changes to one shared undo
            // root.
            return MyUndoRoot.IsCopying ? null : MyUndoRoot.Instance;
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Copy with a new Id. Reference values (Scene, Transition, BezierStart) are shared with
        /// the source; the copy belongs to the same group as the source.
        /// </summary>
        public virtual object Clone()
        {
            // A subclass that overrides Clone can still call CreateClone for the shared copy step
            // and then adjust the result.
            return CreateClone(this);
        }

        /// <summary>
        /// Needs a public parameterless constructor on the runtime type, or Activator throws
        /// MissingMethodException. Example: cloning an EVideo runs EVideo's constructor, so
        /// InitDefaults and a new Guid apply first, and the loop then overwrites them with the
        /// source's values, FileOgg and FileMp4 included.
        /// </summary>
        protected Element CreateClone(Element source)
        {
            // Built with the public parameterless constructor of the runtime type, so the clone
            // gets fresh change notification and none of the source's subscribers.
            Element clone = (Element)Activator.CreateInstance(source.GetType());

            // Every public writable property is copied through its setter.
            foreach (PropertyInfo pi in clone.GetType().GetProperties())
            {
                // Get-only members such as TypeDisplayname and the button state flags are skipped.
                // Scene, ParentId, IsInEditMode, HasAnimations, OnMouseClickTransition and
                // BezierStart are copied as they stand, references included. The order of
                // GetProperties is not fixed, so no setter may rely on another property being
                // copied first.
                if (pi.CanWrite && pi.CanRead && pi.GetIndexParameters().Length == 0)
                {
                    // Each SetValue goes through the setter, so every value that differs from the
                    // clone's default reaches DefaultChangeFactory.OnChanging and raises a
                    // notification. GetUndoRoot's IsCopying check decides which undo root these
                    // changes reach.
                    pi.SetValue(clone, pi.GetValue(source, null), null);
                }
            }
            // Has to come after the loop: if the loop copied the source's Id, the clone would
            // otherwise share it and the two elements could not be told apart by Id.
            clone.Id = Guid.NewGuid();
            // The loop left the clone holding the same BezierStart object as the source. This
            // replaces it with BezierStart.Clone(), cast back to BezierPoint, so editing one
            // element's start point no longer reaches the other through a shared object. Going
            // through the setter, this counts as one more change.
            if (source.BezierStart != null)
                clone.BezierStart = (BezierPoint)source.BezierStart.Clone();

            return clone;
        }
        #endregion

        public override string ToString()
        {
            // Example: an unnamed EYoutube shows as "YouTube"; once Name is "Intro", it shows as
            // "Intro". An empty Name is treated like null.
            return string.IsNullOrEmpty(Name) ? TypeDisplayname : Name;
        }
    }
}
