/*
 * Builds and opens an IntelliPrompt completion list for the script editor each time the editor
 * asks this provider for a session. RequestSession first looks up a SimpleContextFactory from the
 * language of the editor's document. If there is none, it returns false and does nothing else.
 * Otherwise it fills a new CompletionSession with a fixed vocabulary of JavaScript keywords,
 * built-in object names, DOM event names and global functions. It then adds one entry per function
 * of the project stored in the editor's Tag, plus a fixed set of runtime member names. Those last
 * two groups carry insertion text that qualifies the name with the script class name. All items
 * are sorted before the session is opened on the same view that asked for it.
 */
namespace Animator.Windows.Step10 {
    using ActiproSoftware.Text;
    using ActiproSoftware.Windows.Controls.SyntaxEditor;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

    using Animator.Windows.Step8;

    /// <summary>
    /// Represents the CompletionProvider for SimpleCompletionProvider.
    /// </summary>
    public partial class SimpleCompletionProvider : CompletionProviderBase {
        
        /// <summary>
        /// Returns whether a session can be started by this completion provider.
        /// </summary>
        /// <param name="view">An IEditorView interface.</param>
        /// <param name="canCommitWithoutPopup">Whether text can be committed without the session popup being active.</param>
        /// <returns>
        /// <c>True</c> if a session can be started; otherwise, <c>false</c>.
        /// </returns>
        public override bool RequestSession(IEditorView view, bool canCommitWithoutPopup) {
            // The language is reached through the editor's document, which is cast to
            // ICodeDocument. A document of any other type makes this cast throw rather than yield
            // null. GetService returns null when the language has no SimpleContextFactory
            // registered. The check below turns that null into a false result, so a language must
            // register the factory for any completion list to appear.
            SimpleContextFactory contextFactory = ((ICodeDocument)(view.SyntaxEditor.Document)).Language.GetService<SimpleContextFactory>();
            // Every later step runs only inside this branch, including reading the project from
            // the editor's Tag. A language without the factory therefore never touches the Tag and
            // never builds a session object.
            if (contextFactory != null) {

				// Create the context
                SimpleContext context = contextFactory.CreateContext(view.Selection.EndSnapshotOffset, false);

                // Create the session
                CompletionSession session = new CompletionSession();
                // This flag is set to true on every call, whatever canCommitWithoutPopup value the
                // caller passed. With it set, the session may commit a match straight into the
                // document when the typed text already narrows the list to one item, instead of
                // first showing the popup.
                session.CanCommitWithoutPopup = true;

                // Add the items
                session.Items.Add(new CompletionItem("break", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("case", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("catch", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("continue", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("debugger", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("default", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("delete", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("do", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("else", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("finally", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("for", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("function", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                // Several items share the prefix i, among them if, in, instanceof, input, invalid,
                // isNaN and isFinite. A single typed letter therefore does not single out one
                // keyword, and the popup is still needed to choose.
                session.Items.Add(new CompletionItem("if", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("in", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("instanceof", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("new", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("return", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("switch", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                // this shares the keyword image even though it is an expression rather than a
                // statement. The image only changes the icon in the list, not how the item is
                // matched or what text it inserts.
                session.Items.Add(new CompletionItem("this", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("throw", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("try", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("typeof", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("var", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("void", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("while", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                session.Items.Add(new CompletionItem("with", new CommonImageSourceProvider(CommonImage.StatementEvent)));
                // Built-in constructor and global object names use the ValueType image. They are
                // added as plain entries like the keywords, so committing Array inserts Array with
                // nothing after it.
                session.Items.Add(new CompletionItem("Array", new CommonImageSourceProvider(CommonImage.ValueType)));
                session.Items.Add(new CompletionItem("Boolean", new CommonImageSourceProvider(CommonImage.ValueType)));
                session.Items.Add(new CompletionItem("Date", new CommonImageSourceProvider(CommonImage.ValueType)));
                session.Items.Add(new CompletionItem("Function", new CommonImageSourceProvider(CommonImage.ValueType)));
                session.Items.Add(new CompletionItem("Number", new CommonImageSourceProvider(CommonImage.ValueType)));
                session.Items.Add(new CompletionItem("Object", new CommonImageSourceProvider(CommonImage.ValueType)));
                session.Items.Add(new CompletionItem("RegExp", new CommonImageSourceProvider(CommonImage.ValueType)));
                // document and window are objects rather than constructors, yet they share the
                // ValueType image with Array and the rest. Like them, they insert only their own
                // name.
                session.Items.Add(new CompletionItem("document", new CommonImageSourceProvider(CommonImage.ValueType)));
                session.Items.Add(new CompletionItem("window", new CommonImageSourceProvider(CommonImage.ValueType)));
                // A long run of DOM event names with the EventDelegate image starts here. The
                // names are written without an on prefix, so committing click inserts click, not
                // onclick. The run mixes cased names with all-lowercase copies added near its end.
                session.Items.Add(new CompletionItem("animationend", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("animationiteration", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("animationstart", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("beforeunload", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                // close is added here with the EventDelegate image and again later with the Method
                // image. The sorted list therefore shows two close entries that differ only in
                // their icons.
                session.Items.Add(new CompletionItem("close", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("compositionend", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("compositionstart", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("compositionupdate", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("beforecopy", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("beforecut", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("beforepaste", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("copy", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("cut", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("drag", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("dragend", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("dragenter", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("dragleave", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("dragover", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("dragstart", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("drop", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("paste", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("error", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("afterprint", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("beforeprint", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("blocked", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("bounce", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("cached", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("canplay", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("canplaythrough", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("change", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("checking", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("complete", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("cuechange", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                // DOMContentLoaded keeps its capitals here. Its lowercase spelling is added again
                // later in the event run as a separate item, so both forms are offered.
                session.Items.Add(new CompletionItem("DOMContentLoaded", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("downloading", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("durationchange", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("emptied", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("ended", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("enter", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("exit", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("finish", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("hashchange", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("help", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("input", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("invalid", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("load", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("loadeddata", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("loadedmetadata", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("loadstart", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSRegionUpdate", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("noupdate", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("obsolete", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("offline", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("online", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("open", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("pause", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("play", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("playing", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("ratechange", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("readystatechange", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("reset", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("seeked", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("seeking", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("selectionchange", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("selectstart", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("stalled", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("start", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("stop", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("submit", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("success", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("suspend", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                // The SVG-prefixed event names keep their capitals here. Each of SVGAbort through
                // SVGUnload, and SVGZoom further down, gets a lowercase twin later in the run, and
                // neither spelling replaces the other.
                session.Items.Add(new CompletionItem("SVGAbort", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("SVGError", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("SVGLoad", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("SVGResize", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("SVGScroll", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("SVGUnload", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("timeout", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("timeupdate", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("unload", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("updateready", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("visibilitychange", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("volumechange", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("waiting", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                // blur and focus appear here as events and again among the Method entries. Each
                // ends up twice in the sorted list, once per icon.
                session.Items.Add(new CompletionItem("blur", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("focus", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("focusin", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("focusout", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("upgradeneeded", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("keydown", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("keypress", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("keyup", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("message", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("click", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("contextmenu", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("dblclick", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mousedown", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mouseenter", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mouseleave", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mousemove", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mouseout", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mouseover", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mouseup", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSHoldVisual", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mousewheel", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                // The MS-prefixed gesture, inertia, manipulation and pointer names from here to
                // MSPointerUp each reappear later in all-lowercase form. For example, MSGestureTap
                // is later matched by msgesturetap, and the list holds both entries.
                session.Items.Add(new CompletionItem("MSGestureChange", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSGestureDoubleTap", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSGestureEnd", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSGestureHold", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSGestureStart", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSGestureTap", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSInertiaStart", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSManipulationStateChanged", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSGotPointerCapture", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSLostPointerCapture", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSPointerCancel", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSPointerDown", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSPointerHover", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSPointerMove", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSPointerOut", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSPointerOver", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSPointerUp", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                // Unlike the cased MS names around them, mssitemodejumplistitemremoved and
                // msthumbnailclick are already lowercase. No second spelling of either is added.
                session.Items.Add(new CompletionItem("mssitemodejumplistitemremoved", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msthumbnailclick", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("DOMAttrModified", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("DOMCharacterDataModified", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("DOMNodeInserted", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("DOMNodeRemoved", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("DOMSubtreeModified", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("popstate", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("loadend", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("progress", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("storage", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("storagecommit", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("SVGZoom", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                // textInput is camel-cased here, and textinput is added later as a separate
                // lowercase entry.
                session.Items.Add(new CompletionItem("textInput", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("addtrack", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("transitionend", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("transitionstart", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("abort", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("activate", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("beforeactivate", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("beforedeactivate", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("deactivate", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("MSContentZoom", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("resize", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("scroll", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("select", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("wheel", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                // From here the event run repeats earlier cased names in lowercase:
                // domcontentloaded for DOMContentLoaded, svgabort for SVGAbort, msgesturetap for
                // MSGestureTap and so on. Nothing removes entries whose text only differs by case,
                // so both spellings stay in the list as distinct items.
                session.Items.Add(new CompletionItem("domcontentloaded", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msregionupdate", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("svgabort", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("svgerror", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("svgload", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("svgresize", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("svgscroll", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("svgunload", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msholdvisual", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msgesturechange", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msgesturedoubletap", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msgestureend", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msgesturehold", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msgesturestart", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msgesturetap", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msinertiastart", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msmanipulationstatechanged", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("msgotpointercapture", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mslostpointercapture", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mspointercancel", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mspointerdown", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mspointerhover", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mspointermove", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mspointerout", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mspointerover", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mspointerup", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("domattrmodified", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("domcharacterdatamodified", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("domnodeinserted", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("domnoderemoved", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("domsubtreemodified", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("svgzoom", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("textinput", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mscontentzoom", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                // The remaining EventDelegate entries are lowercase names ending in event or
                // events, such as mouseevent, keyboardevent and uievents. Singular and plural
                // forms are separate items, so typing mouseevent still matches both mouseevent and
                // mouseevents.
                session.Items.Add(new CompletionItem("compositionevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("customevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("dragevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("event", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("events", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("focusevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("keyboardevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("messageevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mouseevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mouseevents", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mousewheelevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mutationevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("mutationevents", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("storageevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("svgzoomevents", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("textevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("uievent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("uievents", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                session.Items.Add(new CompletionItem("wheelevent", new CommonImageSourceProvider(CommonImage.EventDelegate)));
                // Global functions use the Method image. Like the other fixed entries, they insert
                // only their display text, so committing alert gives alert with no parentheses or
                // arguments after it.
                session.Items.Add(new CompletionItem("alert", new CommonImageSourceProvider(CommonImage.Method)));
                // blur is added again here with the Method image after its EventDelegate entry
                // earlier, so the popup shows two blur items told apart by their icons. close,
                // focus and open are handled the same way further down.
                session.Items.Add(new CompletionItem("blur", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("clearInterval", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("clearTimeout", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("close", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("confirm", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("focus", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("moveBy", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("moveTo", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("open", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("prompt", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("resizeBy", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("resizeTo", new CommonImageSourceProvider(CommonImage.Method)));
                // scroll is the fifth name added both as an event and as a method. The other four
                // are blur, close, focus and open.
                session.Items.Add(new CompletionItem("scroll", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("scrollBy", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("scrollTo", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("setInterval", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("setTimeout", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("eval", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("parseInt", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("parseFloat", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("isNaN", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("isFinite", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("decodeURI", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("decodeURIComponent", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("encodeURI", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("encodeURIComponent", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("escape", new CommonImageSourceProvider(CommonImage.Method)));
                session.Items.Add(new CompletionItem("unescape", new CommonImageSourceProvider(CommonImage.Method)));
                // String is appended after the functions rather than with the other ValueType
                // names. SortItems runs before the session opens, so it still appears in its
                // sorted place among Array, Boolean and the rest.
                session.Items.Add(new CompletionItem("String", new CommonImageSourceProvider(CommonImage.ValueType)));
//-- write animator custom functions
                Animator.Model.Project project = (Animator.Model.Project)((System.Windows.FrameworkElement)view.SyntaxEditor).Tag;
                // The project comes from the editor's Tag, cast to Project on the line above. A
                // Tag holding another type throws at that cast. A null Tag leaves project null, so
                // this access to JavaScriptProject throws instead. The host must therefore set the
                // Tag before completion is requested. An empty Functions collection just adds no
                // entries.
                foreach (Animator.Model.JavaScriptFunction jsFunction in project.JavaScriptProject.Functions) {
                    // This form passes no description provider and sets the insertion text
                    // explicitly. The item shows the bare function name, but committing it inserts
                    // the script class name, then .custom., then the name, with an empty text
                    // after the caret. For a function named fadeIn, the list shows fadeIn and the
                    // document receives the script class name followed by .custom.fadeIn. Two
                    // functions with the same name produce two identical entries.
                    session.Items.Add(new CompletionItem(jsFunction.Name, new CommonImageSourceProvider(CommonImage.MethodPublic), null, Animator.Classes.Constants.ScriptClassName + ".custom." + jsFunction.Name, ""));
                }
//-- write known variables
                session.Items.Add(new CompletionItem("_currentScene", new CommonImageSourceProvider(CommonImage.Field), null, Animator.Classes.Constants.ScriptClassName + "._currentScene", ""));
                // These runtime members follow the same pattern as the custom functions but
                // without the .custom segment. For example, activeTimelines inserts the script
                // class name followed by .activeTimelines. They all use the Field image and are
                // added on every request, whatever the project contains.
                session.Items.Add(new CompletionItem("activeTimelines", new CommonImageSourceProvider(CommonImage.Field), null, Animator.Classes.Constants.ScriptClassName + ".activeTimelines", ""));
                session.Items.Add(new CompletionItem("sceneTimer", new CommonImageSourceProvider(CommonImage.Field), null, Animator.Classes.Constants.ScriptClassName + ".sceneTimer", ""));
                // stopMovie and resumeMovie are inserted as bare qualified references with an
                // empty post text. No call parentheses or arguments are written after the caret.
                session.Items.Add(new CompletionItem("stopMovie", new CommonImageSourceProvider(CommonImage.Field), null, Animator.Classes.Constants.ScriptClassName + ".stopMovie", ""));
                session.Items.Add(new CompletionItem("resumeMovie", new CommonImageSourceProvider(CommonImage.Field), null, Animator.Classes.Constants.ScriptClassName + ".resumeMovie", ""));
                // switchScenes and switchTimelines share the prefix switch with the keyword switch
                // added earlier. Typing switch leaves all three candidates, and only the two
                // member entries insert qualified text, while the keyword inserts just switch.
                session.Items.Add(new CompletionItem("switchScenes", new CommonImageSourceProvider(CommonImage.Field), null, Animator.Classes.Constants.ScriptClassName + ".switchScenes", ""));
                session.Items.Add(new CompletionItem("switchTimelines", new CommonImageSourceProvider(CommonImage.Field), null, Animator.Classes.Constants.ScriptClassName + ".switchTimelines", ""));

                // Set the session's match options
                session.MatchOptions = CompletionMatchOptions.UseAcronyms;
                
				// Open it if we added any items
                if (session.Items.Count > 0) {
                    // Sorting runs after every addition so that entries appended out of category
                    // order sit in their sorted places in the popup. These include String, the
                    // project functions and the runtime members. It has to come before Open so the
                    // list the user first sees is already ordered.
                    session.SortItems();
                    // Open attaches the session to the same view that requested it. From then on,
                    // the typed text filters the items under the UseAcronyms option set above, so
                    // an item can also be matched by the capitals of its word parts, such as cT
                    // for clearTimeout, and not only by its leading letters.
                    session.Open(view);
                    // True tells the editor that a session was started. Every call that reaches
                    // the count test has already added the fixed keyword entries, so the test
                    // passes and the method returns true whenever the factory lookup succeeded.
                    return true;
                }
            }
            // False is returned only when the language offers no SimpleContextFactory. In that
            // case no session is created or opened, and the editor's Tag is never read.
            return false;
        }

    }
}
