using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;

namespace A5Model.Model.GoogleWebFontApi
{
    /// <summary>
    /// Google Fonts developer API. The addresses and the key are settings (appSettings keys
    /// "GoogleFontsApiUrl", "GoogleFontsCssUrl", "GoogleFontsApiKey"); a key set there replaces
    /// the one given to the constructor.
    /// </summary>
    public class GWFApi
    {
        private readonly string apiKey;

        public GWFApi(string apiKey)
        {
            this.apiKey = ConfigurationManager.AppSettings["GoogleFontsApiKey"] ?? apiKey;
        }

        static string ApiUrl
        {
            get { return ConfigurationManager.AppSettings["GoogleFontsApiUrl"] ?? "https://www.googleapis.com/webfonts/v1/webfonts"; }
        }

        static string CssUrl
        {
            get { return ConfigurationManager.AppSettings["GoogleFontsCssUrl"] ?? "https://fonts.googleapis.com/css"; }
        }

        /// <summary> All font families the service offers, by family name. </summary>
        public Dictionary<string, WebFont> GetFontList()
        {
            var result = new Dictionary<string, WebFont>();
            string json;
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                json = client.DownloadString(ApiUrl + "?key=" + Uri.EscapeDataString(this.apiKey));
            }

            var items = JObject.Parse(json)["items"] as JArray;
            if (items == null)
                return result;
            foreach (var item in items)
            {
                var font = new WebFont
                {
                    Name = (string)item["family"],
                    Type = WebFontTypes.Google
                };
                foreach (var v in item["variants"] ?? new JArray())
                    font.Variants.Add((string)v);
                foreach (var s in item["subsets"] ?? new JArray())
                    font.Subsets.Add((string)s);
                if (!string.IsNullOrEmpty(font.Name))
                    result[font.Name] = font;
            }
            return result;
        }

        /// <summary> The link element that loads the font in the given variant and subset, for an HTML head. </summary>
        public static string GetStylesheet(WebFont font, string variant, string subset)
        {
            string family = Uri.EscapeDataString(font.Name).Replace("%20", "+");
            return "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + CssUrl + "?family=" + family + ":" + variant + "&amp;subset=" + subset + "\" />";
        }

        /// <summary> The CSS declaration that sets the font family. </summary>
        public string GetCss(WebFont font)
        {
            return "font-family: '" + font.Name + "';";
        }
    }
}
