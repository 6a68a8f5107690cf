/*
 * Classifies tokens of JavaScript text and colours them for display in WPF flow-document inlines.
 * A caller splits text with SplitWordsRegex, passes each piece to GetWordTypeID to get a category
 * number, then hands the inline and that number to FormatInlineForID, which sets its foreground
 * brush. The pattern and word sets are static and read-only, so every instance shares them and the
 * class keeps no per-instance state.
 */
using System.Windows.Media;
using System.Windows.Documents;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Animator.Classes;
using System;

namespace Animator.Controls
{
    public class JavaScriptParagraphProcessor
    {
        public JavaScriptParagraphProcessor()
        {
        }

        /// <summary>
        /// Returns the shared static compiled pattern, so every instance hands out the same Regex
        /// object.
        /// </summary>
        public Regex SplitWordsRegex { get { return splitWordsRegex; } }

        /// <summary>
        /// The delimiters sit in a capturing group, so Regex.Split keeps them as tokens: "a+b(c)"
        /// splits into "a", "+", "b", "(", "c", ")" and a trailing empty string, while "." is not a
        /// delimiter, so "document.write" stays one token and matches neither set.
        /// </summary>
        private static readonly Regex splitWordsRegex = new Regex(@"(\s|\(|\)|\+|\-|\%|\*|\[|\]|/)", RegexOptions.Compiled);

        /// <summary>
        /// The sets are tested in a fixed order, so a word in both counts as a keyword; anything in
        /// neither set and not starting with "@" gets 0, including the empty strings Regex.Split
        /// yields after a trailing delimiter or between adjacent ones.
        /// </summary>
        public int GetWordTypeID(string word)
        {
            // The keyword set ignores case, so "IF" and "If" both return 1.
            if (keywords.Contains(word))
            {
                return 1;
            }
            else if (functions.Contains(word))
            {
                return 2;
            }
            else if (word.StartsWith("@"))
            {
                return 3;
            }
            return 0;
        }

        /// <summary>
        /// Matched ignoring case under the current culture; the operators +, -, * and / are listed
        /// so that those delimiter tokens kept by the split are coloured as keywords, while %,
        /// brackets and parentheses fall through to 0. Repeated entries in the initializer are
        /// simply not added twice.
        /// </summary>
        private static readonly HashSet<string> keywords = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase)
        {
            "+",
            "-",
            "*",
            "/",
            "do",
            "while",
            "for",
            "in",
            "continue",
            "try",
            "catch",
            "finally",
            "new",
            "this",
            "var",
            "continue",
            "throw",

            "this",
            "break",
            "case",
            "default",
            "delete",
            "if",
            "else",
            "function",
            "instanceof",
            "null",
            "return",
            "switch",
            "typeof",
            "true",
            "false",
            "undefined",
            "void",
            "with",
        };

        /// <summary>
        /// Unlike the keywords, these are matched case-sensitively, so "alert" returns 2 but
        /// "Alert" returns 0.
        /// </summary>
        private static readonly HashSet<string> functions = new HashSet<string>(StringComparer.CurrentCulture)
        {
            "alert",
            "back",
            "blur",
            "captureEvents",
            "clearInterval",
            "clearTimeout",
            "close",
            "confirm",
            "disableExternalCapture",
            "enableExternalCapture",
            "find",
            "focus",
            "forward",
            "handleEvent",
            "home",
            "moveBy",
            "moveTo",
            "open",
            "print",
            "prompt",
            "releaseEvents",
            "resizeBy",
            "resizeTo",
            "routeEvent",
            "scrollBy",
            "scrollTo",
            "setInterval",
            "setTimeout",
            "stop",

            "createAttribute",
            "createElement",
            "createTextNode",
            "getElementById",
            "getElementsByName",
            "getElementsByTagName",
            "getSelection",
            "write",
            "writeln",

            "appendChild",
            "appendData",
            "cloneNode",
            "deleteData",
            "getAttribute",
            "getAttributeNode",
            "hasChildNodes",
            "insertBefore",
            "insertData",
            "removeAttribute",
            "removeAttributeNode",
            "removeChild",
            "replaceChild",
            "replaceData",
            "setAttribute",
            "setAttributeNode",

            "click",
            "contains",
            "insertAdjacentHTML",
            "insertAdjacentText",
            "scrollIntoView",

            "concat",
            "join",
            "pop",
            "push",
            "reverse",
            "shift",
            "slice",
            "splice",
            "sort",
            "unshift",

            "getDate",
            "getDay",
            "getFullYear",
            "getHours",
            "getMilliseconds",
            "getMinutes",
            "getMonth",
            "getSeconds",
            "getTime",
            "getTimezoneOffset",
            "getUTCDate",
            "getUTCFullYear",
            "getUTCHours",
            "getUTCMilliseconds",
            "getUTCMinutes",
            "getUTCMonth",
            "getUTCSeconds",
            "getYear",
            "parse",
            "setDate",
            "setFullYear",
            "setHours",
            "setMilliseconds",
            "setMinutes",
            "setMonth",
            "setSeconds",
            "setTime",
            "setUTCDate",
            "setUTCFullYear",
            "setUTCHours",
            "setUTCMilliseconds",
            "setUTCMinutes",
            "setUTCMonth",
            "setUTCSeconds",
            "setYear",
            "toGMTString",
            "toLocaleString",
            "UTC",

            "reset",
            "submit",

            "select",
            "play",
            "stop",
            "load",
            "moveAbove",
            "moveBelow",
            "moveToAbsolute",

            "go",
            "reload",
            "replace",

            "abs",
            "acos",
            "asin",
            "atan",
            "ceil",
            "cos",
            "exp",
            "floor",
            "log",
            "max",
            "min",
            "pow",
            "random",
            "round",
            "sin",
            "sqrt",
            "tan",

            "javaEnabled",
            "toExponential",
            "toFixed",
            "toPrecision",
            "toString",

            "exec",
            "test",


            "anchor",
            "big",
            "blink",
            "bold",
            "charAt",
            "charCodeAt",
            "concat",
            "fixed",
            "fontcolor",
            "fontsize",
            "fromCharCode",
            "indexOf",
            "italics",
            "lastIndexOf",
            "link",
            "match",
            "replace",
            "search",
            "slice",
            "small",
            "split",
            "strike",
            "sub",
            "substr",
            "substring",
            "sup",
            "toLowerCase",
            "toUpperCase",

            "decodeURI",
            "decodeURIComponent",
            "encodeURI",
            "encodeURIComponent",
            "eval",
            "escape",
            "isFinite",
            "isNaN",
            "parseFloat",
            "parseInt",
            "Number",
            "String",
            "unescape",
        };

        /// <summary>
        /// Changes the given inline in place and returns that same instance; ids 1, 2 and 3 give
        /// blue (0,0,255), magenta (255,0,255) and a light blue (51,153,204), all fully opaque, and
        /// any other id, such as 0, leaves the current foreground untouched.
        /// </summary>
        public Inline FormatInlineForID(Inline inline, int id)
        {
            if (id == 1)
            {
                inline.Foreground = new SolidColorBrush(new System.Windows.Media.Color { R = 0, G = 0, B = 255, A = 255 });
            }
            else if (id == 2)
            {
                inline.Foreground = new SolidColorBrush(new System.Windows.Media.Color { R = 255, G = 0, B = 255, A = 255 });
            }
            else if (id == 3)
            {
                inline.Foreground = new SolidColorBrush(new System.Windows.Media.Color { R = 51, G = 153, B = 204, A = 255 });
            }
            return inline;
        }
    }
}
