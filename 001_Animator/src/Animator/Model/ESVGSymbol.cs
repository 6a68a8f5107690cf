using System;
using System.Globalization;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A symbol from the library: SVG code that is drawn in the stroke and fill of its
    /// GeometryData.
    /// </summary>
    [Serializable()]
    public class ESVGSymbol : EGeometry
    {
        public override string TypeDisplayname
        {
            get { return "Symbol"; }
        }

        private string sVGTemplate;
        /// <summary>
        /// Clean SVG code of the symbol, without its colors
        /// </summary>
        public string SVGTemplate
        {
            get { return sVGTemplate; }
            set
            {
                if (sVGTemplate == value) return;
                DefaultChangeFactory.OnChanging(this, "SVGTemplate", sVGTemplate, value);
                sVGTemplate = value;
                FirePropertyChanged("SVGTemplate");
            }
        }
        /// <summary>
        /// Builds the InnerHtml from SVGTemplate, drawn in the stroke and fill of the given data.
        /// </summary>
        public void CreateInnerHtml(GeometryData geometryData)
        {
            if (string.IsNullOrEmpty(SVGTemplate))
            {
                InnerHtml = SVGTemplate;
                return;
            }
            if (geometryData == null)
                geometryData = new GeometryData();
            // The style on the svg element is inherited by every shape that has no colors of its
            // own.
            string style = string.Format(CultureInfo.InvariantCulture, " style=\"fill:{0};stroke:{1};stroke-width:{2}px\"",
                ToCssColor(geometryData.FillColor), ToCssColor(geometryData.StrokeColor), geometryData.StrokeThickness);
            int pos = SVGTemplate.IndexOf("<svg", StringComparison.OrdinalIgnoreCase);
            InnerHtml = pos < 0 ? SVGTemplate : SVGTemplate.Insert(pos + 4, style);
        }

        private static string ToCssColor(System.Windows.Media.Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3})", color.R, color.G, color.B, Math.Round(color.A / 255d, 3));
        }
    }
}
