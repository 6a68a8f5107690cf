/*
 * Edits the body of one JavaScriptFunction in an Actipro SyntaxEditor. Lists of API members,
 * scenes and timelines insert text at the editor selection when double-clicked. The constructor
 * sets up the editor and shows gridRestricted for the Basic, Developer and CLI variants, which
 * also turn those insertions off. LoadFunction must be called next: it binds the function and a
 * project view model, fills the editor, and subscribes the handlers that copy each text change
 * into Function.Text and refresh the title. The Closing handler removes two of those subscriptions
 * and dereferences Function, so it relies on LoadFunction having run.
 */
using Animator.Classes;
using Animator.Model;
using Animator.Properties;
using Animator.View;
using Animator.Windows.Step14;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ASXControlsSyntaxEditor = ActiproSoftware.Windows.Controls.SyntaxEditor;

namespace Animator.Windows
{
    /// <summary>
    /// Interaction logic for JavaScriptFunctionWindow.xaml
    /// </summary>
    public partial class JavaScriptFunctionWindow : Window
    {
        JavaScriptFunction _function = null;
        public JavaScriptFunction Function { get => this._function; private set => this._function = value; }
        public JavaScriptFunctionWindow()
        {
            InitializeComponent();
            if (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Basic ||
                Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Developer || 
                Licensing.Instance.ProgramVariant == Constants.ProgramVariants.CLI
               ) this.gridRestricted.Visibility = Visibility.Visible;
            Closing += JavaScriptFunctionWindow_Closing;

            // SR is used as a static class, so these localized context menu captions are
            // registered for the library as a whole, not for this editor instance alone.
            ActiproSoftware.Products.SyntaxEditor.SR.SetCustomString(ActiproSoftware.Products.SyntaxEditor.SRName.UndoMenuItemTextKey.ToString(), Animator.Properties.Resources.DefaultContextMenu_UndoMenuItem_Text);
            ActiproSoftware.Products.SyntaxEditor.SR.SetCustomString(ActiproSoftware.Products.SyntaxEditor.SRName.RedoMenuItemTextKey.ToString(), Animator.Properties.Resources.DefaultContextMenu_RedoMenuItem_Text);
            ActiproSoftware.Products.SyntaxEditor.SR.SetCustomString(ActiproSoftware.Products.SyntaxEditor.SRName.CutMenuItemTextKey.ToString(), Animator.Properties.Resources.DefaultContextMenu_CutMenuItem_Text);
            ActiproSoftware.Products.SyntaxEditor.SR.SetCustomString(ActiproSoftware.Products.SyntaxEditor.SRName.CopyMenuItemTextKey.ToString(), Animator.Properties.Resources.DefaultContextMenu_CopyMenuItem_Text);
            ActiproSoftware.Products.SyntaxEditor.SR.SetCustomString(ActiproSoftware.Products.SyntaxEditor.SRName.PasteMenuItemTextKey.ToString(), Animator.Properties.Resources.DefaultContextMenu_PasteMenuItem_Text);
            ActiproSoftware.Products.SyntaxEditor.SR.SetCustomString(ActiproSoftware.Products.SyntaxEditor.SRName.DeleteMenuItemTextKey.ToString(), Animator.Properties.Resources.DefaultContextMenu_DeleteMenuItem_Text);
            ActiproSoftware.Products.SyntaxEditor.SR.SetCustomString(ActiproSoftware.Products.SyntaxEditor.SRName.SelectAllMenuItemTextKey.ToString(), Animator.Properties.Resources.DefaultContextMenu_SelectAllMenuItem_Text);

            // Gives the document a plain language, and LoadFunction assigns a fresh
            // SimpleSyntaxLanguage again on each load.
            SimpleSyntaxLanguage langauge = new SimpleSyntaxLanguage();
            this.syntaxEditor.Document.Language = langauge;
            this.syntaxEditor.IsLineNumberMarginVisible = true;
            this.syntaxEditor.FontFamily = new System.Windows.Media.FontFamily("Lucida Console");
            this.syntaxEditor.CanSplitHorizontally = false;
            this.syntaxEditor.CanSplitVertically = false;
        }
        private void JavaScriptFunctionWindow_Closing(object sender, CancelEventArgs e)
        {
            // Detaching means the function and the editor no longer call into this window after it
            // closes.
            this.Function.PropertyChanged -= this.f_PropertyChanged;
            this.syntaxEditor.DocumentTextChanged -= this.syntaxEditor1_DocumentTextChanged;
        }

