/*
 * Turns a RichTextBox into a plain-text editor for XML or JSON that adjusts indentation while the
 * user types. Enter, Tab, Shift+Tab and some typed characters are routed to helpers. These helpers
 * read Text, find positions from line starts, and change a range by selecting it and assigning
 * SelectedText. Blocks are recognized by Kind: braces and brackets for JSON, open tags and "</"
 * for XML. Pasting is replaced by a plain-text paste, and GoTo moves the caret to a 1-based line
 * and column.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// Einfacher Codeeditor fuer XML- und JSON-Inhalte.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class CodeTextBox : RichTextBox
    {
        /// <summary>
        /// Spaces per indentation level. The IndentSize setter keeps it between 1 and 16.
        /// </summary>
        private int indentSize = 2;

        /// <summary>Automatische Einrueckung bei Enter, Tab und schliessenden Klammern/Tags.</summary>
        [Browsable(true)]
        [Category("Verhalten")]
        [DefaultValue(true)]
        [Description("Automatische Einrueckung bei Enter, Tab und schliessenden Klammern/Tags.")]
        public bool AutoIndent { get; set; } = true;
        public CodeTextBox()
        {
            // AcceptsTab lets Tab reach OnKeyDown instead of moving the focus to the next control.
            AcceptsTab = true;
            DetectUrls = false;
            WordWrap = false;
            HideSelection = false;
            ScrollBars = RichTextBoxScrollBars.Both;

            LanguageOption = RichTextBoxLanguageOptions.UIFonts;

            // A monospaced font, so that the space-based indentation lines up.
            Font = new Font("Consolas", 10F);
        }
        /// <summary>Sprache, nach deren Regeln eingerueckt wird.</summary>
        [Browsable(true)]
        [Category("Verhalten")]
        [DefaultValue(StructuredTextKind.Xml)]
        [Description("Sprache, nach deren Regeln eingerueckt wird.")]
        public StructuredTextKind Kind { get; set; }

        /// <summary>Leerzeichen je Einrueckungsebene.</summary>
        [Browsable(true)]
        [Category("Verhalten")]
        [DefaultValue(2)]
        [Description("Leerzeichen je Einrueckungsebene.")]
        public int IndentSize
        {
            get { return indentSize; }
            // For example, 0 becomes 1 and 40 becomes 16.
            set { indentSize = Math.Clamp(value, 1, 16); }
        }
        private string IndentUnit
        {
            get { return new string(' ', indentSize); }
        }
        /// <summary>
        /// Catches both paste shortcuts before the RichTextBox pastes formatted content. Returning
        /// true marks the key as handled.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.V) || keyData == (Keys.Shift | Keys.Insert))
            {
                PastePlain();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // If a base handler has already marked the key as handled, that takes precedence over
            // auto-indent.
            if (e.Handled || ReadOnly || !AutoIndent)
            {
                return;
            }

            // Only Ctrl and Alt are excluded, so Shift+Enter is also handled as a new line.
            if (e.KeyCode == Keys.Enter && !e.Control && !e.Alt)
            {
                InsertNewLine();
                e.Handled = true;
                // SuppressKeyPress keeps the control from inserting its own line break as well.
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Tab && !e.Control && !e.Alt)
            {
                if (e.Shift)
                {
                    OutdentSelection();
                }
                else
                {
                    IndentOrInsertTab();
                }
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// The dedent runs before base.OnKeyPress inserts the typed character, so the character
        /// lands on the already shortened line.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (!ReadOnly && AutoIndent && SelectionLength == 0)
            {
                // A typed closing brace or bracket on a line that holds only whitespace loses one
                // level of indentation first.
                if (Kind == StructuredTextKind.Json && (e.KeyChar == '}' || e.KeyChar == ']'))
                {
                    DedentBeforeCaret(0);
                }
                else if (Kind == StructuredTextKind.Xml && e.KeyChar == '/')
                {
                    // For '/' the single character before the caret must be '<'. For example, with
                    // size 2, "    <" becomes "  <", and typing '/' then gives "  </".
                    DedentBeforeCaret(1);
                }
            }
            base.OnKeyPress(e);
        }

        /// <summary>
        /// Replaces the selection, plus any spaces or tabs right after it, with a line break and
        /// the current line's indent. For example, in JSON after `  "a": {` with `}` next, it
        /// inserts "\n    " and then "\n  ", leaving the caret on the inner line.
        /// </summary>
        private void InsertNewLine()
        {
            string text = Text;
            int selectionStart = SelectionStart;
            int selectionEnd = Math.Min(text.Length, selectionStart + SelectionLength);

            int lineStart = LineStart(text, selectionStart);
            string beforeCaret = text.Substring(lineStart, selectionStart - lineStart);
            // The indent is taken only from the text before the caret, so a caret inside the
            // leading whitespace copies only the part to its left.
            string indent = LeadingWhitespace(beforeCaret);

            int afterEnd = selectionEnd;
            // Whitespace after the caret is consumed so that it does not end up before the text
            // moved to the new line.
            while (afterEnd < text.Length && (text[afterEnd] == ' ' || text[afterEnd] == '\t'))
            {
                afterEnd++;
            }

            int closerLength;

            bool opensBlock = OpensBlock(beforeCaret.TrimEnd());
            bool closesBlock = ClosesBlock(text, afterEnd);

            string insertion;
            if (opensBlock)
            {
                insertion = "\n" + indent + IndentUnit;
                // closerLength is the caret offset: the end of the first inserted line, in front
                // of any closing line added below.
                closerLength = insertion.Length;
                if (closesBlock)
                {
                    insertion = insertion + "\n" + indent;
                }
            }
            else
            {
                insertion = "\n" + indent;
                closerLength = insertion.Length;
            }

            Select(selectionStart, afterEnd - selectionStart);
            SelectedText = insertion;
            Select(selectionStart + closerLength, 0);
            // Replacing and then reselecting puts the caret inside the new block, and the view
            // scrolls to it.
            ScrollToCaret();
        }

        /// <summary>
        /// Empty text never opens a block. JSON checks only the last character. XML needs an open
        /// tag at the end that does not close itself.
        /// </summary>
        private bool OpensBlock(string beforeTrimmed)
        {
            if (beforeTrimmed.Length == 0)
            {
                return false;
            }
            if (Kind == StructuredTextKind.Json)
            {
                char c = beforeTrimmed[beforeTrimmed.Length - 1];
                return c == '{' || c == '[';
            }
            // For example, "<item id=\"1\">" matches. "<item/>", "</item>" and "<?xml ...?>" do
            // not, because the tag name must start with a letter or '_' right after '<'.
            return !beforeTrimmed.EndsWith("/>") && XmlOpenTagAtEnd.IsMatch(beforeTrimmed);
        }

        /// <summary>
        /// Checks the character at the position after the skipped whitespace. A position at or past
        /// the end never closes a block.
        /// </summary>
        private bool ClosesBlock(string text, int position)
        {
            if (position >= text.Length)
            {
                return false;
            }
            if (Kind == StructuredTextKind.Json)
            {
                return text[position] == '}' || text[position] == ']';
            }
            return position + 1 < text.Length && text[position] == '<' && text[position + 1] == '/';
        }

        /// <summary>
        /// keep is the number of characters just before the caret that stay untouched. Everything
        /// on the line before them must be whitespace, or nothing changes.
        /// </summary>
        private void DedentBeforeCaret(int keep)
        {
            string text = Text;
            int selectionStart = SelectionStart;
            int lineStart = LineStart(text, selectionStart);
            int earlyEnd = selectionStart - keep;
            if (earlyEnd <= lineStart)
            {
                return;
            }

            string prefix = text.Substring(lineStart, earlyEnd - lineStart);
            if (prefix.Trim().Length > 0)
            {
                return;
            }
            // In XML mode the kept character must be '<', so that only a closing tag being typed
            // is dedented.
            if (keep == 1 && (earlyEnd >= text.Length || text[earlyEnd] != '<'))
            {
                return;
            }

            string reduced = RemoveOneLevel(prefix);
            // If there was nothing to remove, the text and caret are left as they are.
            if (reduced.Length == prefix.Length)
            {
                return;
            }

            Select(lineStart, prefix.Length);
            SelectedText = reduced;
            // The caret is placed back after the kept characters on the shortened line.
            Select(lineStart + reduced.Length + keep, 0);
        }

        /// <summary>
        /// A selection over several lines indents each non-empty line. Otherwise spaces are
        /// inserted up to the next multiple of IndentSize. For example, with size 4, column 6 gets
        /// 2 spaces and column 8 gets 4.
        /// </summary>
        private void IndentOrInsertTab()
        {
            if (SelectionSpansLines())
            {
                TransformSelectedLines(line => line.Length == 0 ? line : IndentUnit + line);
                return;
            }

            string text = Text;
            int selectionStart = SelectionStart;
            int column = selectionStart - LineStart(text, selectionStart);
            int pad = indentSize - column % indentSize;
            SelectedText = new string(' ', pad);
        }

        private void OutdentSelection()
        {
            // Also works without a multi-line selection: the current line loses one level.
            TransformSelectedLines(RemoveOneLevel);
        }

        private bool SelectionSpansLines()
        {
            // A selection spans lines only if it contains a line break. A selection inside one
            // line is replaced by spaces.
            return SelectionLength > 0 && SelectedText.Contains('\n');
        }

        /// <summary>
        /// Widens the selection to whole lines, transforms each line, writes them back, and selects
        /// the result so that repeated Tab or Shift+Tab act on the same lines.
        /// </summary>
        private void TransformSelectedLines(Func<string, string> transform)
        {
            string text = Text;
            int start = LineStart(text, SelectionStart);
            int end = SelectionStart + SelectionLength;
            // A selection ending with the line break of its last line would otherwise pull in the
            // following line.
            if (SelectionLength > 0 && end > start && text[end - 1] == '\n')
            {
                end--;
            }
            // The range ends at the next line break at or after the selection end, or at the end
            // of the text.
            int lineEnd = text.IndexOf('\n', Math.Min(end, text.Length));
            if (lineEnd < 0)
            {
                lineEnd = text.Length;
            }

            string[] lines = text.Substring(start, lineEnd - start).Split('\n');
            var result = new StringBuilder();
            for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
            {
                if (lineIndex > 0)
                {
                    result.Append('\n');
                }
                result.Append(transform(lines[lineIndex]));
            }

            string transformed = result.ToString();
            Select(start, lineEnd - start);
            SelectedText = transformed;
            Select(start, transformed.Length);
        }

        /// <summary>
        /// A leading tab counts as one whole level. Otherwise up to IndentSize leading spaces are
        /// removed. For example, with size 2, five spaces before "x" become three and one space
        /// becomes none.
        /// </summary>
        private string RemoveOneLevel(string line)
        {
            if (line.StartsWith("\t"))
            {
                return line.Substring(1);
            }
            int removed = 0;
            while (removed < indentSize && removed < line.Length && line[removed] == ' ')
            {
                removed++;
            }
            return line.Substring(removed);
        }

        /// <summary>
        /// Returns the index just after the last line break before the position. For example, in
        /// "ab\ncd" position 4 gives 3.
        /// </summary>
        private static int LineStart(string text, int position)
        {
            if (position <= 0)
            {
                return 0;
            }
            return text.LastIndexOf('\n', Math.Min(position, text.Length) - 1) + 1;
        }

        /// <summary>
        /// Returns the run of spaces and tabs at the start of the line, possibly empty.
        /// </summary>
        private static string LeadingWhitespace(string line)
        {
            int index = 0;
            while (index < line.Length && (line[index] == ' ' || line[index] == '\t'))
            {
                index++;
            }
            return line.Substring(0, index);
        }

        /// <summary>
        /// A tag name, then an optional part that starts with whitespace and has no angle brackets,
        /// closed by '&gt;' at the very end.
        /// </summary>
        private static readonly Regex XmlOpenTagAtEnd = new Regex(@"<[A-Za-z_][\w.\-:]*(\s[^<>]*)?>$", RegexOptions.Compiled);
        /// <summary>Fuegt den Text der Zwischenablage ohne Formatierung ein und normalisiert die Zeilenumbrueche.</summary>
        public void PastePlain()
        {
            // Nothing is inserted when the box is read-only or the clipboard has no text.
            if (ReadOnly || !Clipboard.ContainsText())
            {
                return;
            }
            // The clipboard text goes through TextTools.NormalizeLineBreaks before it is inserted,
            // and the caret is placed after it.
            string text = TextTools.NormalizeLineBreaks(Clipboard.GetText(TextDataFormat.UnicodeText));
            int caret = SelectionStart;
            SelectedText = text;
            Select(caret + text.Length, 0);
        }
        /// <summary>Setzt den Cursor auf Zeile und Spalte (beide 1-basiert).</summary>
        public void GoTo(int line, int column)
        {
            // The 1-based line is clamped to the existing lines. For example, 0 goes to the first
            // line and a number past the end goes to the last.
            int targetLine = Math.Clamp(line - 1, 0, Math.Max(0, Lines.Length - 1));
            int start = GetFirstCharIndexFromLine(targetLine);
            if (start < 0)
            {
                start = 0;
            }
            // end is the index of the next line's first character minus one, which is the end of
            // the target line, or TextLength on the last line.
            int end = targetLine + 1 < Lines.Length ? GetFirstCharIndexFromLine(targetLine + 1) - 1 : TextLength;
            // The column is clamped to the line. For example, on a first line "abc" among several,
            // column 1 gives 0 and column 10 gives 3.
            int position = Math.Clamp(start + column - 1, start, Math.Max(start, end));
            Select(position, 0);
            ScrollToCaret();
        }
    }
}
