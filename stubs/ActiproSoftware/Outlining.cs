// Stand-in for the ActiproSoftware SyntaxEditor for WPF, written from its callers in this
// solution (not the vendor's code). Outlining sources collect the foldable ranges of a text;
// the stand-in's text box does not fold, it only keeps the ranges.
using System.Collections.Generic;
using ActiproSoftware.Text;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining
{
    /// <summary>Keeps the namespace that the outlining sources import; no type of it is used.</summary>
    internal static class NamespaceDoc
    {
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation
{
    /// <summary>The kind of a foldable range.</summary>
    public class OutliningNodeDefinition
    {
        public OutliningNodeDefinition(string key)
        {
            Key = key;
        }

        public string Key { get; }

        /// <summary>True for ranges that hold an implementation, such as a function body.</summary>
        public bool IsImplementation { get; set; }
    }

    public abstract class RangeOutliningSourceBase
    {
        private readonly List<KeyValuePair<TextRange, OutliningNodeDefinition>> nodes = new List<KeyValuePair<TextRange, OutliningNodeDefinition>>();

        protected RangeOutliningSourceBase(ITextSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public ITextSnapshot Snapshot { get; }

        protected void AddNode(TextRange textRange, OutliningNodeDefinition definition)
        {
            nodes.Add(new KeyValuePair<TextRange, OutliningNodeDefinition>(textRange, definition));
        }
    }
}
