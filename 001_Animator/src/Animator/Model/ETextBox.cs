using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A text on the stage; the text is the element's InnerHtml.
    /// </summary>
    [Serializable()]
    public class ETextBox : Element
    {
        public override string TypeDisplayname
        {
            get { return "Text"; }
        }

    }
}
