using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Animator.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Animator.Classes
{
    /// <summary>
    /// Writes a project as a web page: the stage script (Constants.AnimationScriptFileName), its
    /// style sheet (ani.css) and the host page. The runtime (A5Model.Model.JSLibs.WAJS) plays the
    /// stage script in the browser. Media are named "media/&lt;file&gt;" in the script, as the project
    /// keeps them; StorageHelper.ExportProject copies them and rewrites these names for an export.
    /// </summary>
    public static class HtmlExtern
    {
        /// <summary>
        /// The stage script: the project's JavaScript functions under Constants.ScriptClassName
        /// (".custom"), the on/off functions of the effects (".effects"), and the scenes with their
        /// elements, events and storyboards, handed to the runtime's init.
        /// </summary>
        /// <param name="debug">Writes the data indented and lets the runtime log to the console.</param>
        /// <param name="mediaFolder">Folder of the media beside the page (preview "media/"); the script keeps the project's "media/" names, which ExportProject rewrites.</param>
        /// <param name="resFolder">Folder of the runtime files beside the page ("" for the preview).</param>
        /// <param name="crippledRuntimeEnd">Run end from the licensing; the runtime does not play the page after it.</param>
        /// <param name="startSceneIndex">Index in project.Scenes of the scene the page starts with (preview of the current scene); else the scene with the lowest PageNo.</param>
        public static string CreateStageJS(Project project, bool debug, string mediaFolder, string resFolder, string crippledRuntimeEnd, int? startSceneIndex = null)
        {
            // cls names the runtime object in the script. Globals sections go at the top level,
            // other functions under cls.custom and effect functions under cls.effects.
            string cls = Constants.ScriptClassName;
            StringBuilder script = new StringBuilder();
            script.Append("/* ").Append(CommentSafe(project.Name)).Append(": stage script, played by ").Append(A5Model.Model.JSLibs.WAJS.Name).Append(" */\r\n");

            // A new list, so the timed-event functions added below do not change the project's own
            // collection. It is empty when there is no JavaScriptProject.
            List<JavaScriptFunction> functions = project.JavaScriptProject != null ? project.JavaScriptProject.Functions.ToList() : new List<JavaScriptFunction>();
            // A timed event may hold a function that is not (or no longer) in the project's list.
            foreach (JavaScriptFunction function in project.Scenes.SelectMany(s => s.TimeableEvents).Select(e => e.Function))
            {
                // Matching is by Name only, so the function already in the list wins over a timed
                // one with the same name. A second timed function with a name already taken is
                // skipped, and globals sections from events are never added.
                if (function != null && !function.IsGlobalsSection && !functions.Any(f => f.Name == function.Name))
                    functions.Add(function);
            }
            // Globals sections are written as plain text before the member objects, so they stand
            // at the top level of the script.
            foreach (JavaScriptFunction function in functions.Where(f => f.IsGlobalsSection))
                script.Append(function.WriteFunctionText(cls));
            // Each remaining function's text becomes one comma-separated entry of the object
            // literal assigned to cls.custom.
            AppendMembers(script, cls + ".custom", functions.Where(f => !f.IsGlobalsSection));

            // Every Effect in any storyboard of any scene adds its start and end function.
            // StoryboardData calls the same two methods again with the same IdExt and keeps only
            // their names, for the effect's On and Off entries.
            List<JavaScriptFunction> effectFunctions = new List<JavaScriptFunction>();
            foreach (Effect effect in project.Scenes.SelectMany(s => s.Storyboards).SelectMany(sb => sb.Animations).OfType<Effect>())
            {
                effectFunctions.Add(effect.CreateStartFunction(effect.IdExt));
                effectFunctions.Add(effect.CreateEndFunction(effect.IdExt));
            }
            // An effect may return null for either function; those nulls are dropped here.
            AppendMembers(script, cls + ".effects", effectFunctions.Where(f => f != null));

            // The keys of this dictionary become the property names of the object passed to init.
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["Host"] = Constants.MainDivCssClass;
            data["Name"] = project.Name;
            // Round keeps two decimals, so a width of 800.4567 is written as 800.46.
            data["Width"] = Round(project.StageRect.Width);
            data["Height"] = Round(project.StageRect.Height);
            data["Responsive"] = project.StageResponsive;
            data["KeepRatio"] = project.StageResponsiveKeepRatio;
            data["Preload"] = project.Preload;
            data["PreloadAni"] = project.PreloadAni;
            // The unsupported-browser image is written only when ShowImage is on and a file is
            // set. It gets the same "media/" prefix as all other media.
            if (project.ShowImage && !string.IsNullOrEmpty(project.UnsupImage))
                data["UnsupportedImage"] = "media/" + project.UnsupImage;
            data["Debug"] = debug;
            // The value is passed as given; null is written as JSON null.
            data["RuntimeEnd"] = crippledRuntimeEnd;
            // An index outside project.Scenes gives null from ElementAtOrDefault and falls back to
            // the lowest PageNo; for example, index 5 with three scenes. OrderBy is stable, so
            // equal PageNos keep list order. With no scenes, StartScene is null.
            Scene startScene = (startSceneIndex.HasValue ? project.Scenes.ElementAtOrDefault(startSceneIndex.Value) : null) ?? project.Scenes.OrderBy(s => s.PageNo).FirstOrDefault();
            data["StartScene"] = startScene != null ? startScene.IdExt : null;
            data["Scenes"] = project.Scenes.Select(s => SceneData(s)).ToList();

            // Indented JSON only in debug. The JRaw entries from the effects' stage objects are
            // written into the JSON unchanged.
            script.Append(cls).Append(".init(").Append(JsonConvert.SerializeObject(data, debug ? Formatting.Indented : Formatting.None)).Append(");\r\n");
            return script.ToString();
        }

        /// <summary>
        /// The project's style sheet: the stage box in the middle of the page and the CSS classes
        /// of the effects.
        /// </summary>
        public static string CreateCSS(Project project)
        {
            StringBuilder css = new StringBuilder();
            css.Append("/* ").Append(CommentSafe(project.Name)).Append(" */\r\n");
            css.Append("body { margin: 0; padding: 0; }\r\n");
            // Stage box rule. A responsive stage only gets width 100% and no height. A fixed stage
            // gets its rounded size, e.g. "width: 1024.33px" for 1024.333; the doubled braces in
            // the format string give a literal "}".
            css.Append(".").Append(Constants.MainDivCssClass).Append(" { position: relative; overflow: hidden; margin: 0 auto; ");
            if (project.StageResponsive)
                css.Append("width: 100%; }\r\n");
            else
                css.Append(string.Format(CultureInfo.InvariantCulture, "width: {0}px; height: {1}px; }}\r\n", Round(project.StageRect.Width), Round(project.StageRect.Height)));
            // An effect that gives no stage object (a clouds effect without its image) gets no classes either.
            foreach (Effect effect in project.Scenes.SelectMany(s => s.Storyboards).SelectMany(sb => sb.Animations).OfType<Effect>().Where(e => !e.HasStageObject() || !string.IsNullOrWhiteSpace(e.GetStageObjectHtml())))
                css.Append(effect.CreateCSSClasses()).Append("\r\n");
            return css.ToString();
        }

        /// <summary>
        /// The page that loads the runtime files and the stage script from resFolder (relative to
        /// the page; resDir is that folder on disk, where the script and ani.css are already
        /// written: their time stamps keep the browser from showing an old copy).
        /// </summary>
        public static string CreateHostPage(Project project, string resFolder, string resDir)
        {
            // resFolder is joined directly onto file names, so a non-empty value needs its own
            // trailing separator. Null becomes "", which makes the links relative to the page.
            resFolder = resFolder ?? "";
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\r\n<html class=\"no-js\">\r\n<head>\r\n<meta charset=\"utf-8\">\r\n");
            // The compatibility meta tag is written only when the project asks for it.
            if (project.UseChromeFrame)
                html.Append("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge,chrome=1\">\r\n");
            html.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\r\n");
            // The title is HTML-encoded, and a null name gives an empty title.
            html.Append("<title>").Append(WebUtility.HtmlEncode(project.Name ?? "")).Append("</title>\r\n");
            html.Append("<link rel=\"stylesheet\" href=\"").Append(resFolder).Append(A5Model.Model.JSLibs.WACSS.Name).Append("\">\r\n");
            // Stamp appends "?v=<ticks>" only when ani.css exists in resDir; otherwise the link is
            // bare.
            html.Append("<link rel=\"stylesheet\" href=\"").Append(resFolder).Append("ani.css").Append(Stamp(resDir, "ani.css")).Append("\">\r\n");
            html.Append(WebFontLinks(project.Scenes));
            // The libraries load in this fixed order, with WAJS last, all in the head, so they are
            // present before the body's stage script calls init.
            foreach (A5Model.Model.JSLibs lib in new[] { A5Model.Model.JSLibs.Modernizr, A5Model.Model.JSLibs.Jquery_3_3_1, A5Model.Model.JSLibs.SpinJS, A5Model.Model.JSLibs.JQ_Textualizer, A5Model.Model.JSLibs.WAJS })
                html.Append("<script src=\"").Append(resFolder).Append(lib.Name).Append("\"></script>\r\n");
            html.Append("</head>\r\n<body>\r\n");
            // The host div carries the same class that the script sends as Host and that CreateCSS
            // styles as the stage box.
            html.Append("<div id=\"").Append(Constants.DivVarName).Append("\" class=\"").Append(Constants.MainDivCssClass).Append("\"></div>\r\n");
            // The stage script is placed after the host div, so the div exists when the script
            // runs.
            html.Append("<script src=\"").Append(resFolder).Append(Constants.AnimationScriptFileName).Append(Stamp(resDir, Constants.AnimationScriptFileName)).Append("\"></script>\r\n");
            html.Append("</body>\r\n</html>\r\n");
            return html.ToString();
        }

        /// <summary>
        /// The stylesheet links of the web fonts (WebFontManager) that the scenes' elements use, as
        /// their font or at a keyframe.
        /// </summary>
        internal static string WebFontLinks(IEnumerable<Scene> scenes)
        {
            // Collects every element's FontFamily, plus every keyframe value of FontFamily
            // animations, as plain objects. Contains then uses object equality, so only string
            // values equal to a font's Name match.
            List<object> used = scenes.SelectMany(s => s.Elements).Select(e => (object)e.FontFamily).Concat(scenes.SelectMany(s => s.Storyboards).SelectMany(sb => sb.Animations)
                .Where(a => a.Property != null && a.Property.PropName == "FontFamily").SelectMany(a => a.KeyFrames).Select(k => k.KeyValue)).ToList();
            // One stylesheet link is written for each font in the manager's AllFonts whose name is
            // used, requesting all its variants and subsets. A family not known to the manager
            // produces nothing.
            return string.Concat(A5Model.Model.GoogleWebFontApi.WebFontManager.Instance.AllFonts.Where(f => used.Contains(f.Name))
                .Select(f => A5Model.Model.GoogleWebFontApi.GWFApi.GetStylesheet(f, string.Join(",", f.Variants), string.Join(",", f.Subsets)) + "\r\n"));
        }

        #region Scenes

        /// <summary>
        /// One scene entry: its look, its events, its timed function calls, its drawn elements plus
        /// effect objects, and its storyboards.
        /// </summary>
        private static Dictionary<string, object> SceneData(Scene scene)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["IdExt"] = scene.IdExt;
            // The scene's AutoName is sent as Name.
            data["Name"] = scene.AutoName;
            data["AutoStart"] = scene.AutoStart;
            data["BackgroundColor"] = scene.BackgroundColor;
            data["BackgroundTransparent"] = scene.BackgroundTransparent;
            if (!string.IsNullOrEmpty(scene.BackgroundImagePath))
                data["BackgroundImage"] = "media/" + scene.BackgroundImagePath;

            // Only events whose type ActionName maps get an entry, so this dictionary may be
            // empty.
            Dictionary<string, object> events = new Dictionary<string, object>();
            AddAction(events, "SceneLoad", scene.OnSceneLoad, scene.OnSceneLoadParam, scene.OnSceneLoadTransition, scene.OnSceneLoadTransDuration);
            AddAction(events, "AnimationFinished", scene.OnAnimationFinished, scene.OnAnimationFinishedParam, scene.OnAnimationFinishedTransition, scene.OnAnimationFinishedTransDuration);
            AddAction(events, "KeyDown", scene.OnKeyDown, scene.OnKeyDownParam, scene.OnKeyDownTransition, scene.OnKeyDownTransDuration);
            AddAction(events, "KeyPress", scene.OnKeyPress, scene.OnKeyPressParam, scene.OnKeyPressTransition, scene.OnKeyPressTransDuration);
            AddAction(events, "KeyUp", scene.OnKeyUp, scene.OnKeyUpParam, scene.OnKeyUpTransition, scene.OnKeyUpTransDuration);
            data["Events"] = events;

            // Timed events without a function are dropped and the rest are sorted by time. Each
            // one refers to its function by name, which CreateStageJS has put into the script;
            // 1500.004 ms is written as 1500.
            data["Timed"] = scene.TimeableEvents.Where(e => e.Function != null)
                .OrderBy(e => e.Time)
                .Select(e => new Dictionary<string, object>() { { "Time", Round(e.Time.TotalMilliseconds) }, { "Function", e.Function.Name } })
                .ToList();

            List<object> elements = new List<object>();
            // IsOnStage leaves out groups and scene backgrounds.
            foreach (Element element in scene.Elements.Where(IsOnStage))
                elements.Add(ElementData(element));
            // The effects' own objects (one or more, in the runtime's element form) are taken over
            // as written.
            foreach (Effect effect in scene.Storyboards.SelectMany(sb => sb.Animations).OfType<Effect>().Where(e => e.HasStageObject()))
            {
                string stageObjects = effect.GetStageObjectHtml();
                // Blank HTML adds nothing. JRaw makes Json.NET write the trimmed text without
                // quoting, so it must already be valid JSON where it lands in the Elements array.
                if (!string.IsNullOrWhiteSpace(stageObjects))
                    elements.Add(new JRaw(stageObjects.Trim()));
            }
            data["Elements"] = elements;
            data["Storyboards"] = scene.Storyboards.Select(sb => StoryboardData(sb)).ToList();
            return data;
        }

        /// <summary>
        /// Writes one event entry as Type, Param, Transition and Duration. For example, LoadScene
        /// with a null param and no transition gives Type "scene", Param "", Transition "none" and
        /// the given duration. Types that ActionName does not map leave the dictionary unchanged.
        /// </summary>
        private static void AddAction(Dictionary<string, object> events, string name, EventTypes type, string param, Transition transition, int duration)
        {
            string action = ActionName(type);
            if (action == null)
                return;
            events[name] = new Dictionary<string, object>()
            {
                { "Type", action },
                { "Param", param ?? "" },
                { "Transition", transition != null ? transition.HtmlName : "none" },
                { "Duration", duration }
            };
        }

        /// <summary>
        /// Four event types map to runtime action names. Any other type gives null, which AddAction
        /// reads as no action.
        /// </summary>
        private static string ActionName(EventTypes type)
        {
            switch (type)
            {
                case EventTypes.ExecCustomFunction: return "function";
                case EventTypes.LoadScene: return "scene";
                case EventTypes.LoadTimeLine: return "timeline";
                case EventTypes.GoToUrl: return "url";
                default: return null;
            }
        }

        #endregion

        #region Elements

        /// <summary>
        /// A group only bundles other elements and a scene background only hosts an effect: neither
        /// is drawn.
        /// </summary>
        internal static bool IsOnStage(Element element)
        {
            // Everything else counts as drawn, including element types not named here.
            return !(element is ElementGroup) && !(element is ESceneBackground);
        }

        /// <summary>
        /// Kind of the element in the page, also its CSS class "wa-&lt;kind&gt;".
        /// </summary>
        internal static string ElementType(Element element)
        {
            // The tests run in this order and the first match wins; any other drawn element is a
            // "box".
            if (element is EImage) return "image";
            if (element is ETextBox) return "text";
            if (element is EButton) return "button";
            if (element is EVideo) return "video";
            if (element is ESound) return "sound";
            if (element is EYoutube) return "youtube";
            if (element is ESVG) return "svg";
            if (element is EGeometry) return "geometry";
            if (element is ECanvas) return "canvas";
            return "box";
        }

        /// <summary>
        /// Tag, attributes and content of the element: the media elements get their sources.
        /// </summary>
        internal static void ElementMarkup(Element element, out string tag, out Dictionary<string, string> attributes, out List<string[]> sources, out string html)
        {
            // Defaults are a div holding the element's InnerHtml, with no attributes or sources.
            // Each media kind below replaces the tag and clears html, so its content comes from
            // attributes or sources.
            tag = "div";
            attributes = new Dictionary<string, string>();
            sources = new List<string[]>();
            html = element.InnerHtml;
            EVideo video = element as EVideo;
            ESound sound = element as ESound;
            EYoutube youtube = element as EYoutube;
            ECanvas canvas = element as ECanvas;
            if (video != null)
            {
                tag = "video";
                html = null;
                // Every video gets the same fixed poster image from the media folder, and preload
                // is set to auto.
                attributes["poster"] = "media/" + A5Model.Model.JSLibs.VideoPng.Name;
                attributes["preload"] = "auto";
                // Only files that are set become sources, in this order. Under HTML rules the
                // browser plays the first source it can.
                AddSource(sources, video.FileMp4, "video/mp4");
                AddSource(sources, video.FileOgg, "video/ogg");
            }
            else if (sound != null)
            {
                tag = "audio";
                html = null;
                attributes["preload"] = "auto";
                AddSource(sources, sound.FileMp3, "audio/mpeg");
                AddSource(sources, sound.FileOgg, "audio/ogg");
                AddSource(sources, sound.FileWav, "audio/wav");
            }
            else if (youtube != null)
            {
                tag = "iframe";
                html = null;
                // The video id is URL-escaped before it goes into the embed address; a null id
                // gives an empty one.
                attributes["src"] = "https://www.youtube.com/embed/" + Uri.EscapeDataString(youtube.VideoId ?? "");
                attributes["frameborder"] = "0";
                attributes["allowfullscreen"] = "allowfullscreen";
            }
            else if (canvas != null)
            {
                tag = "canvas";
                html = null;
                // The canvas drawing size comes from its resolution, rounded and formatted
                // invariantly, so 300.456 becomes "300.46".
                attributes["width"] = Round(canvas.ResolutionX).ToString(CultureInfo.InvariantCulture);
                attributes["height"] = Round(canvas.ResolutionY).ToString(CultureInfo.InvariantCulture);
            }
        }

        private static void AddSource(List<string[]> sources, string file, string type)
        {
            // Each source is a pair of media path and MIME type, e.g. ["media/clip.mp4",
            // "video/mp4"].
            if (!string.IsNullOrEmpty(file))
                sources.Add(new[] { "media/" + file, type });
        }

        /// <summary>
        /// CSS of the element for the given property values (value(name) gives the value of the
        /// animatable property of that name). Position, size, z-index and visibility are left to
        /// the caller; the transform is returned apart.
        /// </summary>
        internal static Dictionary<string, string> ElementCss(Func<string, object> value, out Dictionary<string, double> transform)
        {
            // value(name) stands for the property's value. Each key is a CSS property name; a
            // value of null marks it as absent and is removed at the end.
            Dictionary<string, string> css = new Dictionary<string, string>();
            css["opacity"] = Num(value("Opacity"));

            // A FillStyle value that is not a FillStyles, such as null, counts as None.
            FillStyles fill = value("FillStyle") is FillStyles ? (FillStyles)value("FillStyle") : FillStyles.None;
            string image = value("BackgroundImagePath") as string;
            if (fill == FillStyles.Color)
                css["background-color"] = value("BackgroundColor") as string;
            // A background image takes precedence over a gradient. A Color fill still sets
            // background-color next to an image.
            if (!string.IsNullOrEmpty(image))
                css["background-image"] = "url('media/" + image + "')";
            else if (fill == FillStyles.Gradient)
                css["background-image"] = string.Format(CultureInfo.InvariantCulture, "linear-gradient({0}deg, {1}, {2})", Num(value("GradientAngle")), value("GradientColor1"), value("GradientColor2"));

            // The "as string" casts turn missing or non-string values into null, and those entries
            // are dropped below.
            css["color"] = value("TextColor") as string;
            css["font-family"] = value("FontFamily") as string;
            // Num turns a missing value into 0, so the size still reads "0px".
            css["font-size"] = Num(value("FontSize")) + "px";
            css["line-height"] = Num(value("LineHeight"));
            css["letter-spacing"] = Num(value("LetterSpacing")) + "px";
            css["word-spacing"] = Num(value("WordSpacing")) + "px";
            css["text-align"] = value("TextAlign") as string;
            // The three flags become their CSS keyword or its normal or none form; only a boxed
            // true counts as on.
            css["font-weight"] = CssStep("Bold", value("Bold"));
            css["font-style"] = CssStep("Italic", value("Italic"));
            css["text-decoration"] = CssStep("Underline", value("Underline"));

            // Each side writes border width, style and color plus padding; "Left" gives
            // border-left-width and padding-left.
            foreach (string side in new[] { "Top", "Left", "Right", "Bottom" })
            {
                string name = side.ToLower();
                css["border-" + name + "-width"] = Num(value("BorderWidth" + side)) + "px";
                css["border-" + name + "-style"] = value("BorderStyle" + side) as string;
                css["border-" + name + "-color"] = value("BorderColor" + side) as string;
                css["padding-" + name] = Num(value("Padding" + side)) + "px";
            }
            css["border-top-left-radius"] = Num(value("BorderRadiusTopLeft")) + "px";
            css["border-top-right-radius"] = Num(value("BorderRadiusTopRight")) + "px";
            css["border-bottom-left-radius"] = Num(value("BorderRadiusBottomLeft")) + "px";
            css["border-bottom-right-radius"] = Num(value("BorderRadiusBottomRight")) + "px";

            // Shadow returns null when x, y and blur are all zero, and then no shadow key is
            // written.
            string boxShadow = Shadow(value("ShadowXOffset"), value("ShadowYOffset"), value("ShadowBlurRadius"), value("ShadowColor"));
            if (boxShadow != null)
                css["box-shadow"] = boxShadow;
            string textShadow = Shadow(value("TextShadowXOffset"), value("TextShadowYOffset"), value("TextShadowBlurRadius"), value("TextShadowColor"));
            if (textShadow != null)
                css["text-shadow"] = textShadow;

            transform = new Dictionary<string, double>();
            // Only non-zero values of these five properties are kept, keyed by each property's
            // HtmlName, which TransformCss later writes as a function name.
            foreach (string name in new[] { "DrehungX", "DrehungY", "DrehungZ", "NeigungX", "NeigungY" })
            {
                double angle = ToDouble(value(name));
                if (angle != 0)
                    transform[AnimatableProperties.Instance.GetPropertyByName(name).HtmlName] = angle;
            }
            // ToList copies the keys first, because a dictionary cannot be changed while it is
            // being enumerated.
            foreach (string key in css.Where(p => p.Value == null).Select(p => p.Key).ToList())
                css.Remove(key);
            return css;
        }

        /// <summary>CSS text of a transform, e.g. "rotateZ(45deg)".</summary>
        internal static string TransformCss(Dictionary<string, double> transform)
        {
            // Each entry becomes name(value). Names starting with rotate or skew get "deg", others
            // no unit, so rotateZ 45 and skewX 10 give "rotateZ(45deg) skewX(10deg)".
            return string.Join(" ", transform.Select(t => t.Key + "(" + Num(t.Value) + (t.Key.StartsWith("rotate") || t.Key.StartsWith("skew") ? "deg" : "") + ")"));
        }

        private static string Shadow(object x, object y, object blur, object color)
        {
            // With no offset and no blur there is no shadow. A non-string color falls back to
            // black, so x 2, y 3, blur 0 and a null color give "2px 3px 0px #000000".
            if (ToDouble(x) == 0 && ToDouble(y) == 0 && ToDouble(blur) == 0)
                return null;
            return Num(x) + "px " + Num(y) + "px " + Num(blur) + "px " + (color as string ?? "#000000");
        }

        /// <summary>CSS value of a property that changes at its keyframe.</summary>
        private static string CssStep(string propName, object value)
        {
            // true.Equals is true only for a boxed bool true; null, false or the string "true"
            // give the off keyword. Other names are converted invariantly, and null stays null.
            switch (propName)
            {
                case "Bold": return true.Equals(value) ? "bold" : "normal";
                case "Italic": return true.Equals(value) ? "italic" : "normal";
                case "Underline": return true.Equals(value) ? "underline" : "none";
                default: return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Builds one element entry: placement as px strings, the CSS of its default values, the
        /// raw shadow parts, markup, button states and events.
        /// </summary>
        private static Dictionary<string, object> ElementData(Element element)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            string tag, html;
            Dictionary<string, string> attributes;
            List<string[]> sources;
            ElementMarkup(element, out tag, out attributes, out sources, out html);
            // Reads the element's default value, not an animated one, of the property with the
            // given name.
            Func<string, object> value = name => element.GetDefaultValueByProperty(AnimatableProperties.Instance.GetPropertyByName(name));
            Dictionary<string, double> transform;

            data["Oid"] = element.IdExt;
            data["Name"] = element.Name;
            data["Tag"] = tag;
            data["Type"] = ElementType(element);
            // Position and size are rounded px strings, so Left 12.3456 becomes "12.35px".
            data["Left"] = Num(element.Left) + "px";
            data["Top"] = Num(element.Top) + "px";
            data["Width"] = Num(element.Width) + "px";
            data["Height"] = Num(element.Height) + "px";
            data["ZIndex"] = element.ZIndex;
            data["Visible"] = element.Visible;
            Dictionary<string, string> css = ElementCss(value, out transform);
            // The element's own background image goes into BackgroundImage and is removed from
            // Css, so it is not given twice.
            if (!string.IsNullOrEmpty(element.BackgroundImagePath))
            {
                data["BackgroundImage"] = "media/" + element.BackgroundImagePath;
                css.Remove("background-image");
            }
            data["Css"] = css;
            data["Transform"] = transform;
            // Both shadows are always written as [x, y, blur, color]. Shadow tracks change one
            // slot of these by its Part index, 0 to 3 as set in TrackKind.
            data["Shadow"] = new Dictionary<string, object>()
            {
                { "box-shadow", new object[] { ToDouble(element.ShadowXOffset), ToDouble(element.ShadowYOffset), ToDouble(element.ShadowBlurRadius), element.ShadowColor } },
                { "text-shadow", new object[] { ToDouble(element.TextShadowXOffset), ToDouble(element.TextShadowYOffset), ToDouble(element.TextShadowBlurRadius), element.TextShadowColor } }
            };
            // Attr, Sources and Html appear only when they have content.
            if (attributes.Count > 0)
                data["Attr"] = attributes;
            if (sources.Count > 0)
                data["Sources"] = sources;
            if (!string.IsNullOrEmpty(html))
                data["Html"] = html;

            // Every button gets States, possibly empty; Hover and Pressed appear only when that
            // state element exists.
            EButton button = element as EButton;
            if (button != null)
            {
                Dictionary<string, object> states = new Dictionary<string, object>();
                if (button.HoverState != null)
                    states["Hover"] = StateCss(button.HoverState);
                if (button.PressedState != null)
                    states["Pressed"] = StateCss(button.PressedState);
                data["States"] = states;
            }

            Dictionary<string, object> events = new Dictionary<string, object>();
            // Only Click carries a transition. The mouse events pass none, so they are written
            // with "none" and 0.
            AddAction(events, "Click", element.OnMouseClick, element.OnMouseClickParam, element.OnMouseClickTransition, element.OnMouseClickTransDuration);
            AddAction(events, "MouseOver", element.OnMouseOver, element.OnMouseOverParam, null, 0);
            AddAction(events, "MouseOut", element.OnMouseOut, element.OnMouseOutParam, null, 0);
            AddAction(events, "MouseDown", element.OnMouseDown, element.OnMouseDownParam, null, 0);
            AddAction(events, "MouseUp", element.OnMouseUp, element.OnMouseUpParam, null, 0);
            // Events is left out when none of the element's events map to an action.
            if (events.Count > 0)
                data["Events"] = events;
            return data;
        }

        /// <summary>CSS of a button state; the state follows the size and position of its button.</summary>
        private static Dictionary<string, string> StateCss(Element state)
        {
            // Unlike the element's own CSS, the state's CSS always holds transform,
            // background-image and background-color. Missing ones get "none" or "transparent", so
            // the state carries its own values for these three.
            Dictionary<string, double> transform;
            Dictionary<string, string> css = ElementCss(name => state.GetDefaultValueByProperty(AnimatableProperties.Instance.GetPropertyByName(name)), out transform);
            css["transform"] = transform.Count > 0 ? TransformCss(transform) : "none";
            if (!css.ContainsKey("background-image"))
                css["background-image"] = "none";
            if (!css.ContainsKey("background-color"))
                css["background-color"] = "transparent";
            return css;
        }

        #endregion

        #region Storyboards

        private static Dictionary<string, object> StoryboardData(Storyboard storyboard)
        {
            // Effects are kept apart from tracks: an effect only switches between its on and off
            // function at its bool keyframes.
            List<object> tracks = new List<object>();
            List<object> effects = new List<object>();
            // The duration is the storyboard's own, extended to its latest keyframe. A 2000 ms
            // storyboard with a keyframe at 2500 ms reports 2500.
            double duration = storyboard.Duration.TotalMilliseconds;
            foreach (Animation animation in storyboard.Animations)
            {
                if (animation.KeyFrames.Count > 0)
                    duration = Math.Max(duration, animation.KeyFrames.Max(k => k.KeyTime.TotalMilliseconds));
                Effect effect = animation as Effect;
                if (effect != null)
                {
                    JavaScriptFunction on = effect.CreateStartFunction(effect.IdExt);
                    JavaScriptFunction off = effect.CreateEndFunction(effect.IdExt);
                    // On and Off are null when the effect gives no function. Keys holds [ms, bool]
                    // for each keyframe with a bool value, in time order.
                    effects.Add(new Dictionary<string, object>()
                    {
                        { "On", on != null ? on.Name : null },
                        { "Off", off != null ? off.Name : null },
                        { "Keys", effect.KeyFrames.Where(k => k.KeyValue is bool).OrderBy(k => k.KeyTime).Select(k => new object[] { Round(k.KeyTime.TotalMilliseconds), k.KeyValue }).ToList() }
                    });
                    // An effect never becomes a property track.
                    continue;
                }
                Dictionary<string, object> track = TrackData(storyboard, animation);
                // TrackData returns null for animations the runtime does not play, and those are
                // skipped.
                if (track != null)
                    tracks.Add(track);
            }
            return new Dictionary<string, object>()
            {
                { "IdExt", storyboard.IdExt },
                { "Name", storyboard.Name },
                { "Main", storyboard.IsMainStoryboard },
                { "Duration", Round(duration) },
                { "Tracks", tracks },
                { "Effects", effects }
            };
        }

        /// <summary>
        /// The keyframes of one animation as [ms, value, easing]. As in Storyboard.GetPropertyValue,
        /// a keyframe without a value keeps the value reached so far, and the timing function of a
        /// keyframe shapes the way from the keyframe before it.
        /// </summary>
        private static Dictionary<string, object> TrackData(Storyboard storyboard, Animation animation)
        {
            Element element = animation.Element;
            AnimatableProperty property = animation.Property;
            // No track without an element and a property, or for a group or scene background.
            if (element == null || property == null || !IsOnStage(element))
                return null;
            string kind, prop, unit;
            int part;
            // Properties that TrackKind rejects produce no track.
            if (!TrackKind(property, out kind, out prop, out unit, out part))
                return null;
            // A Bézier path gives the position, as in Storyboard.GetResolvedPosition.
            if ((property.PropName == "Left" || property.PropName == "Top") && storyboard.Animations.Any(a => a.Element == element && a.Property != null && a.Property.PropName == "Bézier" && a.KeyFrames.Any(k => k.KeyValue != null)))
                return null;

            // reached starts at the element's default value and carries forward. For example,
            // default opacity 1 with keyframes at 0 (no value), 1000 (0.5) and 2000 (no value)
            // gives [0,1], [1000,0.5] and [2000,0.5].
            object reached = element.GetDefaultValueByProperty(property);
            List<object> keys = new List<object>();
            foreach (KeyFrame frame in animation.KeyFrames.OrderBy(k => k.KeyTime))
            {
                if (frame.KeyValue != null)
                    reached = frame.KeyValue;
                // A null from TrackValue, such as a Bézier keyframe without a BezierPoint, skips
                // that keyframe.
                object value = TrackValue(kind, property.PropName, reached);
                if (value != null)
                    keys.Add(new object[] { Round(frame.KeyTime.TotalMilliseconds), value, EasingCurve(frame.TimingFunction) });
            }
            // An animation without a usable keyframe gives no track.
            if (keys.Count == 0)
                return null;
            Dictionary<string, object> track = new Dictionary<string, object>()
            {
                { "Oid", element.IdExt },
                { "Kind", kind },
                { "Prop", prop },
                { "Tween", property.HasTransition && (kind == "number" || kind == "color" || kind == "transform" || kind == "shadow" || kind == "bezier") },
                { "Keys", keys }
            };
            // Unit is written only when set, and Part only for shadow tracks.
            if (unit != "")
                track["Unit"] = unit;
            if (kind == "shadow")
                track["Part"] = part;
            return track;
        }

        /// <summary>
        /// How the runtime applies the property (kind), under which CSS name and unit. False for
        /// the properties the runtime does not animate (fill style, gradient, reflection, geometry).
        /// </summary>
        private static bool TrackKind(AnimatableProperty property, out string kind, out string prop, out string unit, out int part)
        {
            // Defaults are the property's HtmlName with no unit and part 0. Named properties are
            // matched first, then name prefixes, then the property group, so a BorderStyle
            // property is "css" even if it is also a string transition.
            prop = property.HtmlName;
            unit = "";
            part = 0;
            switch (property.PropName)
            {
                case "Bézier": kind = "bezier"; return true;
                case "Visible": kind = "visible"; return true;
                case "BackgroundImagePath": kind = "image"; return true;
                case "InnerHtml": kind = "html"; return true;
                case "Playing": kind = "playing"; return true;
                case "ZIndex":
                case "FontFamily":
                case "TextAlign":
                case "Bold":
                case "Italic":
                case "Underline":
                    kind = "css";
                    return true;
            }
            if (property.PropName.StartsWith("BorderStyle"))
            {
                kind = "css";
                return true;
            }
            // "ShadowColor" also starts with "Shadow" and gets part 3. "TextShadowBlurRadius"
            // becomes text-shadow part 2.
            if (property.PropName.StartsWith("Shadow") || property.PropName.StartsWith("TextShadow"))
            {
                kind = "shadow";
                prop = property.PropName.StartsWith("Text") ? "text-shadow" : "box-shadow";
                part = property.PropName.EndsWith("XOffset") ? 0 : property.PropName.EndsWith("YOffset") ? 1 : property.PropName.EndsWith("BlurRadius") ? 2 : 3;
                return true;
            }
            // Transform-group properties keep their HtmlName as the CSS function name, which
            // matches what ElementCss keys its transform by.
            if (property.HtmlGroupType == AnimatableProperty.HtmlGroupTypes.Transforms)
            {
                kind = "transform";
                return true;
            }
            // A string-typed transition property is treated as a color.
            if (property.HtmlGroupType == AnimatableProperty.HtmlGroupTypes.Transition && property.PropType == typeof(string))
            {
                kind = "color";
                return true;
            }
            // Numeric transition properties get px, except Opacity and LineHeight, which stay
            // unitless; FontSize, for example, becomes a number in px.
            if (property.HtmlGroupType == AnimatableProperty.HtmlGroupTypes.Transition && (property.PropType == typeof(double) || property.PropType == typeof(int)))
            {
                kind = "number";
                unit = (property.PropName == "Opacity" || property.PropName == "LineHeight") ? "" : "px";
                return true;
            }
            // Anything else, such as fill style or gradient, is not animated by the runtime.
            kind = null;
            return false;
        }

        private static object TrackValue(string kind, string propName, object value)
        {
            // A missing value skips the keyframe in TrackData.
            if (value == null)
                return null;
            switch (kind)
            {
                case "number":
                case "transform":
                    return Round(ToDouble(value));
                case "shadow":
                    // The color slot of a shadow stays a string, and the numeric slots are
                    // rounded.
                    return value is string ? value : (object)Round(ToDouble(value));
                case "visible":
                case "playing":
                    // Only a boxed true is shown or played; any other value is false.
                    return true.Equals(value);
                case "image":
                    // An empty path gives "" to clear the image; any other path gets the "media/"
                    // prefix.
                    return string.IsNullOrEmpty(value as string) ? "" : "media/" + value;
                case "css":
                    return CssStep(propName, value);
                case "bezier":
                    BezierPoint point = value as BezierPoint;
                    if (point == null)
                        return null;
                    // The point is written as [x, y, startX, startY, endX, endY]. A calculated
                    // point uses its own position for both direction points.
                    bool calculated = point.IsCalculatedPoint;
                    return new[] { Round(point.Pos.X), Round(point.Pos.Y), Round(calculated ? point.Pos.X : point.StartDir.X), Round(calculated ? point.Pos.Y : point.StartDir.Y), Round(calculated ? point.Pos.X : point.EndDir.X), Round(calculated ? point.Pos.Y : point.EndDir.Y) };
                default:
                    // Strings and bools pass unchanged, and other values become invariant strings.
                    return value is string || value is bool ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The timing function as the control points of a CSS cubic-bezier (null for linear), the
        /// same curves as Storyboard.GetPropertyValue uses.
        /// </summary>
        private static double[] EasingCurve(EasingItem easing)
        {
            // Null means linear, and the runtime gets null for that keyframe.
            if (easing == null)
                return null;
            switch (easing.EasingType)
            {
                // These three are the control points of the CSS ease-in, ease-out and ease-in-out
                // keywords.
                case Easing.EasingType.EaseIn: return new[] { 0.42, 0, 1, 1 };
                case Easing.EasingType.EaseOut: return new[] { 0, 0, 0.58, 1 };
                case Easing.EasingType.EaseInOut: return new[] { 0.42, 0, 0.58, 1 };
                // A custom curve's points are divided by 1000 with Y flipped as 1 - y/1000 and
                // rounded to four digits. Start (250, 900) gives 0.25 and 0.1.
                case Easing.EasingType.Custom: return new[] { Round(easing.Start.X / 1000d, 4), Round(1 - easing.Start.Y / 1000d, 4), Round(easing.End.X / 1000d, 4), Round(1 - easing.End.Y / 1000d, 4) };
                default: return null;
            }
        }

        #endregion

        #region Helpers

        private static void AppendMembers(StringBuilder script, string target, IEnumerable<JavaScriptFunction> functions)
        {
            // Writes target = { entries }; with ",\r\n" between entries. Texts that are empty
            // after TrimEnd are skipped, so no empty entry or stray comma appears. No functions
            // gives an empty object.
            script.Append(target).Append(" = {\r\n");
            script.Append(string.Join(",\r\n", functions.Select(f => f.WriteFunctionText(Constants.ScriptClassName).TrimEnd()).Where(t => t != "")));
            script.Append("\r\n};\r\n");
        }

        private static string Stamp(string dir, string fileName)
        {
            // Without a folder, or when the file does not exist, the link gets no stamp.
            if (string.IsNullOrEmpty(dir))
                return "";
            string path = Path.Combine(dir, fileName);
            // The UTC write time in ticks changes each time the file is rewritten, so the URL
            // changes and a cached copy is not reused.
            return File.Exists(path) ? "?v=" + File.GetLastWriteTimeUtc(path).Ticks.ToString(CultureInfo.InvariantCulture) : "";
        }

        private static string CommentSafe(string text)
        {
            return (text ?? "").Replace("*/", "* /");
        }

        internal static double ToDouble(object value)
        {
            // Null, strings and bools count as 0, so even the string "12" gives 0.
            if (value == null || value is string || value is bool)
                return 0;
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
                // Values that Convert cannot turn into a number, such as a BezierPoint, raise
                // InvalidCastException and give 0.
                return 0;
            }
        }

        internal static double Round(double value, int digits = 2)
        {
            // Math.Round uses round-half-to-even by default, so 0.125 becomes 0.12.
            return Math.Round(value, digits);
        }

        internal static string Num(object value)
        {
            // Invariant formatting always writes "." as the decimal separator, whatever the
            // machine's culture, so 12.3456 gives "12.35".
            return Round(ToDouble(value)).ToString(CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
