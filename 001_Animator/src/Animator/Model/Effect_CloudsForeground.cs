/*
 * A scrolling-cloud effect exported to HTML: a single wide div tiled with the cloud image, and a
 * CSS keyframe animation that slides the div's left edge across the stage. GetStageObjectHtml
 * sizes the div as one image width times the repeat count, and CreateCSSClasses animates it. The
 * start and end JavaScript functions add and remove the animation class on that div, and IdExt
 * ties all of these together. Both HTML methods load the image from the project media folder to
 * measure it, so Storyboard and its Project must be set. The settings are undo-recorded properties
 * that CopyEffectProperties copies as a group.
 */
using A5Model.Properties;
using Animator.Classes;
using MonitoredUndo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Animator.Model
{
    [Serializable]
    public class Effect_CloudsForeground : Effect
    {
        /// <summary>
        /// Shared by every instance and built lazily on the first GetAnimatableProperty call.
        /// </summary>
        protected static AnimatableProperty animatableProperty;
        private double cloudDuration;
        private double top;
        private string cloudImage;
        private bool rightToLeft;
        private int iterations;

        public Effect_CloudsForeground()
        {
            this.ConfigurationControlType = "Animator.Controls.EffectControl_Clouds";
            this.SetAnimatableProperty();
            // Goes through the setter, so the 10-second default is raised as a change like any
            // other edit.
            this.CloudDuration = 10.0;
        }

        public static AnimatableProperty GetAnimatableProperty()
        {
            if (Effect_CloudsForeground.animatableProperty == null)
                Effect_CloudsForeground.animatableProperty = new AnimatableProperty()
                {
                    DisplayName = Strings.EffeCloudsForeground,
                    HasTransition = false,
                    HtmlGroupType = AnimatableProperty.HtmlGroupTypes.Events,
                    HtmlName = "Effect_CloudsForeground",
                    PropName = "Effect_CloudsForeground",
                    PropType = typeof(bool)
                };
            return Effect_CloudsForeground.animatableProperty;
        }

        public override void SetAnimatableProperty()
        {
            this.Property = Effect_CloudsForeground.GetAnimatableProperty();
        }

        public override void CopyEffectProperties(Effect other)
        {
            base.CopyEffectProperties(other);
            // The cast throws if other is a different Effect type. Each copy goes through its
            // setter, so it is undo-recorded and notified.
            Effect_CloudsForeground cloudsForeground = (Effect_CloudsForeground)other;
            this.CloudDuration = cloudsForeground.CloudDuration;
            this.Top = cloudsForeground.Top;
            this.CloudImage = cloudsForeground.CloudImage;
            this.RightToLeft = cloudsForeground.RightToLeft;
            this.Iterations = cloudsForeground.Iterations;
        }

        public double CloudDuration
        {
            get
            {
                return this.cloudDuration;
            }
            set
            {
                if (this.cloudDuration == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "CloudDuration", this.cloudDuration, value);
                this.cloudDuration = value;
                this.FirePropertyChanged("CloudDuration");
            }
        }

        public double Top
        {
            get
            {
                return this.top;
            }
            set
            {
                if (this.top == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "Top", this.top, value);
                this.top = value;
                this.FirePropertyChanged("Top");
            }
        }

        public string CloudImage
        {
            get
            {
                return this.cloudImage;
            }
            set
            {
                if (this.cloudImage == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "CloudImage", this.cloudImage, value);
                this.cloudImage = value;
                this.FirePropertyChanged("CloudImage");
            }
        }

        public bool RightToLeft
        {
            get
            {
                return this.rightToLeft;
            }
            set
            {
                if (this.rightToLeft == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "RightToLeft", this.rightToLeft, value);
                this.rightToLeft = value;
                this.FirePropertyChanged("RightToLeft");
            }
        }

        public int Iterations
        {
            get
            {
                return this.iterations;
            }
            set
            {
                if (this.iterations == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "Iterations", this.iterations, value);
                this.iterations = value;
                this.FirePropertyChanged("Iterations");
            }
        }

        public override string CreateCSSClasses()
        {
            string cssTemplate = "\r\n                                @-moz-keyframes ani_cloud__EFFEID__ {\r\n                                    0% { left:__STARTX__px; }\r\n                                    100% { left: __ENDX__px; }\r\n                                }\r\n                                @-webkit-keyframes ani_cloud__EFFEID__ {\r\n                                    0% { left:__STARTX__px; }\r\n                                    100% { left: __ENDX__px; }\r\n                                }\r\n\r\n                                .class_ani_cloud__EFFEID__ {\r\n                                -moz-animation-name: ani_cloud__EFFEID__;\r\n                                -moz-animation-duration: __DURA__s;\r\n                                -moz-animation-timing-function: linear;\r\n                                -moz-animation-delay: 0s;\r\n                                -moz-animation-iteration-count:__COUNT__;\r\n                                -moz-animation-direction: normal;\r\n                                -webkit-animation-name: ani_cloud__EFFEID__;\r\n                                -webkit-animation-duration: __DURA__s;\r\n                                -webkit-animation-timing-function: linear;\r\n                                -webkit-animation-delay: 0s;\r\n                                -webkit-animation-iteration-count:__COUNT__;\r\n                                -webkit-animation-direction: normal;\r\n\r\n} \r\n";
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            string path = System.IO.Path.Combine(StorageHelper.Instance.GetProjectMediaDir(this.Storyboard.Project), this.CloudImage);
            bitmapImage.UriSource = new Uri(path, UriKind.Absolute);
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            // BitmapImage.Width is in device-independent units of 1/96 inch, so scaling by DpiX/96
            // yields pixels. A 300-pixel image saved at 72 DPI reports a Width of 400 and gives
            // 300 here.
            int imageWidth = (int)Math.Round(bitmapImage.DpiX / 96.0 * bitmapImage.Width, 0);
            bitmapImage.UriSource = null;
            bitmapImage = null;
            // An Iterations value of 0 means 1000 tiles. The whole strip is animated once over its
            // full length, since __COUNT__ becomes 1 below.
            int repeats = 1000;
            if (this.Iterations != 0)
                repeats = this.Iterations;
            string css = cssTemplate.Replace("__EFFEID__", this.IdExt);
            if (!this.RightToLeft)
            {
                // Left-to-right case. With imageWidth 200, repeats 1000 and a stage 800 wide, left
                // runs from -199200 to 0, so the strip's right edge starts at the stage's right
                // edge.
                css = css.Replace("__STARTX__", ((double)(-imageWidth * repeats) + this.Storyboard.Project.StageRect.Width).ToString());
                css = css.Replace("__ENDX__", 0.ToString());
            }
            else
            {
                // Right-to-left case: left runs from 0 to -imageWidth*(repeats-1). For example,
                // with imageWidth 200 and repeats 1000 it runs from 0 to -199800, ending with the
                // last tile at the stage's left edge.
                css = css.Replace("__STARTX__", "0");
                css = css.Replace("__ENDX__", (-imageWidth * (repeats - 1)).ToString());
            }
            // The duration scales with the tile count, so each tile width takes CloudDuration
            // seconds: 10 × 1000 gives 10000s. The invariant culture keeps a dot as the decimal
            // separator in the CSS.
            return css.Replace("__DURA__", (this.cloudDuration * repeats).ToString(CultureInfo.InvariantCulture)).Replace("__COUNT__", "1");
        }

        /// <summary>
        /// Must match the .class_ani_cloud selector that CreateCSSClasses writes for the same
        /// IdExt.
        /// </summary>
        public string ClassName
        {
            get
            {
                return "class_ani_cloud" + this.IdExt;
            }
        }

        public override JavaScriptFunction CreateStartFunction(string name)
        {
            // Targets the element whose id is IdExt, which is the Oid that GetStageObjectHtml
            // gives the strip.
            return new JavaScriptFunction()
            {
                Name = "FUNC_CLOUD_" + this.IdExt + "_On",
                Text = "$('#" + this.IdExt + "').addClass('" + this.ClassName + "');"
            };
        }

        public override JavaScriptFunction CreateEndFunction(string name)
        {
            return new JavaScriptFunction()
            {
                Name = "FUNC_CLOUD_" + this.IdExt + "_Off",
                Text = "$('#" + this.IdExt + "').removeClass('" + this.ClassName + "');"
            };
        }

        public override bool HasStageObject()
        {
            return true;
        }

        public override string GetStageObjectHtml()
        {
            // No image name or no file on disk yields an empty string, so no stage object is
            // written.
            if (string.IsNullOrEmpty(this.CloudImage))
                return "";
            int repeats = 1000;
            if (this.Iterations != 0)
                repeats = this.Iterations;
            string objectTemplate = "\r\n                {\r\n                    'Oid': '__ID__',\r\n                    'Tag': 'div',\r\n                    'Type': 'box',\r\n                    'Position': 'absolute',\r\n                    'Top': '__TOP__px',\r\n                    'Left': '__LEFT__px',\r\n                    'Height': '__HEIGHT__px',\r\n                    'Width': '__WIDTH__px',\r\n                    'ZIndex': '1',\r\n                    'Display': 'block',\r\n                    'Visible': 'true',\r\n                    'ZIndex' : 1000,\r\n                    'BackgroundImage':'media/__IMG__'\r\n                }\r\n            ";
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            string path = System.IO.Path.Combine(StorageHelper.Instance.GetProjectMediaDir(this.Storyboard.Project), this.CloudImage);
            if (!System.IO.File.Exists(path))
                return "";
            bitmapImage.UriSource = new Uri(path, UriKind.Absolute);
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            int imageWidth = (int)Math.Round(bitmapImage.DpiX / 96.0 * bitmapImage.Width, 0);
            int imageHeight = (int)Math.Round(bitmapImage.DpiY / 96.0 * bitmapImage.Height, 0);
            bitmapImage.UriSource = null;
            bitmapImage = null;
            // Top is truncated toward zero, so 12.7 becomes 12px.
            string stageObject = objectTemplate.Replace("__ID__", this.IdExt).Replace("__TOP__", ((int)this.Top).ToString());
            string placedObject = this.RightToLeft ? stageObject.Replace("__LEFT__", "0") : stageObject.Replace("__LEFT__", "0");
            // The div is as tall as one image and as wide as all the tiles together, e.g. 200 ×
            // 1000 = 200000px, with the image as its background.
            return placedObject.Replace("__IMG__", this.CloudImage).Replace("__HEIGHT__", imageHeight.ToString()).Replace("__WIDTH__", (imageWidth * repeats).ToString());
        }

        public static bool? CanApplyForAllElements(EffectDescription effeDesc, IEnumerable<Element> elements, Storyboard currentStoryboard)
        {
            // True only when no elements are given, either null or empty; the result is never
            // null.
            return new bool?(elements == null || elements.Count<Element>() <= 0);
        }

    }
}
