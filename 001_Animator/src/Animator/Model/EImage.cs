using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A picture on the stage; the image file is the element's BackgroundImagePath.
    /// </summary>
    [Serializable()]
    public class EImage : Element
    {
        public override string TypeDisplayname
        {
            get { return "Image"; }
        }

    }
}
