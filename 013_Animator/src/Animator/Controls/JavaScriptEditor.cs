/*
 * Shows one JavaScript function as keyword-colored paragraphs and writes every edit back to a
 * JavaScriptFunction model. LoadFunction fills the document through FromText, which splits the
 * text into paragraphs and each paragraph into words with the paragraph processor. TextChanged
 * reformats the paragraphs touched by inserted text, copies the text back into the model, and
 * renames the function while the caret is on the header line. PreviewKeyDown guards the header and
 * closing lines of a non-globals function, so only the name and parameter list can be typed there.
 * The shared _isLoading flag keeps the editor's own reformatting from being handled as user edits.
 * Both handlers read _function, so LoadFunction has to run before the user can type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Animator.Model;
using Animator.View;
using Animator.Classes;

namespace Animator.Controls
{
	public class JavaScriptEditor : Xceed.Wpf.Toolkit.RichTextBox
	{
        /// <summary>
        /// When true, an empty paragraph holding the caret is left as is instead of receiving the
        /// previous line's leading whitespace.
        /// </summary>
        private bool _disableAddingWhiteSpacesOnEnter;
        public bool DisableAddingWhiteSpacesOnEnter { get { return _disableAddingWhiteSpacesOnEnter; } set { _disableAddingWhiteSpacesOnEnter = value; } }

		public JavaScriptEditor()
		{
			// Zero paragraph margins keep consecutive Paragraph blocks packed like lines of code,
			// with no spacing between them.
			Style paraStyle = new Style(typeof(Paragraph));
			paraStyle.Setters.Add(new Setter(Paragraph.MarginProperty, new Thickness(0)));
			this.Resources.Add(typeof(Paragraph), paraStyle);

			this.AcceptsTab = true;

			this.BorderThickness = new Thickness(0, 0, 0, 0);

			this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

			// The processor supplies the word-splitting regex and the word type IDs that the
			// reformatting code uses to choose formatting.
			_paraHelper = new JavaScriptParagraphProcessor();

			this.TextChanged += new TextChangedEventHandler(JavaScriptEditor_TextChanged);
			this.PreviewKeyDown += new KeyEventHandler(JavaScriptEditor_PreviewKeyDown);
			this.Loaded += new RoutedEventHandler(JavaScriptEditor_Loaded);

		}

        /// <summary>
        /// TextRange text ends every paragraph with CRLF, so splitting leaves one trailing empty
        /// piece, which the minus one drops; for example, "a\r\nb\r\n" splits into three pieces and
        /// gives 2.
        /// </summary>
        public int CountLines()
        {
            string rich = GetPlainText();
            string[] lines = rich.Split(new String[] { "\r\n" }, StringSplitOptions.None);
            return (lines.Length - 1);              // 返回行数
        }
        
        private void JavaScriptEditor_Loaded(object sender, RoutedEventArgs e)
        {
			// The adorner layer is null when no adorner decorator sits above the control, as in
			// the designer, and the line number adorner is then not added.
			AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);

			if (adornerLayer == null) return; // designer

			jslnAdorner = new JavaScriptLineNumberAdorner(this);
			adornerLayer.Add(jslnAdorner);

		}

		/// <summary>
		/// Filters keys before they reach the box. Positions on the header line are character
		/// offsets from the paragraph start. For "function f1(a, b)", lower is 9, brackStart is 11,
		/// upper is 12 and brackEnd is 16. Offsets 9 to 11 edit the name, offsets from 12 edit the
		/// parameters, and offsets below 9 allow only Left, Right and Down. Up is never let through
		/// on this line. Setting Handled to true swallows the key.
		/// </summary>
		private void JavaScriptEditor_PreviewKeyDown(object sender, KeyEventArgs e)
		{

			try
			{
				if (_function.IsGlobalsSection) return;

				if (CaretInFirstLine())
				{
					int caretsPosition = CaretAbsolutePosition(this.CaretPosition.Paragraph);

					Paragraph para1 = this.Document.Blocks.First() as Paragraph;
					string paraF1 = para1.GetText();

					int brackStart = paraF1.IndexOf('(', FUNCTION.Length);
                    int brackEnd = paraF1.IndexOf(')', brackStart);

					int lower = FUNCTION.Length;
					int upper = brackStart + 1;

					// Caret offset counted in characters across the runs of the header paragraph;
					// it is -1 when the caret is not inside a Run.
					int caretsPositionOfBlockItself = CaretAbsolutePositionOfBlockItself();

					// rule 1: the function name

					if ((caretsPositionOfBlockItself >= lower) && ((caretsPositionOfBlockItself < upper)))
					{
						// allow edit

						int keyCode = KeyInterop.VirtualKeyFromKey(e.Key);
						char charKey = (char)keyCode;


						// no cut
						if (
							(
								this.Selection.Text.Contains('(') ||
								this.Selection.Text.Contains(')')
							)
							&& !(e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
							&& !(e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control))
						{
							e.Handled = true;
							return;
						}
						// no deleting (
						if (e.Key == Key.Delete && upper - caretsPositionOfBlockItself == 1)
						{
							e.Handled = true;
							return;
						}
						// no deleting the space after "function"
						if (e.Key == Key.Back && caretsPositionOfBlockItself == lower && this.Selection.Text.Length == 0)
						{
							e.Handled = true;
                            return;
						}
						// no space
						if (e.Key == Key.Space || e.Key == Key.Return)
						{
							e.Handled = true;
							return;
						}
						
						// no +-*/
						if (e.Key == Key.Divide || e.Key == Key.Add || e.Key == Key.Multiply || e.Key == Key.Subtract)
						{
							e.Handled = true;
							return;
						}
                        
						// allow
						if (IsNumberKey(charKey) || IsLetterKey(charKey) || CanInput(e.Key)) 
                            e.Handled = false;
						else 
                            e.Handled = true;
					}
					else if (caretsPositionOfBlockItself >= upper)
					{
						// the function parameters

						int keyCode = KeyInterop.VirtualKeyFromKey(e.Key);
						char charKey = (char)keyCode;

						// no cut
						if (
							(
								this.Selection.Text.Contains('(') ||
								this.Selection.Text.Contains(')')
							)
							&& !(e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
							&& !(e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control))
						{
							e.Handled = true;
							return;
						}

						// Left, Right and Down pass before the position checks so the caret can
						// always leave the parameter list.
						if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Down)
						{
							e.Handled = false; // allow
							return;
						}
						// rule 2: the parameters block
						// no editing after )
						else if (caretsPositionOfBlockItself > brackEnd)
						{
							e.Handled = true;
							return;
						}
						// no return at all
						else if (e.Key == Key.Return)
						{
							e.Handled = true;
							return;
						}
						// no deleting )
						else if (caretsPositionOfBlockItself >= brackEnd && e.Key == Key.Delete)
						{
							e.Handled = true;
							return;
						}
						// no deleting (
						else if (
							(caretsPositionOfBlockItself == (brackStart + 1) || 
							 caretsPositionOfBlockItself > brackEnd) && 
							e.Key == Key.Back)
						{
							e.Handled = true;
							return;
						}

						// rule 3: comma

						else if (e.Key == Key.OemComma)
						{
							if (caretsPositionOfBlockItself == (brackStart + 1))
							// no "," right after (
							{
								e.Handled = true;
								return;
							}
							else if (paraF1.Substring(caretsPositionOfBlockItself - 1).StartsWith(",") || paraF1.Substring(caretsPositionOfBlockItself).StartsWith(","))
							// no ",," 
							{
								e.Handled = true;
								return;
							}
							else if (paraF1.Substring(caretsPositionOfBlockItself - 1).StartsWith(" "))
							// no " ,"
							{
								e.Handled = true;
                                return;
							}
							else if (paraF1.Substring(caretsPositionOfBlockItself).StartsWith(" "))
							{
								if (paraF1.Substring(caretsPositionOfBlockItself - 1).StartsWith(","))
								{
									e.Handled = true;
									return;
								}
								return;
							}
						}
						else if (e.Key == Key.Space)
						{
							if (paraF1.Substring(caretsPositionOfBlockItself).StartsWith(" "))
							{
								e.Handled = true;
								return;
							}
							else if (paraF1.Substring(caretsPositionOfBlockItself - 1).StartsWith(","))
							{
								e.Handled = false;
								return;
							}
						}

						// rule 4: a-z
						if (IsNumberKey(charKey) || IsParameterKey(charKey, e.Key) || CanInput(e.Key)) 
                            e.Handled = false;
						else 
                            e.Handled = true;

					}
					else
					{
						// allow edit

						if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Down)
						{
							e.Handled = false;
						}
						else e.Handled = true;

					}

				}
				else if (CaretInLastLine())
				{
					// only remain movement function

					if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up)
					{
						e.Handled = false;
					}
					else e.Handled = true;

				}
				else if (this.Selection.Text.Length > 0)
				{
					// cut

					TextPointer lastLineBegin = this.Document.ContentEnd.GetLineStartPosition(0);
					if (this.Selection.Contains(lastLineBegin))
					{
						// last line
						if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
						{
							e.Handled = false;
						}
						else e.Handled = true;
					}

					// The scan covers symbol offsets from 9 on the first line up to the length of
					// the text run found there, plus 8.
					int contentEndX1 = this.Document.ContentStart.GetLineStartPosition(0).GetPositionAtOffset(FUNCTION.Length).GetTextRunLength(LogicalDirection.Forward);

					for (int i = FUNCTION.Length; i < contentEndX1 + 8; i++)
					{
						TextPointer x = this.Document.ContentStart.GetLineStartPosition(0).GetPositionAtOffset(i);
                        string s = x.GetTextInRun(LogicalDirection.Forward);

						if (this.Selection.Contains(x))
						{
							if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
							{
								e.Handled = false;
							}
							else e.Handled = true;
							break;
						}
					}
				}
				else
				{
					// do not delete the line break before the last line
					if (this.CaretPosition.GetOffsetToPosition(this.Document.ContentEnd.GetLineStartPosition(0).GetPositionAtOffset(1, LogicalDirection.Backward)) ==
						4
						&& (e.Key == Key.Delete))
					{
						e.Handled = true;
					}
					else if (CaretLineIndex() == 1 && e.Key == Key.Back)
					{
						if (this.CaretPosition.IsAtLineStartPosition) e.Handled = true;
						else e.Handled = false;
					}



				}
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, false);
				e.Handled = true;
			}

		}

		/// <summary>
		/// Keys accepted in both header regions besides letters and digits: caret movement except
		/// Up, the two delete keys, and Shift with OemMinus.
		/// </summary>
		private bool CanInput(Key key)
		{
			switch (key)
			{
				case Key.Down:
				case Key.Left:
				case Key.Right:
				case Key.Back:
				case Key.Delete:
					return true;
				case Key.OemMinus:
					if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
						return true;
					else
						return false;
				default:
					return false;
			} 
		}

		/// <summary>
		/// A comma is accepted only without Shift and without Caps Lock; every other key is
		/// accepted only if it is a letter key.
		/// </summary>
		private bool IsParameterKey(char c, Key key)
		{
			bool shiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
			if (key == Key.OemComma && !shiftDown && !Keyboard.IsKeyToggled(Key.Capital))
				return true;
			return IsLetterKey(c);
		}

		private bool IsLetterKey(char c)
		{
			if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z')
				return true;
			else
				return false;
		}

		/// <summary>
		/// Asking for a huge negative line count moves back as many lines as exist and reports the
		/// lines actually moved as a negative number. Negating it gives the zero-based line index:
		/// on the third line lineOffset is -2, so the method returns 2.
		/// </summary>
		private int CaretLineIndex()
		{
			int maxScanDistance = int.MaxValue;
			int lineOffset;
			this.CaretPosition.GetLineStartPosition(-maxScanDistance, out lineOffset);

			return -lineOffset;
			
		}
		
		
		
		/// <summary>
		/// Only the main-row digit keys map into '0'..'9', and holding Shift rejects them, so
		/// shifted symbols on those keys are refused.
		/// </summary>
		private bool IsNumberKey(char c)
		{
			if (c >= '0' && 
				!(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && 
				c <= '9' && 
				!(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				)
				return true;
			else
				return false;
		}
		

		#region Case analysis
		
		/// <summary>
		/// Its length, 9, is the header offset where the function name begins.
		/// </summary>
		private const string FUNCTION = "function ";

		/// <summary>
		/// Both positions are snapped to their visual line start, so the test is true anywhere on
		/// the first displayed line.
		/// </summary>
		private bool CaretInFirstLine()
		{
			TextPointer caretLinePos1 = this.CaretPosition.GetLineStartPosition(0);
			TextPointer firstLinePos1 = this.Document.ContentStart.GetLineStartPosition(0);
			if (caretLinePos1.CompareTo(firstLinePos1) == 0) return true;
			else return false;
		}
           

		/// <summary>
		/// Returns the text between "function " and the first '(' after it. For "function f1(a)",
		/// start is 11 and lower is 12, so the length is 12 - 9 - 1 = 2 and the result is "f1". The
		/// result is empty when no '(' is found or the name is empty.
		/// </summary>
		private string GetFunctionName()
		{
			Paragraph para1 = this.Document.Blocks.First() as Paragraph;
			string paraF1 = para1.GetText();
            int len = FUNCTION.Length; //FUNCTION

			int start = paraF1.IndexOf('(', FUNCTION.Length);//function's name start at 9
			if (start < 0) return "";
			
            int lower = start + 1;
            if (lower - len - 1 > 0)
                return paraF1.Substring(len, lower - len - 1);
            else
                return "";

		}
		
		/// <summary>
		/// Compares the caret's line start with the line start at the document end, which
		/// identifies the last displayed line.
		/// </summary>
		private bool CaretInLastLine()
		{
			TextPointer caretLinePos1 = this.CaretPosition.GetLineStartPosition(0);
			TextPointer lastLinePos1 = this.Document.ContentEnd.GetLineStartPosition(0);
			if (caretLinePos1.CompareTo(lastLinePos1) == 0) return true;
			else return false;

		}

        /// <summary>
        /// Adds the text lengths of the runs before the caret's run, then the caret's offset inside
        /// its run. GetOffsetToPosition toward the run start is negative, so it is negated. With
        /// runs "function " and "f1(a)" and the caret after "f", the result is 9 + 1 = 10. It
        /// returns -1 when a non-Run inline comes first or the caret is outside a Run.
        /// </summary>
        private int CaretAbsolutePositionOfBlockItself()
		{
			int pos = 0;

			Paragraph paragraph = this.CaretPosition.Paragraph;
			Run run = this.CaretPosition.Parent as Run;

			if (paragraph == null || run == null) return -1;
			
			foreach (Inline inline in paragraph.Inlines)
			{
				Run oneRun = inline as Run;

				if (oneRun == null) return -1;

				if (oneRun == run)
				{
					TextPointer start1 = run.ContentStart;
					int ss1 = this.CaretPosition.GetOffsetToPosition(start1);
					pos += -ss1;
					
					return pos;
					
				}

				pos += oneRun.Text.Length; 
							   
			}
			
			return 0;
		}

		/// <summary>
		/// Total text length of every Run in the paragraph; other inline types are skipped.
		/// </summary>
		private int CaretAbsolutePosition(Paragraph paraCaret1)
		{
			int pos = 0;

			foreach (Inline inline in paraCaret1.Inlines)
			{
				Run oneRun = inline as Run;

				if (oneRun != null)
					pos += oneRun.Text.Length;

			}

			return pos;
		}

        #endregion

        #region Case analysis2(2014-02-20)
        
        /// <summary>
        /// Each call adds a PropertyChanged handler, which UnloadFunction removes. Removal through
        /// a new delegate works because delegates to the same method and target compare equal.
        /// </summary>
        public void LoadFunction(JavaScriptFunction f)
        {
            _function = f;
            FromText(f.Text);
            _function.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(function_PropertyChanged);
        }

        public void UnloadFunction()
        {
            _function.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(function_PropertyChanged);
            _function = null;
        }

        /// <summary>
        /// _isLoading keeps TextChanged from reformatting again and writing back to the model while
        /// the blocks are built.
        /// </summary>
        private void FromText(string s)
        {
            _isLoading = true;

            this.Document.Blocks.Clear();
            this.Document.FontFamily = new FontFamily("Courier New");
            this.Document.LineHeight = 16;
            // The wide page keeps a long line from wrapping into several visual lines, which the
            // line-based caret checks would count separately.
            this.Document.PageWidth = 10000;
            // Splitting on both '\r' and '\n' and removing empty entries drops blank lines, so
            // "a\r\n\r\nb" becomes two paragraphs.
            string[] paragraphs = s.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var p in paragraphs)
            {

                Paragraph paragraph = new Paragraph();
                this.Document.Blocks.Add(paragraph);
                ReformatParagraph(paragraph, new List<string>(_paraHelper.SplitWordsRegex.Split(p)));
            }
            _isLoading = false;
        }
        // Get current plaintext
        private string GetPlainText()
        {
            TextRange textRange = new TextRange(
               Document.ContentStart,
               Document.ContentEnd
               );
            return textRange.Text;
        }
        private void ReformatParagraph(Paragraph paragraph)
        {
            ReformatParagraph(paragraph, null);
        }
        
        /// <summary>
        /// A null split is taken from the paragraph itself, together with a caret marker. If that
        /// is also null, the paragraph is left untouched.
        /// </summary>
        private void ReformatParagraph(Paragraph paragraph, List<string> split)
        {
            if (split == null)
                split = SplitParagraphIntoWordsList(paragraph);

            if (split == null)
            {
                return; // no words to change
            }

            Inline newCaretPosition;
            var inlines = ParagraphStringListToInlines(split, out newCaretPosition);
            UpdateParagraph(paragraph, inlines, newCaretPosition);
        }

        private void ReformatParagraphs(IEnumerable<Paragraph> paragraphs)
        {
            _isLoading = true;
            foreach (var paragraph in paragraphs)
            {
                ReformatParagraph(paragraph);
            }
            _isLoading = false;
        }

        /// <summary>
        /// A null entry marks the caret: the pending plain text is flushed into a Run, and the last
        /// inline becomes newCaretPosition. Words with a type ID above 0 become formatted runs, and
        /// other words accumulate into plain runs. For a word split by the caret, such as "ret",
        /// null, "urn", the ID of "return" formats "ret". len then carries that ID past the marker
        /// so "urn" gets the same format before len is reset.
        /// </summary>
        private LinkedList<Inline> ParagraphStringListToInlines(List<string> split, out Inline newCaretPosition)
        {
            var plainText = new StringBuilder();
            LinkedList<Inline> result = new LinkedList<Inline>();
            newCaretPosition = null;
            int len = 0;
            for (int i = 0; i < split.Count; ++i)
            {
                if (split[i] == null)
                {
                    // An empty Run gives the marker an element to point at when the caret starts
                    // the line.
                    if (i == 0)
                    {
                        Run emptyRun = new Run("");
                        result.AddLast(emptyRun);
                    }
                    else
                    {
                        if (plainText.Length > 0)
                        {
							Run run = new Run(plainText.ToString());
							result.AddLast(run);
							plainText = new StringBuilder();
						}
                    }

                    newCaretPosition = result.Last.Value; // the caret marker
                    continue;
                }
                else if (i < split.Count - 2 && split[i + 1] == null)
                {

                    len = _paraHelper.GetWordTypeID(split[i] + split[i + 2]);

                    if (len > 0)
                    {
                        // the word is split by the caret, so format both halves as one word
                        if (plainText.Length > 0)
                        {
							result.AddLast(new Run(plainText.ToString()));
							plainText = new StringBuilder();
						}
                        result.AddLast(_paraHelper.FormatInlineForID(new Run(split[i]), len));
                        continue;
					}
                }

                int wordType = len > 0 ? len : _paraHelper.GetWordTypeID(split[i]);

                if (wordType > 0)
                {
                    len = 0;
                    if (plainText.Length > 0)
                    {
                        result.AddLast(new Run(plainText.ToString()));
						plainText = new StringBuilder();
					}
                    result.AddLast(_paraHelper.FormatInlineForID(new Run(split[i]), wordType));
                }
                else
                {
                    plainText.Append(split[i]);
                }
            }
            if (plainText.Length > 0)
            {
                result.AddLast(new Run(plainText.ToString()));
            }
            return result;
        }

        /// <summary>
        /// BeginChange and EndChange group the clear and the refill into one change. The caret is
        /// then restored to the end of the marked inline, because the runs it was in no longer
        /// exist.
        /// </summary>
        private void UpdateParagraph(Paragraph paragraph, IEnumerable<Inline> inlines, Inline newCaretPosition)
        {
            BeginChange();
            paragraph.Inlines.Clear();
            paragraph.Inlines.AddRange(inlines);

            // move the caret to the end of the element we marked earlier
            if (newCaretPosition != null)
            {
                CaretPosition = newCaretPosition.ContentEnd;
            }
            EndChange();
        }

        /// <summary>
        /// When the caret is inside the paragraph, the words before and after it are split
        /// separately and joined by a null marker that ParagraphStringListToInlines uses to restore
        /// the caret. An empty paragraph holding the caret, as after Enter, takes the previous
        /// paragraph's leading spaces and tabs as its text. It returns null when that option is
        /// disabled, when there is no previous paragraph, or when the previous paragraph has no
        /// indentation.
        /// </summary>
        private List<string> SplitParagraphIntoWordsList(Paragraph paragraph)
        {
            bool caretInParagraph = CaretPosition != null && CaretPosition.CompareTo(paragraph.ContentStart) >= 0
                                                         && CaretPosition.CompareTo(paragraph.ContentEnd) <= 0;

            List<string> split = new List<string>();
            if (caretInParagraph)
            {
                string textBeforeCursor = paragraph.GetTextBefore(CaretPosition);
                string textAfterCursor = paragraph.GetTextAfter(CaretPosition);
                if (textBeforeCursor == "" && textAfterCursor == "")
                {
                    if (DisableAddingWhiteSpacesOnEnter)
                    {
                        return null; // <-- no splitting
                    }
                    // preserve indentations in multiline comments
                    Paragraph p = paragraph.PreviousBlock as Paragraph;
                    if (p != null)
                    {
                        string paraText = p.GetText();
                        StringBuilder whitespaceSplit = new StringBuilder();
                        foreach (char c in paraText)
                        {
                            if (c == ' ' || c == '\t')
                            {
                                whitespaceSplit.Append(c);
                            }
                            else
                            {
                                break;
                            }
                        }
                        if (whitespaceSplit.Length > 0)
                        {
                            textBeforeCursor = whitespaceSplit.ToString();
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                if (textBeforeCursor != "")
                    split.AddRange(_paraHelper.SplitWordsRegex.Split(textBeforeCursor));
                split.Add(null); // we separate the line into pre and post the caret
                if (textAfterCursor != "")
                    split.AddRange(_paraHelper.SplitWordsRegex.Split(textAfterCursor));
            }
            else
            {
                string text = paragraph.GetText();
                string[] splitArray = _paraHelper.SplitWordsRegex.Split(text);
                split.AddRange(splitArray);
            }
            return split;
        }
        #endregion

        void function_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
            }
        }

        /// <summary>
        /// Only changes that add content trigger reformatting. Pure deletions still reach the
        /// write-back below.
        /// </summary>
        private void JavaScriptEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isLoading) return;

            // need to reformat every paragraph from start to the changed area
            var reformatParagraphs = new HashSet<Paragraph>();

            foreach (var change in e.Changes)
            {
                if (change.Offset < change.Offset + change.AddedLength)
                {
                    TextPointer caretStartPointer = Document.ContentStart.GetPositionAtOffset(change.Offset);
                    TextPointer caretEndPointer = Document.ContentStart.GetPositionAtOffset(change.Offset + change.AddedLength);
                    if (caretStartPointer == null || caretEndPointer == null)
                    {
                        continue;
                    }
                    Paragraph pos = caretStartPointer.Paragraph;

                    // When the change starts between blocks, the paragraph that follows it is
                    // used.
                    if (pos == null)
                    {
                        Paragraph parag = caretStartPointer.GetAdjacentElement(LogicalDirection.Forward) as Paragraph;
                        if (parag != null)
                            pos = parag;
                    }

                    // Collects paragraphs from the change start until one begins at or after the
                    // change end.
                    for (; pos != null; pos = pos.NextBlock as Paragraph)
                    {
                        if (pos.ContentStart.CompareTo(caretEndPointer) >= 0)
                        {
                            break;
                        }
                        reformatParagraphs.Add(pos);
                    }
                }
            }

            ReformatParagraphs(reformatParagraphs);
            // Keeps the model text in step: the function keeps its body only, because its Text
            // adds the header and closing lines again. An edit on the header line renames the
            // function from it.
            _function.Text = _function.IsGlobalsSection ? GetPlainText() : string.Join("\r\n",
                Document.Blocks.OfType<Paragraph>().Skip(1).Take(Math.Max(0, Document.Blocks.Count - 2)).Select(x => x.GetText()));

            // engage the first line
			if (!_function.IsGlobalsSection)
				if (CaretInFirstLine()) _function.Name = GetFunctionName();

		}

		/// <summary>
		/// Null text is ignored, and the header and closing lines cannot be replaced this way,
		/// matching the key filter.
		/// </summary>
		internal void ReplaceSelection(string text)
		{
			if (text == null) return;
			if (CaretInFirstLine()) return;
			if (CaretInLastLine()) return;
			TextRange selectedRange =
				new TextRange(
					Selection.Start,
					this.Selection.End
					);
			selectedRange.Text = text;
		}

		/// <summary>
		/// Set by LoadFunction and cleared by UnloadFunction. The key and text handlers dereference
		/// it.
		/// </summary>
		private JavaScriptFunction _function;
		/// <summary>
		/// True while the editor rebuilds its own runs, so TextChanged ignores those edits.
		/// </summary>
		private bool _isLoading = false;
		private JavaScriptParagraphProcessor _paraHelper;

		/// <summary>
		/// Assigned on Loaded; it stays null when no adorner layer exists.
		/// </summary>
		public JavaScriptLineNumberAdorner jslnAdorner;
      
	}
}
