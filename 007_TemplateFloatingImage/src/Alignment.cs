/*
 * Supplies a fixed list of nine placement choices, each pairing a position key such as "LeftTop"
 * with a localized label read from the project resources. Alignments builds the list lazily on the
 * first read of Instance and returns that same object on every later read, so all callers share
 * one list. The private constructor keeps other classes from creating a second instance.
 */
using System;
using System.Collections.Generic;

namespace TemplateFloatingImage
{
    /// <summary>
    /// AlignType holds a fixed English key, while DisplayName comes from resources and so can
    /// differ with the UI language.
    /// </summary>
    public class Alignment 
    {        
        public String AlignType
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }
    }

    public class Alignments
    {
        private Alignments() { }

        static Alignments instance;

        public static Alignments Instance
        {
            get
            {
                if (instance == null)
                {
                    // The list is filled column by column: the three vertical positions for Left,
                    // then for Center, then for Right, so index 4 is CenterMiddle.
                    instance = new Alignments();
                    instance.AllAlignments = new List<Alignment>();
                    instance.AllAlignments.Add(new Alignment() { AlignType = "LeftTop", DisplayName = TemplateFloatingImage.Properties.Resources.LeftTop });
                    instance.AllAlignments.Add(new Alignment() { AlignType = "LeftMiddle", DisplayName = TemplateFloatingImage.Properties.Resources.LeftMiddle });
                    instance.AllAlignments.Add(new Alignment() { AlignType = "LeftBottom", DisplayName = TemplateFloatingImage.Properties.Resources.LeftBottom });
                    instance.AllAlignments.Add(new Alignment() { AlignType = "CenterTop", DisplayName = TemplateFloatingImage.Properties.Resources.CenterTop });
                    instance.AllAlignments.Add(new Alignment() { AlignType = "CenterMiddle", DisplayName = TemplateFloatingImage.Properties.Resources.CenterMiddle });
                    instance.AllAlignments.Add(new Alignment() { AlignType = "CenterBottom", DisplayName = TemplateFloatingImage.Properties.Resources.CenterBottom });
                    instance.AllAlignments.Add(new Alignment() { AlignType = "RightTop", DisplayName = TemplateFloatingImage.Properties.Resources.RightTop });
                    instance.AllAlignments.Add(new Alignment() { AlignType = "RightMiddle", DisplayName = TemplateFloatingImage.Properties.Resources.RightMiddle });
                    instance.AllAlignments.Add(new Alignment() { AlignType = "RightBottom", DisplayName = TemplateFloatingImage.Properties.Resources.RightBottom });
                }

                return instance;
            }
        }

        /// <summary>
        /// Because the setter is public, any caller can replace or change the shared list after it
        /// is built.
        /// </summary>
        public List<Alignment> AllAlignments { get; set; }
    }

}
