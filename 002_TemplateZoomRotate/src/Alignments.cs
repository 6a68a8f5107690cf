/*
 * Supplies one shared list of the nine anchor positions, pairing left, center and right with top,
 * middle and bottom. The list is built on the first read of Instance, and the same object is
 * returned on every later read. Each entry pairs a fixed key string with a display name read from
 * the project's resource strings.
 */
using System.Collections.Generic;

namespace TemplateZoomRotate
{
    public class Alignments
    {
        private static Alignments instance;

        /// <summary>
        /// Private so that Instance is the only way to obtain an object.
        /// </summary>
        private Alignments()
        {
        }

        public static Alignments Instance
        {
            get 
            {
                // Built only on first access. Entries are added column by column (left, then
                // center, then right), and that add order is the order of AllAlignments.
                if (instance == null)
                {
                    instance = new Alignments();
                    instance.AllAlignments = new List<Alignment>();

                    instance.AllAlignments.Add(new Alignment() 
                        { AlignType = "LeftTop", DisplayName = Properties.Resources.LeftTop });
                    instance.AllAlignments.Add(new Alignment()
                        { AlignType = "LeftMiddle", DisplayName = Properties.Resources.LeftMiddle });
                    instance.AllAlignments.Add(new Alignment()
                        { AlignType = "LeftBottom", DisplayName = Properties.Resources.LeftBottom });

                    instance.AllAlignments.Add(new Alignment()
                        { AlignType = "CenterTop", DisplayName = Properties.Resources.CenterTop });
                    instance.AllAlignments.Add(new Alignment()
                        { AlignType = "CenterMiddle", DisplayName = Properties.Resources.CenterMiddle });
                    instance.AllAlignments.Add(new Alignment()
                        { AlignType = "CenterBottom", DisplayName = Properties.Resources.CenterBottom });

                    instance.AllAlignments.Add(new Alignment()
                        { AlignType = "RightTop", DisplayName = Properties.Resources.RightTop });
                    instance.AllAlignments.Add(new Alignment()
                        { AlignType = "RightMiddle", DisplayName = Properties.Resources.RightMiddle });
                    instance.AllAlignments.Add(new Alignment()
                        { AlignType = "RightBottom", DisplayName = Properties.Resources.RightBottom });
                }
                return instance; 
            }

        }

        public List<Alignment> AllAlignments { get; set; }
    }
}
