/*
 * Provides the fixed list of nine alignment choices, every pairing of Left, Center or Right with
 * Top, Middle or Bottom. Each entry holds a key string in AlignType and a localized label in
 * DisplayName. Alignments is a lazily created singleton whose list is filled on the first read of
 * Instance.
 */
using System.Collections.Generic;
using TemplateOverlays.Properties;

namespace TemplateOverlays
{
    public class Alignment
    {
        /// <summary>
        /// The key, such as "CenterMiddle", which stays the same in every culture, unlike
        /// DisplayName, which comes from Resources.
        /// </summary>
        public string AlignType { get; set; }
        public string DisplayName { get; set; }
    }

    public class Alignments
    {
        static Alignments instance = null;
        public List<Alignment> AllAlignments { get; set; }
    
        private Alignments()
        {
        }

        public static Alignments Instance
        {
            get
            {
                // The list is built only once, so the Resources labels are read at that first
                // access, and every later read returns the same instance and list.
                if (instance == null)
                {
                    instance = new Alignments();
                    instance.AllAlignments = new List<Alignment>();
                    instance.AllAlignments.Add(new Alignment() { AlignType = "LeftTop", DisplayName = Resources.LeftTop }); 
                    instance.AllAlignments.Add(new Alignment() { AlignType = "LeftMiddle", DisplayName = Resources.LeftMiddle }); 
                    instance.AllAlignments.Add(new Alignment() { AlignType = "LeftBottom", DisplayName = Resources.LeftBottom }); 
                    instance.AllAlignments.Add(new Alignment() { AlignType = "CenterTop", DisplayName = Resources.CenterTop }); 
                    instance.AllAlignments.Add(new Alignment() { AlignType = "CenterMiddle", DisplayName = Resources.CenterMiddle }); 
                    instance.AllAlignments.Add(new Alignment() { AlignType = "CenterBottom", DisplayName = Resources.CenterBottom }); 
                    instance.AllAlignments.Add(new Alignment() { AlignType = "RightTop", DisplayName = Resources.RightTop }); 
                    instance.AllAlignments.Add(new Alignment() { AlignType = "RightMiddle", DisplayName = Resources.RightMiddle }); 
                    instance.AllAlignments.Add(new Alignment() { AlignType = "RightBottom", DisplayName = Resources.RightBottom }); 
                }
                return instance;
            }
        }

    }

}
