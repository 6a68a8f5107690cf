// Stand-in for the ActiproSoftware SyntaxEditor for WPF, written from its callers in this
// solution (not the vendor's code). Text model: ranges, snapshots of the document text, and a
// snapshot reader. The stand-in has no lexer, so a reader yields no tokens.
using System;
using ActiproSoftware.Text.Lexing;

namespace ActiproSoftware.Text
{
    public enum TextChangeTypes
    {
        Paste
    }

    /// <summary>The characters from StartOffset up to (not including) EndOffset.</summary>
    public struct TextRange
    {
        public TextRange(int startOffset, int endOffset)
        {
            StartOffset = Math.Min(startOffset, endOffset);
            EndOffset = Math.Max(startOffset, endOffset);
        }

        public int StartOffset { get; }

        public int EndOffset { get; }
    }

    /// <summary>The document text as it was at one moment.</summary>
    public interface ITextSnapshot
    {
        string Text { get; }

        ITextSnapshotReader GetReader(int offset);
    }

    public interface ITextSnapshotReader
    {
        TextSnapshotReaderOptions Options { get; }

        ITextSnapshot Snapshot { get; }

        /// <summary>The token at the reader's offset; null, since the stand-in has no lexer.</summary>
        IToken Token { get; }

        bool IsAtTokenStart { get; }

        string TokenText { get; }

        IToken ReadTokenReverse();
    }

    public class TextSnapshotReaderOptions
    {
        public int DefaultTokenLoadBufferLength { get; set; }

        public int InitialTokenLoadBufferLength { get; set; }
    }

    public struct TextSnapshotOffset
    {
        public TextSnapshotOffset(ITextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            Offset = offset;
        }

        public ITextSnapshot Snapshot { get; }

        public int Offset { get; }

        /// <summary>True when the offset lies in no snapshot's text.</summary>
        public bool IsDeleted
        {
            get { return Snapshot == null || Offset < 0 || Offset > Snapshot.Text.Length; }
        }
    }

    public struct TextSnapshotRange
    {
        public TextSnapshotRange(ITextSnapshot snapshot, int startOffset, int endOffset)
        {
        }
    }

    public interface ISyntaxLanguage
    {
        T GetService<T>() where T : class;
    }

    public interface ICodeDocument
    {
        ISyntaxLanguage Language { get; set; }
    }

    internal sealed class TextSnapshot : ITextSnapshot
    {
        public TextSnapshot(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; }

        public ITextSnapshotReader GetReader(int offset)
        {
            return new TextSnapshotReader(this);
        }

        private sealed class TextSnapshotReader : ITextSnapshotReader
        {
            public TextSnapshotReader(ITextSnapshot snapshot)
            {
                Snapshot = snapshot;
            }

            public TextSnapshotReaderOptions Options { get; } = new TextSnapshotReaderOptions();

            public ITextSnapshot Snapshot { get; }

            public IToken Token
            {
                get { return null; }
            }

            public bool IsAtTokenStart
            {
                get { return false; }
            }

            public string TokenText
            {
                get { return null; }
            }

            public IToken ReadTokenReverse()
            {
                return null;
            }
        }
    }
}

namespace ActiproSoftware.Text.Lexing
{
    public interface IToken
    {
        int Id { get; }

        int StartOffset { get; }

        int EndOffset { get; }

        int Length { get; }
    }
}

namespace ActiproSoftware.Text.Implementation
{
    using System.Collections.Generic;
    using System.Linq;
    using ActiproSoftware.Text.Analysis.Implementation;

    /// <summary>A language: a set of services (completion provider, structure matcher, ...) looked up by type.</summary>
    public class SyntaxLanguage : ISyntaxLanguage
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public SyntaxLanguage(string key)
        {
        }

        public void RegisterService<T>(T service) where T : class
        {
            services[typeof(T)] = service;
        }

        public void RegisterStructureMatcher(StructureMatcher matcher)
        {
            RegisterService(matcher);
        }

        /// <summary>The service registered as T, else the first one that is a T; null if none.</summary>
        public T GetService<T>() where T : class
        {
            object service;
            if (services.TryGetValue(typeof(T), out service))
                return (T)service;
            return services.Values.OfType<T>().FirstOrDefault();
        }
    }
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
    /// <summary>Names the tagger type a view uses. The stand-in editor is a plain text box and runs no taggers.</summary>
    public class TextViewTaggerProvider<T> where T : class
    {
        public TextViewTaggerProvider(Type taggerType)
        {
        }
    }

    /// <summary>Marks matching delimiters; the stand-in's text box shows no highlights.</summary>
    public class DelimiterHighlightTagger
    {
    }
}

namespace ActiproSoftware.Text.Analysis
{
    public interface IStructureMatchOptions
    {
    }

    public interface IStructureMatchResultSet
    {
    }
}

namespace ActiproSoftware.Text.Analysis.Implementation
{
    using System.Collections.ObjectModel;

    public class StructureMatchResult
    {
        public StructureMatchResult(TextSnapshotRange snapshotRange)
        {
        }

        public bool IsSource { get; set; }

        public TextSnapshotOffset NavigationSnapshotOffset { get; set; }
    }

    public class StructureMatchResultCollection : Collection<StructureMatchResult>
    {
    }

    public class StructureMatchResultSet : IStructureMatchResultSet
    {
        public StructureMatchResultSet(StructureMatchResultCollection results)
        {
        }
    }

    /// <summary>The base of a language's matcher; the stand-in editor shows no matches, so it finds none.</summary>
    public class StructureMatcher
    {
        public bool CanMatchSquareBraces { get; set; }

        public int OpenCurlyBraceTokenId { get; set; }

        public int CloseCurlyBraceTokenId { get; set; }

        public int OpenParenthesisTokenId { get; set; }

        public int CloseParenthesisTokenId { get; set; }

        public virtual IStructureMatchResultSet Match(TextSnapshotOffset snapshotOffset, IStructureMatchOptions options)
        {
            return new StructureMatchResultSet(new StructureMatchResultCollection());
        }
    }
}
