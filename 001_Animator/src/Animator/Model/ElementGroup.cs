using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// Bundles elements: each member's ParentId is the group's Id.
    /// </summary>
    [Serializable()]
    public class ElementGroup : Element
    {
        public override string TypeDisplayname
        {
            get { return "Group"; }
        }

    }
}
