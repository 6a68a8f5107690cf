using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A rectangle on the stage, filled by FillStyle and framed by the border properties.
    /// </summary>
    [Serializable()]
    public class EBox : Element
    {
        public override string TypeDisplayname
        {
            get { return "Box"; }
        }

    }
}
