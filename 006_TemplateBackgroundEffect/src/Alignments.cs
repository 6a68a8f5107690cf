/*
 * Lazily builds one shared list of the nine alignment choices, the left, center and right columns
 * each crossed with top, middle and bottom rows. Each entry pairs a fixed key string with a label
 * read from the project resources, so the labels follow the resource culture in effect when the
 * list is first built.
 */
using System.Collections.Generic;

namespace TemplateBackgroundEffect
{
    public class Alignments
    {
        static Alignments instance = null;
        public List<Alignment> AllAlignments { get; set; }
        /// <summary>
        /// Private, so instances come only from the Instance getter, which is also the only place
        /// the list is filled.
        /// </summary>
        Alignments()
        {
        }
        public static Alignments Instance
        {
            get
            {
                // The list is built on the first read only; later reads return the same object, so
                // changes made through AllAlignments are seen by every caller.
                if (instance == null)
                {
                    instance = new Alignments();
                    instance.AllAlignments = new List<Alignment>();
                    instance.AllAlignments.Add(new Alignment { AlignType = "LeftTop", DisplayName = Properties.Resources.LeftTop });
                    instance.AllAlignments.Add(new Alignment { AlignType = "LeftMiddle", DisplayName = Properties.Resources.LeftMiddle });
                    instance.AllAlignments.Add(new Alignment { AlignType = "LeftBottom", DisplayName = Properties.Resources.LeftBottom });
                    instance.AllAlignments.Add(new Alignment { AlignType = "CenterTop", DisplayName = Properties.Resources.CenterTop });
                    instance.AllAlignments.Add(new Alignment { AlignType = "CenterMiddle", DisplayName = Properties.Resources.CenterMiddle });
                    instance.AllAlignments.Add(new Alignment { AlignType = "CenterBottom", DisplayName = Properties.Resources.CenterBottom });
                    instance.AllAlignments.Add(new Alignment { AlignType = "RightTop", DisplayName = Properties.Resources.RightTop });
                    instance.AllAlignments.Add(new Alignment { AlignType = "RightMiddle", DisplayName = Properties.Resources.RightMiddle });
                    instance.AllAlignments.Add(new Alignment { AlignType = "RightBottom", DisplayName = Properties.Resources.RightBottom });
                }
                return instance;
            }
        }
    }
}
