using System;
using System.Collections.Generic;
using System.Text;

namespace Animator.Classes
{
    /// <summary>
    /// Rules for names that appear in the exported HTML and script.
    /// </summary>
    public class HtmlHelper
    {
        private static HtmlHelper instance;

        private static readonly HashSet<string> reservedWords = new HashSet<string>(new[]
        {
            "abstract", "arguments", "await", "boolean", "break", "byte", "case", "catch", "char", "class",
            "const", "continue", "debugger", "default", "delete", "do", "double", "else", "enum", "eval",
            "export", "extends", "false", "final", "finally", "float", "for", "function", "goto", "if",
            "implements", "import", "in", "instanceof", "int", "interface", "let", "long", "native", "new",
            "null", "package", "private", "protected", "public", "return", "short", "static", "super", "switch",
            "synchronized", "this", "throw", "throws", "transient", "true", "try", "typeof", "var", "void",
            "volatile", "while", "with", "yield", "undefined", "NaN", "Infinity"
        });

        private HtmlHelper()
        {
        }

        public static HtmlHelper Instance
        {
            get
            {
                if (instance == null)
                    instance = new HtmlHelper();
                return instance;
            }
        }

        /// <summary>
        /// True for a word that can't name a variable or function in JavaScript (case-sensitive).
        /// </summary>
        public bool IsJavascriptReservedWord(string word)
        {
            return word != null && reservedWords.Contains(word);
        }

        /// <summary>
        /// The name as an HTML id and script identifier: ASCII letters, digits and underscores are
        /// kept, anything else becomes an underscore, and a leading digit gets an underscore in
        /// front. Null stays null.
        /// </summary>
        public static string MakeWebSafeName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            StringBuilder buffer = new StringBuilder(name.Length + 1);
            foreach (char c in name)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_')
                    buffer.Append(c);
                else
                    buffer.Append('_');
            }
            if (char.IsDigit(buffer[0]))
                buffer.Insert(0, '_');
            return buffer.ToString();
        }
    }
}
