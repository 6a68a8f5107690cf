/*
 * Holds a fixed catalogue of named stage sizes with pixel dimensions, each shown by its display
 * text from the Strings resources. ResolutionCollection's constructor fills List with seventeen
 * entries in a set order. Resolution.ToString returns NameTrans, so anything that renders an entry
 * as text shows the resource text. A name with no matching case is shown unchanged.
 */
using A5Model.Properties;
using System.Collections.Generic;

namespace Animator.Model
{
    /// <summary>
    /// One named size; Width and Height are plain pixel counts with no range checks.
    /// </summary>
    public class Resolution
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Text shown for this entry is NameTrans, not the raw Name.
        /// </summary>
        public override string ToString()
        {
            return this.NameTrans;
        }

        /// <summary>
        /// Maps the stored English name to its Strings entry.
        /// </summary>
        public string NameTrans
        {
            get
            {
                // Matching is exact and case-sensitive, so "HD" gives Strings.SCENE_SIZE_HD while
                // "hd" or "HD " fall through to the raw name.
                switch (this.Name)
                {
                    case "Full Banner":
                        return Strings.SCENE_SIZE_Full_Banner;
                    case "Half Banner":
                        return Strings.SCENE_SIZE_Half_Banner;
                    case "Rectangle":
                        return Strings.SCENE_SIZE_Rectangle;
                    case "Square Button":
                        return Strings.SCENE_SIZE_Square_Button;
                    case "Large Rectangle":
                        return Strings.SCENE_SIZE_Large_Rectangle;
                    case "Micro Bar":
                        return Strings.SCENE_SIZE_Micro_Bar;
                    case "Skyscraper":
                        return Strings.SCENE_SIZE_Skyscraper;
                    case "Wide Skyscraper":
                        return Strings.SCENE_SIZE_Wide_Skyscraper;
                    case "Half page ad":
                        return Strings.SCENE_SIZE_Half_page_ad;
                    case "Super banner":
                        return Strings.SCENE_SIZE_Super_banner;
                    case "Super banner expanded":
                        return Strings.SCENE_SIZE_Super_banner_expanded;
                    case "VGA":
                        return Strings.SCENE_SIZE_VGA;
                    case "SVGA":
                        return Strings.SCENE_SIZE_SVGA;
                    case "XGA":
                        return Strings.SCENE_SIZE_XGA;
                    case "SXGA":
                        return Strings.SCENE_SIZE_SXGA;
                    case "HD":
                        return Strings.SCENE_SIZE_HD;
                    case "FullHD":
                        return Strings.SCENE_SIZE_FullHD;
                }
                // Fallback for names with no case: an unknown name comes back as is, and a null
                // Name matches no case, so null is returned.
                return this.Name;
            }
        }
    }

    /// <summary>
    /// Builds the preset list once per instance; each new ResolutionCollection gets its own fresh
    /// List.
    /// </summary>
    public class ResolutionCollection
    {
        public ResolutionCollection()
        {
            this.List = new List<Resolution>();

            // Entries keep this insertion order, banner formats first, then screen sizes, ending
            // with FullHD at 1920 by 1080.
            List.Add(new Resolution() { Name = "Full Banner", Width = 468, Height = 60 });
            List.Add(new Resolution() { Name = "Half Banner", Width = 234, Height = 60 });
            List.Add(new Resolution() { Name = "Rectangle", Width = 180, Height = 150 });
            List.Add(new Resolution() { Name = "Square Button", Width = 125, Height = 125 });
            List.Add(new Resolution() { Name = "Large Rectangle", Width = 336, Height = 280 });
            List.Add(new Resolution() { Name = "Micro Bar", Width = 88, Height = 31 });
            List.Add(new Resolution() { Name = "Skyscraper", Width = 120, Height = 600 });
            List.Add(new Resolution() { Name = "Wide Skyscraper", Width = 160, Height = 600 });
            List.Add(new Resolution() { Name = "Half page ad", Width = 300, Height = 600 });
            List.Add(new Resolution() { Name = "Super banner", Width = 728, Height = 90 });
            List.Add(new Resolution() { Name = "Super banner expanded", Width = 728, Height = 300 });
            List.Add(new Resolution() { Name = "VGA", Width = 640, Height = 480 });
            List.Add(new Resolution() { Name = "SVGA", Width = 800, Height = 600 });
            List.Add(new Resolution() { Name = "XGA", Width = 1024, Height = 768 });
            List.Add(new Resolution() { Name = "SXGA", Width = 1280, Height = 1024 });
            List.Add(new Resolution() { Name = "HD", Width = 1280, Height = 720 });
            List.Add(new Resolution() { Name = "FullHD", Width = 1920, Height = 1080 });
        }

        /// <summary>
        /// List has a public setter, so callers can swap or edit the presets after construction.
        /// </summary>
        public List<Resolution> List { get; set; }
    }
}
