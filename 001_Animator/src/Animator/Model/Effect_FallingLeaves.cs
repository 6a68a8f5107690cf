using Animator.Classes;
using MonitoredUndo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;

namespace Animator.Model
{
    /// <summary>
    /// Leaves falling over the stage: LeafCount copies of the leaf image fall from above the
    /// stage to below it in FallDuration seconds, turning and swaying, one after another, for as
    /// long as the effect is on.
    /// </summary>
    [Serializable]
    public class Effect_FallingLeaves : Effect
    {
        /// <summary>
        /// One AnimatableProperty instance is shared by all falling leaves effects and is created
        /// on first request.
        /// </summary>
        protected static AnimatableProperty animatableProperty;

        public Effect_FallingLeaves()
        {
            this.ConfigurationControlType = "Animator.Controls.EffectControl_FallingLeaves";
            this.SetAnimatableProperty();
            // Fields are written directly, so the defaults create no undo entries.
            this.fallDuration = 8.0;
            this.leafCount = 10;
        }

        public static AnimatableProperty GetAnimatableProperty()
        {
            if (Effect_FallingLeaves.animatableProperty == null)
                Effect_FallingLeaves.animatableProperty = new AnimatableProperty()
                {
                    DisplayName = "Falling leaves",
                    HasTransition = false,
                    HtmlGroupType = AnimatableProperty.HtmlGroupTypes.Events,
                    HtmlName = "Effect_FallingLeaves",
                    PropName = "Effect_FallingLeaves",
                    PropType = typeof(bool)
                };
            return Effect_FallingLeaves.animatableProperty;
        }

        public override void SetAnimatableProperty()
        {
            this.Property = Effect_FallingLeaves.GetAnimatableProperty();
        }

        public override void CopyEffectProperties(Effect other)
        {
            base.CopyEffectProperties(other);
            // Throws InvalidCastException if other is a different effect type.
            Effect_FallingLeaves leaves = (Effect_FallingLeaves)other;
            this.LeafImage = leaves.LeafImage;
            this.LeafCount = leaves.LeafCount;
            this.FallDuration = leaves.FallDuration;
        }

        private string leafImage;
        /// <summary>
        /// File name of the leaf image in the project's media directory
        /// </summary>
        public string LeafImage
        {
            get { return leafImage; }
            set
            {
                if (leafImage == value) return;
                DefaultChangeFactory.OnChanging(this, "LeafImage", leafImage, value);
                leafImage = value;
                FirePropertyChanged("LeafImage");
            }
        }

        private int leafCount;
        /// <summary>
        /// Number of leaves on the stage at a time
        /// </summary>
        public int LeafCount
        {
            get { return leafCount; }
            set
            {
                if (leafCount == value) return;
                DefaultChangeFactory.OnChanging(this, "LeafCount", leafCount, value);
                leafCount = value;
                FirePropertyChanged("LeafCount");
            }
        }

        private double fallDuration;
        /// <summary>
        /// Seconds a leaf takes from the top of the stage to the bottom
        /// </summary>
        public double FallDuration
        {
            get { return fallDuration; }
            set
            {
                if (fallDuration == value) return;
                DefaultChangeFactory.OnChanging(this, "FallDuration", fallDuration, value);
                fallDuration = value;
                FirePropertyChanged("FallDuration");
            }
        }
        public string ClassName
        {
            get
            {
                // Must equal the class name that CreateCSSClasses produces.
                return "class_ani_leaf" + this.IdExt;
            }
        }

        /// <summary>
        /// Pixel size of the leaf image, or null when there is none.
        /// </summary>
        private int[] GetLeafSize()
        {
            if (string.IsNullOrEmpty(this.LeafImage))
                return null;
            string path = System.IO.Path.Combine(StorageHelper.Instance.GetProjectMediaDir(this.Storyboard.Project), this.LeafImage);
            if (!System.IO.File.Exists(path))
                return null;
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(path, UriKind.Absolute);
            // OnLoad reads the whole image during EndInit, so the file is not kept open.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            return new[] { (int)Math.Round(bitmapImage.DpiX / 96.0 * bitmapImage.Width, 0), (int)Math.Round(bitmapImage.DpiY / 96.0 * bitmapImage.Height, 0) };
        }

        /// <summary>
        /// Start delay of leaf i in seconds: the leaves set off one after another, spread over one
        /// fall.
        /// </summary>
        private double GetDelay(int i)
        {
            return this.LeafCount <= 0 ? 0 : this.FallDuration * i / this.LeafCount;
        }

