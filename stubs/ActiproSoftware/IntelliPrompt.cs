// Stand-in for the ActiproSoftware SyntaxEditor for WPF, written from its callers in this
// solution (not the vendor's code). Completion lists: a provider builds a session of items,
// and the session shows those that match the word at the caret in a popup below it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public enum CommonImage
    {
        EventDelegate,
        Field,
        Method,
        MethodPublic,
        StatementEvent,
        ValueType
    }

    [Flags]
    public enum CompletionMatchOptions
    {
        None = 0,

        /// <summary>Typed capitals also match the capitals of an item, e.g. "sT" matches "setTimeout".</summary>
        UseAcronyms = 1
    }

    /// <summary>Gives the picture shown beside an item; the stand-in's list shows text only.</summary>
    public interface IImageSourceProvider
    {
    }

    /// <summary>Gives the description shown for an item.</summary>
    public interface IContentProvider
    {
    }

    public interface ICompletionProvider
    {
        bool RequestSession(IEditorView view, bool canCommitWithoutPopup);
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public abstract class CompletionProviderBase : ICompletionProvider
    {
        protected CompletionProviderBase(string key)
        {
        }

        public abstract bool RequestSession(IEditorView view, bool canCommitWithoutPopup);
    }

    public class CommonImageSourceProvider : IImageSourceProvider
    {
        public CommonImageSourceProvider(CommonImage image)
        {
        }
    }

    public class CompletionItem
    {
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider)
            : this(text, imageSourceProvider, null, null, null)
        {
        }

        /// <summary>Accepting the item inserts preText (the item text when null) before the caret and postText after it.</summary>
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider, string autoCompletePreText, string autoCompletePostText)
        {
            Text = text;
            AutoCompletePreText = autoCompletePreText;
            AutoCompletePostText = autoCompletePostText;
        }

        public string Text { get; }

        public string AutoCompletePreText { get; }

        public string AutoCompletePostText { get; }

        public override string ToString()
        {
            return Text;
        }
    }

    public class CompletionSession
    {
        private readonly ListBox list = new ListBox { MaxHeight = 200, MinWidth = 160, Focusable = false };
        private readonly Popup popup;
        private SyntaxEditor editor;

        public CompletionSession()
        {
            popup = new Popup { Child = list, StaysOpen = true, Placement = PlacementMode.RelativePoint };
            // The keyboard focus stays in the editor: items take no focus, and a click on one accepts it.
            Style itemStyle = new Style(typeof(ListBoxItem));
            itemStyle.Setters.Add(new Setter(UIElement.FocusableProperty, false));
            list.ItemContainerStyle = itemStyle;
            list.PreviewMouseLeftButtonDown += (s, e) =>
            {
                ListBoxItem clicked = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (clicked != null)
                {
                    list.SelectedItem = list.ItemContainerGenerator.ItemFromContainer(clicked);
                    Commit();
                    e.Handled = true;
                }
            };
        }

        public List<CompletionItem> Items { get; } = new List<CompletionItem>();

        /// <summary>When true and exactly one item matches a typed word, Open inserts it without showing the list.</summary>
        public bool CanCommitWithoutPopup { get; set; }

        public CompletionMatchOptions MatchOptions { get; set; }

        public void SortItems()
        {
            Items.Sort((a, b) => string.Compare(a.Text, b.Text, StringComparison.OrdinalIgnoreCase));
        }

        public void Open(IEditorView view)
        {
            editor = view.SyntaxEditor;
            string word = CurrentWord();
            List<CompletionItem> matches = Matches(word);
            if (CanCommitWithoutPopup && word.Length > 0 && matches.Count == 1)
            {
                Insert(matches[0]);
                return;
            }
            editor.OpenSession(this);
            popup.PlacementTarget = editor.TextBox;
            Filter();
        }

        internal void Filter()
        {
            string word = CurrentWord();
            List<CompletionItem> matches = Matches(word);
            if (matches.Count == 0)
            {
                editor.CloseSession();
                return;
            }
            list.ItemsSource = matches;
            list.SelectedIndex = 0;
            list.ScrollIntoView(list.SelectedItem);
            Rect caret = editor.CaretRect();
            popup.HorizontalOffset = caret.Left;
            popup.VerticalOffset = caret.Bottom;
            popup.IsOpen = true;
        }

        internal void Close()
        {
            popup.IsOpen = false;
        }

        /// <summary>Keys for the open list; returns true for a key the list used.</summary>
        internal bool HandleKey(Key key)
        {
            switch (key)
            {
                case Key.Up:
                case Key.Down:
                    int index = list.SelectedIndex + (key == Key.Up ? -1 : 1);
                    list.SelectedIndex = Math.Max(0, Math.Min(list.Items.Count - 1, index));
                    list.ScrollIntoView(list.SelectedItem);
                    return true;
                case Key.Enter:
                case Key.Tab:
                    Commit();
                    return true;
                case Key.Escape:
                    editor.CloseSession();
                    return true;
            }
            return false;
        }

        private void Commit()
        {
            CompletionItem item = list.SelectedItem as CompletionItem;
            editor.CloseSession();
            if (item != null)
                Insert(item);
            editor.TextBox.Focus();
        }

        private void Insert(CompletionItem item)
        {
            TextBox textBox = editor.TextBox;
            int start = editor.WordStart();
            string pre = item.AutoCompletePreText ?? item.Text;
            string post = item.AutoCompletePostText ?? string.Empty;
            textBox.Select(start, textBox.SelectionStart + textBox.SelectionLength - start);
            textBox.SelectedText = pre + post;
            textBox.Select(start + pre.Length, 0);
        }

        private string CurrentWord()
        {
            int start = editor.WordStart();
            return editor.TextBox.Text.Substring(start, editor.TextBox.SelectionStart - start);
        }

        private List<CompletionItem> Matches(string word)
        {
            return Items.Where(i => i.Text.StartsWith(word, StringComparison.OrdinalIgnoreCase)
                || ((MatchOptions & CompletionMatchOptions.UseAcronyms) != 0 && IsAcronymOf(word, i.Text))).ToList();
        }

        private static bool IsAcronymOf(string word, string text)
        {
            if (word.Length < 2)
                return false;
            string acronym = new string(text.Where((c, i) => i == 0 || char.IsUpper(c)).ToArray());
            return acronym.StartsWith(word, StringComparison.OrdinalIgnoreCase);
        }
    }
}