        public void LoadFunction(Project project, JavaScriptFunction f)
        {
            // gridLists gets its own DataContext, a view model over the project, while the
            // window's DataContext is the function itself, so bindings outside gridLists resolve
            // against the function.
            JavaScriptFunctionViewModel viewModel = new JavaScriptFunctionViewModel(project);
            this.gridLists.DataContext = viewModel;
            this.DataContext = f;
            this.Function = f;
            // The body is loaded before DocumentTextChanged is subscribed below, so filling the
            // editor does not write the text straight back into Function.Text.
            this.syntaxEditor.Text = f.Text_Body;
            // Only the body goes into the editor text, and the function's header and footer are
            // set on the document separately.
            this.syntaxEditor.Document.SetHeaderAndFooterText(f.Text_Header, f.Text_Footer);
            this.expanderHeader.Header = "JavaScript - " + f.Name;

            this.Function.PropertyChanged += this.f_PropertyChanged;

            this.syntaxEditor.DocumentTextChanged += this.syntaxEditor1_DocumentTextChanged;
            this.syntaxEditor.KeyUp += this.syntaxEditor1_KeyUp;

            this.syntaxEditor.Document.Language = new SimpleSyntaxLanguage();
            this.syntaxEditor.Tag = project;
        }

        private void syntaxEditor1_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Copies the full editor text into Function.Text on every change, so the function holds
        /// the current body without a separate save step.
        /// </summary>
        private void syntaxEditor1_DocumentTextChanged(object sender, ASXControlsSyntaxEditor.EditorSnapshotChangedEventArgs e)
        {
            if (!(this.Function is null))
            {
                this.Function.Text = this.syntaxEditor.Text;
                // When the change starts a typed word, the editor command opens a completion
                // session so suggestions appear while typing.
                if (e.IsTypedWordStart)
                {
                    EditorCommands.RequestIntelliPromptCompletionSession.Execute(null, this.syntaxEditor);
                }
                if (!(this.Function.IsGlobalsSection))
                {
                }

            }
        }


        /// <summary>
        /// Runs for any property change on the function, not only Name, and rebuilds the title from
        /// the current name.
        /// </summary>
        private void f_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.expanderHeader.Header = "JavaScript - " + this.Function.Name;
        }
        private void editor_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        private void Expander_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes without setting DialogResult, so a ShowDialog caller gets false.
            if (e.OriginalSource is Image)
            {
                this.Close();
            }
        }

        private void listBoxAPI_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // These are the same variants that show gridRestricted in the constructor, and for
            // them a double-click does nothing.
            if (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Basic 
                || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Developer
                || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.CLI) return;
            JavaScriptFunctionViewModel vm = this.gridLists.DataContext as JavaScriptFunctionViewModel;
            if (vm == null) return;
            if (vm.SelectedMember == null) return;
            // The range spans the current selection, and with an empty selection both offsets are
            // equal, so the member body is inserted at the caret.
            var textRange = new ActiproSoftware.Text.TextRange(this.syntaxEditor.ActiveView.Selection.StartOffset, this.syntaxEditor.ActiveView.Selection.EndOffset);
            // Changing the document raises DocumentTextChanged, which copies the new text into
            // Function.Text.
            this.syntaxEditor.Document.ReplaceText(ActiproSoftware.Text.TextChangeTypes.Paste, textRange, vm.SelectedMember.Body);
        }

        /// <summary>
        /// Follows the same steps as listBoxAPI_MouseDoubleClick, but inserts the selected scene's
        /// IdExt.
        /// </summary>
        private void listBoxScenes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Basic || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Developer || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.CLI) return;
            JavaScriptFunctionViewModel vm = this.gridLists.DataContext as JavaScriptFunctionViewModel;
            if (vm == null) return;
            if (vm.SelectedScene == null) return;
            var textRange = new ActiproSoftware.Text.TextRange(this.syntaxEditor.ActiveView.Selection.StartOffset, this.syntaxEditor.ActiveView.Selection.EndOffset);
            this.syntaxEditor.Document.ReplaceText(ActiproSoftware.Text.TextChangeTypes.Paste, textRange, vm.SelectedScene.IdExt);
        }

        /// <summary>
        /// Follows the same steps again, inserting the IdExt of the storyboard selected in the
        /// timelines list.
        /// </summary>
        private void listBoxTimelines_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Basic || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Developer || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.CLI) return;
            JavaScriptFunctionViewModel vm = this.gridLists.DataContext as JavaScriptFunctionViewModel;
            if (vm == null) return;
            if (vm.SelectedStoryboard == null) return;
            var textRange = new ActiproSoftware.Text.TextRange(this.syntaxEditor.ActiveView.Selection.StartOffset, this.syntaxEditor.ActiveView.Selection.EndOffset);
            this.syntaxEditor.Document.ReplaceText(ActiproSoftware.Text.TextChangeTypes.Paste, textRange, vm.SelectedStoryboard.IdExt);
        }
    }
}
