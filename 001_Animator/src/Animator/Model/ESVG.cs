using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Animator.Model
{
    /// <summary>
    /// A vector graphic; its SVG code is the element's InnerHtml.
    /// </summary>
    [Serializable()]
    public class ESVG : Element
    {
        public override string TypeDisplayname
        {
            get { return "SVG"; }
        }

        /// <summary>
        /// What GetSVGInfo found out about SVG code.
        /// </summary>
        public class SVGInfo
        {
            /// <summary>The code is an svg document whose size is known.</summary>
            public bool IsCompatible { get; set; }

            /// <summary>Width divided by height of the graphic.</summary>
            public double InitialAspectRatio { get; set; }

            /// <summary>The svg element alone (no XML declaration, doctype or comments), scaled to its element.</summary>
            public string CleanSVG { get; set; }
        }

        /// <summary>
        /// Reads SVG code. The size comes from the viewBox, or else from the width and height
        /// attributes; the clean code fills its element (width and height 100%).
        /// </summary>
        public static SVGInfo GetSVGInfo(string svgCode)
        {
            SVGInfo info = new SVGInfo();
            try
            {
                XDocument doc = XDocument.Parse(svgCode);
                XElement root = doc.Root;
                if (root == null || root.Name.LocalName != "svg")
                    return info;

                double w = 0, h = 0;
                XAttribute viewBox = root.Attribute("viewBox");
                if (viewBox != null)
                {
                    string[] parts = viewBox.Value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 4)
                    {
                        w = ParseLength(parts[2]);
                        h = ParseLength(parts[3]);
                    }
                }
                if (w <= 0 || h <= 0)
                {
                    w = ParseLength((string)root.Attribute("width"));
                    h = ParseLength((string)root.Attribute("height"));
                    // Without a viewBox the graphic would not scale with its element.
                    if (w > 0 && h > 0)
                        root.SetAttributeValue("viewBox", string.Format(CultureInfo.InvariantCulture, "0 0 {0} {1}", w, h));
                }
                if (w <= 0 || h <= 0)
                    return info;

                foreach (XComment comment in root.DescendantNodesAndSelf().OfType<XComment>().ToList())
                    comment.Remove();
                root.SetAttributeValue("width", "100%");
                root.SetAttributeValue("height", "100%");
                root.SetAttributeValue("preserveAspectRatio", "none");

                info.InitialAspectRatio = w / h;
                info.CleanSVG = root.ToString(SaveOptions.DisableFormatting);
                info.IsCompatible = true;
            }
            catch (System.Xml.XmlException)
            {
                info.IsCompatible = false;
            }
            return info;
        }

        private static double ParseLength(string value)
        {
            // "120px" and "120" both give 120; relative units such as "100%" give 0 (unknown).
            if (string.IsNullOrEmpty(value) || value.Trim().EndsWith("%"))
                return 0;
            string number = new string(value.Trim().TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-' || c == '+' || c == 'e' || c == 'E').ToArray());
            double result;
            return double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }
    }
}
