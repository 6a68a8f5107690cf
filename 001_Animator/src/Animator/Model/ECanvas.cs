/*
 * Keeps a canvas's aspect ratio and pixel resolution as three undoable, observable values. Each
 * setter ignores an unchanged value, hands the old and new value to MonitoredUndo's
 * DefaultChangeFactory before storing it, and then fires the change notification under the
 * property's name.
 */
using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A drawing canvas with its own resolution.
    /// </summary>
    [Serializable()]
    public class ECanvas : Element
    {
        public override string TypeDisplayname
        {
            get { return "Canvas"; }
        }

        /// <summary>
        /// Stored on its own: nothing here derives it from ResolutionX and ResolutionY, so setting
        /// them to 1920 and 1080 leaves it unchanged rather than making it 1.777.
        /// </summary>
        private double aspectRatio;
        /// <summary>
        /// Width divided by height of the canvas
        /// </summary>
        public double AspectRatio
        {
            get { return aspectRatio; }
            set
            {
                // Exact double comparison: writing the same value records no undo step and fires
                // no notification.
                if (aspectRatio == value) return;
                // OnChanging must run while the field still holds the old value, so that the undo
                // record captures both sides of the change.
                DefaultChangeFactory.OnChanging(this, "AspectRatio", aspectRatio, value);
                aspectRatio = value;
                FirePropertyChanged("AspectRatio");
            }
        }

        private double resolutionX;
        /// <summary>
        /// Horizontal resolution in pixels
        /// </summary>
        public double ResolutionX
        {
            get { return resolutionX; }
            set
            {
                if (resolutionX == value) return;
                DefaultChangeFactory.OnChanging(this, "ResolutionX", resolutionX, value);
                resolutionX = value;
                FirePropertyChanged("ResolutionX");
            }
        }

        private double resolutionY;
        /// <summary>
        /// Vertical resolution in pixels
        /// </summary>
        public double ResolutionY
        {
            get { return resolutionY; }
            set
            {
                if (resolutionY == value) return;
                DefaultChangeFactory.OnChanging(this, "ResolutionY", resolutionY, value);
                resolutionY = value;
                FirePropertyChanged("ResolutionY");
            }
        }
    }
}
