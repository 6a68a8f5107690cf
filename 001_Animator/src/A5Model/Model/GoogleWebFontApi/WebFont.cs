using System.Collections.Generic;

namespace A5Model.Model.GoogleWebFontApi
{
    /// <summary>
    /// A web font family with its variants (e.g. "regular", "700italic") and subsets (e.g. "latin").
    /// </summary>
    public class WebFont
    {
        public WebFont()
        {
            this.Variants = new List<string>();
            this.Subsets = new List<string>();
        }

        public string Name { get; set; }
        public List<string> Variants { get; set; }
        public List<string> Subsets { get; set; }
        public WebFontTypes Type { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSelected { get; set; }
    }
}
