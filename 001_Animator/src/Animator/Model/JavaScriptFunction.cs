/*
 * A named JavaScript function whose body is edited as Text. It is emitted in one of three forms:
 * wrapped as a plain function, as an object-literal member by WriteFunctionText, or unwrapped when
 * IsGlobalsSection marks it as top-level code. Setting Name keeps the stored header in step, and
 * each emitted form replaces Constants.ScriptClassName with the project name passed in.
 */
using System;

namespace Animator.Model
{
    [Serializable]
    public class JavaScriptFunction : ModelBase, MonitoredUndo.ISupportsUndo
    {
        private string name;
        private bool isGlobalsSection;
        private string text;
        /// <summary>
        /// Stays "function a() {" until Name is first set.
        /// </summary>
        private string text_header = "function a() {";
        private string text_footer = "}";

        public JavaScriptFunction()
        {
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (this.name == value)
                    return;
                MonitoredUndo.DefaultChangeFactory.OnChanging(this, "Name", this.name, value);
                this.name = value;
                // Doubled braces escape the format string, so Name "init" gives "function init()
                // {".
                this.text_header = string.Format("function {0}() {{", value);
                this.FirePropertyChanged("Name");
            }
        }

        public bool IsGlobalsSection
        {
            get
            {
                return this.isGlobalsSection;
            }
            set
            {
                if (this.isGlobalsSection == value)
                    return;
                MonitoredUndo.DefaultChangeFactory.OnChanging(this, "IsGlobalsSection", this.isGlobalsSection, value);
                this.isGlobalsSection = value;
                this.FirePropertyChanged("IsGlobalsSection");
            }
        }

        public string Text_Header
        {
            get
            {
                if (this.isGlobalsSection)
                    return "";
                else
                    return this.text_header;
            }
        }

        public string Text_Footer
        {
            get
            {
                if (this.isGlobalsSection)
                    return "";
                else
                    return this.text_footer;
            }
        }

        /// <summary>
        /// The getter wraps the stored body, but the setter stores its value as the whole body.
        /// Writing back a value read here would therefore put the header and footer inside the
        /// body.
        /// </summary>
        public string Text
        {
            get
            {
                if (this.isGlobalsSection)
                    return this.text;
                else
                    return this.text_header + "\r\n" + this.text + "\r\n" + this.text_footer;
            }
            set
            {
                if (this.text == value)
                    return;
                MonitoredUndo.DefaultChangeFactory.OnChanging(this, "Text", this.text, value);
                this.text = value;
                this.FirePropertyChanged("Text");
            }
        }

        public string Text_Body => this.text;

        public string GetTextExt(string projectNameExt)
        {
            return this.Text.Replace(Animator.Classes.Constants.ScriptClassName, projectNameExt);
        }

        /// <summary>
        /// Always returns the shared root, even while MyUndoRoot.IsCopying is set, unlike KeyFrame.
        /// </summary>
        public object GetUndoRoot()
        {
            return MyUndoRoot.Instance;
        }

        public string WriteFunctionText(string projectNameExt)
        {
            // A function with no body yields nothing.
            if (this.Text_Body == null)
                return "";
            string result = "";
            // The body alone is written: the member header below wraps it, so the "function
            // Name() {" wrapper of Text must not be nested inside it.
            // Splitting on the CR and LF characters separately leaves an empty entry between each
            // CRLF pair. Such entries and whitespace-only lines are dropped below.
            string[] lines = this.Text_Body.Replace(Animator.Classes.Constants.ScriptClassName, projectNameExt).Split("\r\n".ToCharArray());
            if (lines.Length != 0)
            {
                // Example: Name "go" with body "a();\r\nb();" gives "go : function() {", then
                // "\ta();" and "\tb();" each on its own line, then "}".
                if (!this.IsGlobalsSection)
                    result = result + this.Name + " : function() {\r\n";
                for (int index = 0; index < lines.Length; ++index)
                {
                    if (lines[index].Trim() != "")
                        result = result + "\t" + lines[index] + "\r\n";
                }
                // A globals section ends with a blank line instead of a closing brace.
                result = !this.IsGlobalsSection ? result + "}\r\n" : result + "\r\n";
            }
            return result;
        }
    }
}
