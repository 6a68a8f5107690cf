using System;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Animator.Model
{
    /// <summary>
    /// Stroke and fill of a geometry, the value of its "GeometryData" keyframes. A keyframe holds
    /// a whole GeometryData, so a change replaces it rather than editing it. Colors are saved as
    /// text ("#AARRGGBB"), because Color is not serializable.
    /// </summary>
    [Serializable]
    public class GeometryData : ISerializable
    {
        public GeometryData()
        {
            StrokeThickness = 1;
            FillColor = Colors.White;
            StrokeColor = Colors.Black;
        }

        public GeometryData(SerializationInfo info, StreamingContext context)
        {
            StrokeThickness = info.GetInt32("StrokeThickness");
            FillColor = (Color)ColorConverter.ConvertFromString(info.GetString("FillColor"));
            StrokeColor = (Color)ColorConverter.ConvertFromString(info.GetString("StrokeColor"));
        }

        public int StrokeThickness { get; set; }

        public Color FillColor { get; set; }

        public Color StrokeColor { get; set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("StrokeThickness", StrokeThickness);
            info.AddValue("FillColor", FillColor.ToString());
            info.AddValue("StrokeColor", StrokeColor.ToString());
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", StrokeThickness, FillColor, StrokeColor);
        }
    }
}