        public override string CreateCSSClasses()
        {
            int[] size = this.GetLeafSize();
            int leafHeight = size != null ? size[1] : 50;
            double stageHeight = this.Storyboard.Project.StageRect.Height;
            string dura = this.FallDuration.ToString(CultureInfo.InvariantCulture);
            StringBuilder css = new StringBuilder();
            foreach (string prefix in new[] { "-moz-", "-webkit-", "" })
            {
                css.Append("@" + prefix + "keyframes ani_leaf" + this.IdExt + " {\r\n");
                css.Append("    0% { top: " + (-leafHeight) + "px; " + prefix + "transform: rotate(0deg) translateX(0px); }\r\n");
                css.Append("    25% { " + prefix + "transform: rotate(90deg) translateX(30px); }\r\n");
                css.Append("    50% { " + prefix + "transform: rotate(180deg) translateX(0px); }\r\n");
                css.Append("    75% { " + prefix + "transform: rotate(270deg) translateX(-30px); }\r\n");
                css.Append("    100% { top: " + stageHeight.ToString(CultureInfo.InvariantCulture) + "px; " + prefix + "transform: rotate(360deg) translateX(0px); }\r\n");
                css.Append("}\r\n");
            }
            css.Append("." + this.ClassName + " {\r\n");
            foreach (string prefix in new[] { "-moz-", "-webkit-", "" })
            {
                css.Append("    " + prefix + "animation-name: ani_leaf" + this.IdExt + ";\r\n");
                css.Append("    " + prefix + "animation-duration: " + dura + "s;\r\n");
                css.Append("    " + prefix + "animation-timing-function: linear;\r\n");
                css.Append("    " + prefix + "animation-iteration-count: infinite;\r\n");
            }
            css.Append("}\r\n");
            // One class per leaf carries its start delay.
            for (int i = 0; i < this.LeafCount; i++)
            {
                string delay = this.GetDelay(i).ToString(CultureInfo.InvariantCulture);
                css.Append("." + this.ClassName + "_" + i + " { -moz-animation-delay: " + delay + "s; -webkit-animation-delay: " + delay + "s; animation-delay: " + delay + "s; }\r\n");
            }
            return css.ToString();
        }

        public override JavaScriptFunction CreateStartFunction(string name)
        {
            // The name argument is not used. The function name and the leaf ids come from IdExt.
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < this.LeafCount; i++)
                text.Append("$('#" + this.IdExt + "_" + i + "').addClass('" + this.ClassName + " " + this.ClassName + "_" + i + "');\r\n");
            return new JavaScriptFunction()
            {
                Name = "FUNC_LEAVES_" + this.IdExt + "_On",
                Text = text.ToString()
            };
        }

        public override JavaScriptFunction CreateEndFunction(string name)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < this.LeafCount; i++)
                text.Append("$('#" + this.IdExt + "_" + i + "').removeClass('" + this.ClassName + " " + this.ClassName + "_" + i + "');\r\n");
            return new JavaScriptFunction()
            {
                Name = "FUNC_LEAVES_" + this.IdExt + "_Off",
                Text = text.ToString()
            };
        }

        public override bool HasStageObject()
        {
            return true;
        }

        public override string GetStageObjectHtml()
        {
            // No image name or a missing file yields no stage objects.
            int[] size = this.GetLeafSize();
            if (size == null)
                return "";
            double stageWidth = this.Storyboard.Project.StageRect.Width;
            // The leaves are spread over the stage width; the fixed seed keeps the export stable.
            Random random = new Random(this.LeafCount);
            List<string> leaves = new List<string>();
            for (int i = 0; i < this.LeafCount; i++)
            {
                int left = (int)(random.NextDouble() * Math.Max(0, stageWidth - size[0]));
                leaves.Add("\r\n                {\r\n                    'Oid': '" + this.IdExt + "_" + i + "',\r\n                    'Tag': 'div',\r\n                    'Type': 'box',\r\n                    'Position': 'absolute',\r\n                    'Top': '" + (-size[1]) + "px',\r\n                    'Left': '" + left + "px',\r\n                    'Height': '" + size[1] + "px',\r\n                    'Width': '" + size[0] + "px',\r\n                    'Display': 'block',\r\n                    'Visible': 'true',\r\n                    'ZIndex' : 1000,\r\n                    'BackgroundImage':'media/" + this.LeafImage + "'\r\n                }");
            }
            return string.Join(",", leaves);
        }

        public static bool? CanApplyForAllElements(EffectDescription effeDesc, IEnumerable<Element> elements, Storyboard currentStoryboard)
        {
            // A background effect: applies only when no elements are given.
            return new bool?(elements == null || elements.Count<Element>() <= 0);
        }
    }
}
