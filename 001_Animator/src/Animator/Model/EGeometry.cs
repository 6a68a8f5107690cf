using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A vector shape. Its stroke and fill are the animatable GeometryData; the editor renders it
    /// to files in the media directory named after its Id, and ChangeCounter makes a new render
    /// get new file names.
    /// </summary>
    [Serializable()]
    public class EGeometry : Element
    {
        public EGeometry()
        {
            geometryData = new GeometryData();
        }

        public override string TypeDisplayname
        {
            get { return "Geometry"; }
        }

        private GeometryData geometryData;
        /// <summary>
        /// Stroke and fill of the shape
        /// </summary>
        public GeometryData GeometryData
        {
            get { return geometryData; }
            set
            {
                if (geometryData == value) return;
                DefaultChangeFactory.OnChanging(this, "GeometryData", geometryData, value);
                geometryData = value;
                FirePropertyChanged("GeometryData");
            }
        }

        private int changeCounter;
        /// <summary>
        /// Raised after every change of the shape's look
        /// </summary>
        public int ChangeCounter
        {
            get { return changeCounter; }
            set
            {
                if (changeCounter == value) return;
                changeCounter = value;
                FirePropertyChanged("ChangeCounter");
            }
        }
    }
}
