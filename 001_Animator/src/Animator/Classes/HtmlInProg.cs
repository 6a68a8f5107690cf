using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Animator.Model;

namespace Animator.Classes
{
    /// <summary>
    /// The page the editor's browser shows: one scene as it stands at one time of a storyboard,
    /// without the runtime. The stage (id "app") sits in the middle of the browser; each element
    /// is a box with its Id as id, so the editor can move it by script.
    /// </summary>
    public static class HtmlInProg
    {
        /// <summary>
        /// The scene at the given time of the storyboard, with its stage in the middle of a
        /// browser of the given size. In edit mode the elements the user hid in the editor
        /// (IsVisibleInProg) are hidden too.
        /// </summary>
        public static string CreateSceneHtml(Scene scene, Storyboard storyboard, TimeSpan time, double width, double height, bool editMode)
        {
            double stageWidth = scene.Project != null ? scene.Project.StageRect.Width : width;
            double stageHeight = scene.Project != null ? scene.Project.StageRect.Height : height;

            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\r\n<html>\r\n<head>\r\n<meta charset=\"utf-8\">\r\n<style>\r\n");
            html.Append("html, body { margin: 0; padding: 0; width: 100%; height: 100%; overflow: hidden; background: transparent; }\r\n");
            html.Append("#app { position: absolute; overflow: hidden; background-size: 100% 100%; background-repeat: no-repeat; ");
            // The stage is placed as the editor crops it: (browser - stage) / 2, cut to whole pixels.
            html.Append(string.Format(CultureInfo.InvariantCulture, "left: {0}px; top: {1}px; width: {2}px; height: {3}px; ",
                (int)((width - stageWidth) / 2), (int)((height - stageHeight) / 2), HtmlExtern.Num(stageWidth), HtmlExtern.Num(stageHeight)));
            if (!scene.BackgroundTransparent && !string.IsNullOrEmpty(scene.BackgroundColor))
                html.Append("background-color: ").Append(scene.BackgroundColor).Append("; ");
            if (!string.IsNullOrEmpty(scene.BackgroundImagePath))
                html.Append("background-image: url('media/").Append(scene.BackgroundImagePath).Append("'); ");
            object sceneVisible = storyboard != null ? storyboard.GetPropertyValue(time, scene, "Visible") : null;
            if (false.Equals(sceneVisible))
                html.Append("visibility: hidden; ");
            html.Append("}\r\n");
            html.Append(".wa-element { position: absolute; margin: 0; box-sizing: border-box; overflow: hidden; }\r\n");
            html.Append(".wa-image, .wa-geometry { background-size: 100% 100%; background-repeat: no-repeat; }\r\n");
            html.Append(".wa-video, .wa-youtube { border: none; background-color: #000; }\r\n");
            html.Append("</style>\r\n");
            html.Append(HtmlExtern.WebFontLinks(new[] { scene }));
            // The editor calls functions of the page by name; a function the page lacks is skipped.
            html.Append("<script>\r\nfunction executeAniFunction(call) {\r\n    var name = call.replace(/\\(.*$/, '');\r\n    if (typeof window[name] === 'function') window[name]();\r\n}\r\n</script>\r\n");
            html.Append("</head>\r\n<body id=\"hover\" tabindex=\"1\" style=\"min-height: 100%;\">\r\n<div id=\"app\">\r\n");

            foreach (Element element in scene.Elements.Where(HtmlExtern.IsOnStage))
                AppendElement(html, element, storyboard, time, editMode);

            html.Append("</div>\r\n</body>\r\n</html>\r\n");
            return html.ToString();
        }

        private static void AppendElement(StringBuilder html, Element element, Storyboard storyboard, TimeSpan time, bool editMode)
        {
            Func<string, object> value = name =>
            {
                AnimatableProperty property = AnimatableProperties.Instance.GetPropertyByName(name);
                return storyboard != null ? storyboard.GetPropertyValue(time, element, property, true) : element.GetDefaultValueByProperty(property);
            };
            string tag, inner;
            Dictionary<string, string> attributes;
            List<string[]> sources;
            HtmlExtern.ElementMarkup(element, out tag, out attributes, out sources, out inner);
            Dictionary<string, double> transform;
            Dictionary<string, string> css = HtmlExtern.ElementCss(value, out transform);

            bool visible = !false.Equals(value("Visible")) && (!editMode || element.IsVisibleInProg);
            css["left"] = HtmlExtern.Num(value("Left")) + "px";
            css["top"] = HtmlExtern.Num(value("Top")) + "px";
            css["width"] = HtmlExtern.Num(value("Width")) + "px";
            css["height"] = HtmlExtern.Num(value("Height")) + "px";
            css["z-index"] = Convert.ToString(value("ZIndex"), CultureInfo.InvariantCulture);
            css["display"] = visible ? "block" : "none";
            if (transform.Count > 0)
                css["transform"] = HtmlExtern.TransformCss(transform);

            html.Append("<").Append(tag).Append(" id=\"").Append(element.Id).Append("\" class=\"wa-element wa-").Append(HtmlExtern.ElementType(element)).Append("\" style=\"");
            html.Append(WebUtility.HtmlEncode(string.Join(" ", css.Select(c => c.Key + ": " + c.Value + ";"))));
            html.Append("\"");
            foreach (KeyValuePair<string, string> attribute in attributes)
                html.Append(" ").Append(attribute.Key).Append("=\"").Append(WebUtility.HtmlEncode(attribute.Value)).Append("\"");
            html.Append(">");
            foreach (string[] source in sources)
                html.Append("<source src=\"").Append(WebUtility.HtmlEncode(source[0])).Append("\" type=\"").Append(source[1]).Append("\">");
            // The text at that time, as an InnerHtml animation has it.
            if (inner != null)
                html.Append(value("InnerHtml") as string ?? inner);
            html.Append("</").Append(tag).Append(">\r\n");
        }
    }
}
