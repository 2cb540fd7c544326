using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WelnoTix.WinForm.Controls
{
	/// <summary>
	/// Suchen-und-Ersetzen-Dialog fuer ein Textfeld.
	/// </summary>
	/// <remarks>
	/// Der Dialog arbeitet mit dem jeweils uebergebenen Textfeld zusammen;
	/// <see cref="Target"/> zeigt auf das gewuenschte Feld. Gesucht wird mit
	/// einem .NET-Regex – der gewoehnliche Text wird dafuer maskiert, sodass
	/// Sonderzeichen wortwoertlich gelten. Das Schliessen des Dialogs verbirgt
	/// ihn nur.
	/// </remarks>
	public class frmFindReplace : Form
	{
		#region Konstruktoren

		public frmFindReplace()
		{
			InitializeComponent();

			this.topCase = this.chkCase.Top;
			this.topWholeWord = this.chkWholeWord.Top;
			this.topWrap = this.chkWrap.Top;
			this.topRegex = this.chkRegex.Top;
			this.topHighlight = this.chkHighlight.Top;
			this.topDirection = this.grpDirection.Top;
			this.topCloseWithReplace = this.btnClose.Top;
			this.topCloseWithoutReplace = this.btnReplace.Top;
		}

		#endregion Konstruktoren

		#region oeffentliche Attribute

		/// <summary>
		/// Das Textfeld, auf dem der Dialog arbeitet.
		/// </summary>
		public TextBoxBase Target
		{
			get => this.target;
			set => this.target = value;
		}

		/// <summary>
		/// Gibt an, ob ein Suchbegriff vorhanden ist.
		/// </summary>
		public Boolean HasSearchText => this.tbFind.Text.Length > 0;

		#endregion oeffentliche Attribute

		#region oeffentliche Funktionen

		/// <summary>
		/// Zeigt den Dialog fuer das angegebene Textfeld an.
		/// </summary>
		/// <param name="owner">Das besitzende Formular.</param>
		/// <param name="textBox">Das Textfeld.</param>
		/// <param name="replaceMode">
		/// <c>true</c>, wenn zusaetzlich das Feld zum Ersetzen angezeigt und der
		/// Begriff zum Ersetzen vorgegeben werden soll.
		/// </param>
		public void ShowFor(Form owner, TextBoxBase textBox, Boolean replaceMode)
		{
			// The highlight is removed from the previous field before switching, because later
			// calls only ever reach the current target.
			if ((this.target is not null) && (this.target != textBox))
			{
				this.ClearHighlight();
			}
			this.target = textBox;

			this.SetReplaceVisible(replaceMode);

			/* Eine markierte Textstelle ist der Vorschlag fuer den Suchbegriff,
			 * sofern sie nur eine Zeile umfasst. */
			String selection = textBox.SelectedText;
			// Only a single-line selection is taken, since tbFind is a single-line TextBox.
			if (!String.IsNullOrEmpty(selection) && (selection.IndexOf('\n') < 0))
			{
				this.tbFind.Text = selection;
			}

			if (!this.Visible)
			{
				this.PlaceNear(owner);
				this.Show(owner);
			}
			else
			{
				if (this.WindowState == FormWindowState.Minimized)
				{
					this.WindowState = FormWindowState.Normal;
				}
				this.Activate();
			}

			// In replace mode with a search text already present, focus goes to the replacement,
			// the field most likely to be edited next.
			if (replaceMode && (this.tbFind.Text.Length > 0))
			{
				this.tbReplace.Focus();
				this.tbReplace.SelectAll();
			}
			else
			{
				this.tbFind.Focus();
				this.tbFind.SelectAll();
			}
		}

		/// <summary>
		/// Setzt das Fenster unter die Titelleiste des besitzenden Formulars.
		/// </summary>
		private void PlaceNear(Form owner)
		{
			Int32 x = owner.Left + ((owner.Width - this.Width) / 2);
			Int32 y = owner.Top + 80;

			/* Auf dem Bildschirm halten. */
			Rectangle bounds = Screen.FromControl(owner).WorkingArea;
			if (x < bounds.Left) { x = bounds.Left; }
			if (y < bounds.Top) { y = bounds.Top; }
			// The right and bottom clamps run after the left and top ones, so a dialog larger than
			// the working area ends up aligned to the right and bottom edges.
			if (x + this.Width > bounds.Right) { x = bounds.Right - this.Width; }
			if (y + this.Height > bounds.Bottom) { y = bounds.Bottom - this.Height; }

			this.StartPosition = FormStartPosition.Manual;
			this.Location = new Point(x, y);
		}

		/// <summary>
		/// Schaltet die Bedienelemente zum Ersetzen sichtbar.
		/// </summary>
		/// <remarks>
		/// Das Fenster wird niedriger, wenn sie ausgeblendet sind; Optionen,
		/// Richtung und Schaltflaechen ruecken nach oben.
		/// </remarks>
		private void SetReplaceVisible(Boolean show)
		{
			this.lblReplace.Visible = show;
			this.tbReplace.Visible = show;
			this.btnReplace.Visible = show;
			this.btnReplaceAll.Visible = show;
			this.chkSelection.Visible = show;

			// When the replace row is hidden, everything below it moves up by one row spacing: 45
			// - 13 = 32 pixels with the designer layout.
			Int32 shift = show ? 0 : (this.tbReplace.Top - this.tbFind.Top);
			this.chkCase.Top = this.topCase - shift;
			this.chkWholeWord.Top = this.topWholeWord - shift;
			this.chkWrap.Top = this.topWrap - shift;
			this.chkRegex.Top = this.topRegex - shift;
			this.chkHighlight.Top = this.topHighlight - shift;
			this.grpDirection.Top = this.topDirection - shift;
			// Without the replace buttons, Close takes the slot btnReplace had (y 44), directly
			// under Find Next; the constructor stores both positions.
			this.btnClose.Top = show ? this.topCloseWithReplace : this.topCloseWithoutReplace;

			this.ClientSize = new Size(this.ClientSize.Width, show ? HeightWithReplace : HeightWithoutReplace);
			this.Text = show ? "Suchen und Ersetzen" : "Suchen";
		}

		/// <summary>
		/// Erzeugt den Suchausdruck aus Suchbegriff und Optionen.
		/// </summary>
		/// <param name="rightToLeft">Sucht in diesem Fall entgegen dem Textfluss.</param>
		/// <returns>Der Suchausdruck oder <c>null</c>, wenn der Suchbegriff ungueltig ist.</returns>
		private Regex BuildRegex(Boolean rightToLeft)
		{
			if (this.tbFind.Text.Length == 0)
			{
				return null;
			}

			String pattern = this.chkRegex.Checked ? this.tbFind.Text : Regex.Escape(this.tbFind.Text);
			if (this.chkWholeWord.Checked)
			{
				// The non-capturing group keeps an alternation such as a|b inside both word
				// boundaries; without it, \ba|b\b would bind each boundary to one side only.
				pattern = @"\b(?:" + pattern + @")\b";
			}

			RegexOptions options = RegexOptions.None;
			if (!this.chkCase.Checked)
			{
				options |= RegexOptions.IgnoreCase;
			}
			if (rightToLeft)
			{
				// With RightToLeft, Match(text, start) looks only at text before start and returns
				// the nearest match ending at or before it.
				options |= RegexOptions.RightToLeft;
			}

			try
			{
				return new Regex(pattern, options);
			}
			catch (ArgumentException ex)
			{
				// While the search text is being typed, an incomplete pattern is silently ignored.
				if (this.suppressRegexWarning)
				{
					return null;
				}
				MessageBox.Show(this,
					"Ungueltiger regulaerer Ausdruck:" + Environment.NewLine + ex.Message,
					"Suchen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
		}

		/// <summary>
		/// Gibt an, ob das Textfeld noch vorhanden ist.
		/// </summary>
		private Boolean TargetUsable => (this.target is not null) && !this.target.IsDisposed;

		/// <summary>
		/// Meldet, dass nichts gefunden wurde.
		/// </summary>
		private void NotFound()
		{
			MessageBox.Show(this,
				"\"" + this.tbFind.Text + "\" wurde nicht gefunden.",
				"Suchen", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Sucht ab der Auswahl das naechste Vorkommen.
		/// </summary>
		/// <param name="reverse">
		/// <c>true</c>, wenn diesmal entgegen der gewaehlten Richtung gesucht werden soll (Shift+F3).
		/// </param>
		/// <returns><c>true</c>, wenn ein Vorkommen gefunden wurde.</returns>
		public Boolean FindNext(Boolean reverse)
		{
			if (!this.TargetUsable)
			{
				return false;
			}

			// Shift+F3 inverts the chosen direction: Up with reverse searches forward, Down with
			// reverse searches backward.
			Boolean backwards = this.rbUp.Checked ^ reverse;
			Regex pattern = this.BuildRegex(backwards);
			if (pattern is null)
			{
				return false;
			}

			String bodyText = this.target.Text;
			Match match;

			if (backwards)
			{
				/* Von der Cursorstelle aus zurueck; mit Fortsetzen wird danach
				 * am Textende neu begonnen. */
				Int32 start = this.target.SelectionStart;
				// Searching backward from SelectionStart skips the current selection, so repeated
				// presses step to earlier matches.
				match = pattern.Match(bodyText, start);
				if (!match.Success && this.chkWrap.Checked)
				{
					// A wrapped backward search restarts at the text end and may find the same
					// match again when it is the only one.
					match = pattern.Match(bodyText, bodyText.Length);
				}
			}
			else
			{
				Int32 start = this.target.SelectionStart + this.target.SelectionLength;
				// The clamp keeps Match from throwing when selection values exceed the current
				// text length.
				if (start > bodyText.Length)
				{
					start = bodyText.Length;
				}
				match = pattern.Match(bodyText, start);
				if (!match.Success && this.chkWrap.Checked)
				{
					match = pattern.Match(bodyText, 0);
				}
			}

			if (!match.Success)
			{
				this.NotFound();
				return false;
			}

			/* Der leere Suchausdruck findet ueberall ein leeres Vorkommen; mitten
			 * im Text darauf zu "finden" waere zwecklos. */
			if (match.Length == 0)
			{
				MessageBox.Show(this,
					"Der Suchausdruck trifft auf eine leere Zeichenfolge zu.",
					"Suchen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			this.target.Select(match.Index, match.Length);
			this.target.ScrollToCaret();
			// The rebuild runs after every hit, so the highlight follows the current options.
			this.HighlightAll();
			return true;
		}

		/// <summary>
		/// Entfernt alle Hervorhebungen.
		/// </summary>
		public void ClearHighlight()
		{
			// Highlighting exists only for RichTextBox; other TextBoxBase fields are left
			// untouched.
			if (this.target is RichTextBox rtb && !rtb.IsDisposed)
			{
				ApplyHighlight(rtb, null);
			}
		}

		/// <summary>
		/// Hebt alle Vorkommen des Suchbegriffs hervor.
		/// </summary>
		private void HighlightAll()
		{
			if (this.target is not RichTextBox rtb || rtb.IsDisposed)
			{
				return;
			}

			ApplyHighlight(rtb, this.chkHighlight.Checked ? this.BuildRegex(false) : null);
		}

		/// <summary>
		/// Setzt oder entfernt die Hervorhebung im Feld.
		/// </summary>
		/// <param name="pattern">Der Suchausdruck; <c>null</c> entfernt alle Hervorhebungen.</param>
		private static void ApplyHighlight(RichTextBox rtb, Regex pattern)
		{
			// Without a handle there is nothing to paint, and Handle would create one.
			if (!rtb.IsHandleCreated)
			{
				return;
			}

			// Highlighting works by selecting each match, so the user's selection is saved first
			// and restored at the end.
			Int32 selStart = rtb.SelectionStart;
			Int32 selLength = rtb.SelectionLength;

			/* Zuerst wird die Hervorhebung im ganzen Text zurueckgesetzt, das
			 * Neuzeichnen ist dabei ausgesetzt. */
			SendMessage(rtb.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
			try
			{
				rtb.SelectAll();
				// The whole background is reset first, so matches from an earlier search do not
				// stay coloured.
				rtb.SelectionBackColor = rtb.BackColor;

				if (pattern is not null)
				{
					Int32 count = 0;
					foreach (Match match in pattern.Matches(rtb.Text))
					{
						// Empty matches would colour nothing and would count toward the cap.
						if (match.Length == 0) { continue; }   // der leere Begriff findet ueberall "Treffer"
						rtb.Select(match.Index, match.Length);
						rtb.SelectionBackColor = HighlightColor;
						count++;
						// At most MaxHighlights (2000) matches are coloured, which bounds the time
						// the loop runs with redraw suspended.
						if (count >= MaxHighlights) { break; }
					}
				}

				// Restoring the selection happens while redraw is still off, so the loop's
				// selections never show.
				rtb.Select(selStart, selLength);
			}
			finally
			{
				SendMessage(rtb.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
				// Redraw was suspended, so the control must be invalidated explicitly to repaint
				// the new colours.
				rtb.Invalidate();
			}
		}

		/// <summary>
		/// Ersetzt das Vorkommen an der Cursorstelle und sucht das naechste.
		/// </summary>
		public void ReplaceCurrent()
		{
			if (!this.TargetUsable || this.target.ReadOnly)
			{
				return;
			}

			Regex pattern = this.BuildRegex(false);
			if (pattern is null)
			{
				return;
			}

			/* Eine vorhandene Auswahl gilt nur, wenn sie ein Vorkommen ist –
			 * "Ersetzen" nach "Weitersuchen" ersetzt das gefundene Vorkommen. */
			if (this.target.SelectionLength > 0)
			{
				String selected = this.target.SelectedText;
				Match selectedMatch = pattern.Match(selected);
				// A selection is replaced only when the pattern covers it entirely; a partial
				// match inside a longer selection leaves the text alone.
				if (selectedMatch.Success && (selectedMatch.Index == 0) && (selectedMatch.Length == selected.Length))
				{
					String replacement = this.ReplacementFor(selectedMatch);
					Int32 start = this.target.SelectionStart;
					this.target.SelectedText = replacement;
					// The caret goes behind the inserted text, so the following FindNext cannot
					// match inside the replacement itself.
					this.target.Select(start + replacement.Length, 0);
				}
			}

			// Find Next runs even when nothing was replaced, so the first click only moves to an
			// occurrence.
			this.FindNext(false);
		}

		/// <summary>
		/// Ersetzt alle Vorkommen im gewaehlten Bereich.
		/// </summary>
		public void ReplaceAll()
		{
			if (!this.TargetUsable || this.target.ReadOnly)
			{
				return;
			}

			Regex pattern = this.BuildRegex(false);
			if (pattern is null)
			{
				return;
			}

			String bodyText = this.target.Text;
			Int32 start = 0;
			Int32 length = bodyText.Length;
			// With "only in selection" checked but an empty selection, the whole text is used.
			if (this.chkSelection.Checked && (this.target.SelectionLength > 0))
			{
				start = this.target.SelectionStart;
				length = this.target.SelectionLength;
			}

			String subject = bodyText.Substring(start, length);
			MatchCollection matches = pattern.Matches(subject);
			// The count comes from the same pattern and subject as Replace, so the reported number
			// matches the edits made.
			if (matches.Count == 0)
			{
				this.NotFound();
				return;
			}

			// The evaluator's return value is inserted literally, which is what lets plain-text
			// mode keep $ as it stands.
			String replaced = pattern.Replace(subject, new MatchEvaluator(this.ReplacementFor));
			// Example: text "abcdef", selection start 2, length 2, replaced "XY" gives "ab" + "XY"
			// + "ef".
			String newText = bodyText.Substring(0, start) + replaced + bodyText.Substring(start + length);

			// A MaxLength of 0 is treated as no limit; the text is left unchanged when the result
			// would be too long.
			if ((this.target.MaxLength > 0) && (newText.Length > this.target.MaxLength))
			{
				MessageBox.Show(this,
					"Der Text waere danach " + newText.Length.ToString() + " Zeichen lang, erlaubt sind "
						+ this.target.MaxLength.ToString() + "." + Environment.NewLine + "Es wurde nichts ersetzt.",
					"Ersetzen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			this.target.Text = newText;
			// The replaced region is selected afterwards so the user can see what changed.
			this.target.Select(start, replaced.Length);
			this.target.ScrollToCaret();
			this.HighlightAll();

			MessageBox.Show(this,
				(matches.Count == 1 ? "1 Vorkommen wurde ersetzt." : matches.Count.ToString() + " Vorkommen wurden ersetzt."),
				"Ersetzen", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Ermittelt den Ersatz fuer ein Vorkommen.
		/// </summary>
		private String ReplacementFor(Match match)
		{
			if (!this.chkRegex.Checked)
			{
				/* Gewoehnlicher Text: $ im Ersatz steht woertlich da. */
				return this.tbReplace.Text;
			}
			// Only in regex mode are $1, ${name} and $$ in the replacement expanded through the
			// match.
			return match.Result(this.tbReplace.Text);
		}

		#endregion oeffentliche Funktionen

		#region Ereignisroutinen

		private void btnFindNext_Click(Object sender, EventArgs e)
		{
			this.FindNext(false);
		}

		private void btnReplace_Click(Object sender, EventArgs e)
		{
			this.ReplaceCurrent();
		}

		private void btnReplaceAll_Click(Object sender, EventArgs e)
		{
			this.ReplaceAll();
		}

		private void btnClose_Click(Object sender, EventArgs e)
		{
			this.ClearHighlight();
			this.Hide();
		}

		private void tbFind_TextChanged(Object sender, EventArgs e)
		{
			if (!this.chkHighlight.Checked || (this.target is null) || this.target.IsDisposed)
			{
				return;
			}

			/* Die Hervorhebung geht ueber alle Vorkommen; bei sehr grossen Texten
			 * bleibt sie dem naechsten Weiterschalten zu einem Treffer zu ueberlassen. */
			if (this.target.TextLength > 200000)
			{
				return;
			}
			this.suppressRegexWarning = true;
			try
			{
				this.HighlightAll();
			}
			finally
			{
				this.suppressRegexWarning = false;
			}
		}

		private void chkHighlight_CheckedChanged(Object sender, EventArgs e)
		{
			this.HighlightAll();
		}

		private void frmFindReplace_KeyDown(Object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F3)
			{
				// F3 alone searches in the chosen direction and Shift+F3 against it; KeyPreview
				// lets the form see the key from any of its controls.
				this.FindNext(e.Shift);
				e.Handled = true;
				// Suppressing the key press prevents a beep and keeps the character out of the
				// focused field.
				e.SuppressKeyPress = true;
			}
		}

		/// <summary>
		/// Verbirgt den Dialog statt ihn zu schliessen, wenn der Benutzer ihn schliesst.
		/// </summary>
		private void frmFindReplace_FormClosing(Object sender, FormClosingEventArgs e)
		{
			// Only a user close is turned into hiding; other close reasons such as application
			// exit still let the form close and dispose.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.ClearHighlight();
				this.Hide();
			}
		}

		#endregion Ereignisroutinen

		#region Dispose-Methode

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			if (disposing && (this.components is not null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion Dispose-Methode

		#region Formular-Designer-generierter Code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblFind = new Label();
			this.tbFind = new TextBox();
			this.lblReplace = new Label();
			this.tbReplace = new TextBox();
			this.btnFindNext = new Button();
			this.btnReplace = new Button();
			this.btnReplaceAll = new Button();
			this.btnClose = new Button();
			this.chkCase = new CheckBox();
			this.chkWholeWord = new CheckBox();
			this.chkWrap = new CheckBox();
			this.chkRegex = new CheckBox();
			this.chkHighlight = new CheckBox();
			this.chkSelection = new CheckBox();
			this.grpDirection = new GroupBox();
			this.rbDown = new RadioButton();
			this.rbUp = new RadioButton();
			this.grpDirection.SuspendLayout();
			this.SuspendLayout();
			//
			// lblFind
			//
			this.lblFind.AutoSize = true;
			this.lblFind.Location = new Point(12, 16);
			this.lblFind.Name = "lblFind";
			this.lblFind.Size = new Size(80, 15);
			this.lblFind.TabIndex = 0;
			this.lblFind.Text = "Suchen nach:";
			//
			// tbFind
			//
			this.tbFind.Location = new Point(118, 13);
			this.tbFind.Name = "tbFind";
			this.tbFind.Size = new Size(260, 23);
			this.tbFind.TabIndex = 1;
			this.tbFind.TextChanged += new EventHandler(this.tbFind_TextChanged);
			//
			// lblReplace
			//
			this.lblReplace.AutoSize = true;
			this.lblReplace.Location = new Point(12, 48);
			this.lblReplace.Name = "lblReplace";
			this.lblReplace.Size = new Size(91, 15);
			this.lblReplace.TabIndex = 2;
			this.lblReplace.Text = "Ersetzen durch:";
			//
			// tbReplace
			//
			this.tbReplace.Location = new Point(118, 45);
			this.tbReplace.Name = "tbReplace";
			this.tbReplace.Size = new Size(260, 23);
			this.tbReplace.TabIndex = 3;
			//
			// btnFindNext
			//
			this.btnFindNext.Location = new Point(390, 12);
			this.btnFindNext.Name = "btnFindNext";
			this.btnFindNext.Size = new Size(120, 25);
			this.btnFindNext.TabIndex = 4;
			this.btnFindNext.Text = "Weitersuchen";
			this.btnFindNext.UseVisualStyleBackColor = true;
			this.btnFindNext.Click += new EventHandler(this.btnFindNext_Click);
			//
			// btnReplace
			//
			this.btnReplace.Location = new Point(390, 44);
			this.btnReplace.Name = "btnReplace";
			this.btnReplace.Size = new Size(120, 25);
			this.btnReplace.TabIndex = 5;
			this.btnReplace.Text = "Ersetzen";
			this.btnReplace.UseVisualStyleBackColor = true;
			this.btnReplace.Click += new EventHandler(this.btnReplace_Click);
			//
			// btnReplaceAll
			//
			this.btnReplaceAll.Location = new Point(390, 76);
			this.btnReplaceAll.Name = "btnReplaceAll";
			this.btnReplaceAll.Size = new Size(120, 25);
			this.btnReplaceAll.TabIndex = 6;
			this.btnReplaceAll.Text = "Alle ersetzen";
			this.btnReplaceAll.UseVisualStyleBackColor = true;
			this.btnReplaceAll.Click += new EventHandler(this.btnReplaceAll_Click);
			//
			// btnClose
			//
			this.btnClose.Location = new Point(390, 108);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(120, 25);
			this.btnClose.TabIndex = 7;
			this.btnClose.Text = "Schließen";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new EventHandler(this.btnClose_Click);
			//
			// chkCase
			//
			this.chkCase.AutoSize = true;
			this.chkCase.Location = new Point(16, 82);
			this.chkCase.Name = "chkCase";
			this.chkCase.Size = new Size(207, 19);
			this.chkCase.TabIndex = 8;
			this.chkCase.Text = "Groß-/Kleinschreibung beachten";
			this.chkCase.UseVisualStyleBackColor = true;
			//
			// chkWholeWord
			//
			this.chkWholeWord.AutoSize = true;
			this.chkWholeWord.Location = new Point(16, 105);
			this.chkWholeWord.Name = "chkWholeWord";
			this.chkWholeWord.Size = new Size(122, 19);
			this.chkWholeWord.TabIndex = 9;
			this.chkWholeWord.Text = "Nur ganzes Wort";
			this.chkWholeWord.UseVisualStyleBackColor = true;
			//
			// chkWrap
			//
			this.chkWrap.AutoSize = true;
			this.chkWrap.Checked = true;
			this.chkWrap.CheckState = CheckState.Checked;
			this.chkWrap.Location = new Point(16, 128);
			this.chkWrap.Name = "chkWrap";
			this.chkWrap.Size = new Size(191, 19);
			this.chkWrap.TabIndex = 10;
			this.chkWrap.Text = "Am Ende von vorne beginnen";
			this.chkWrap.UseVisualStyleBackColor = true;
			//
			// chkRegex
			//
			this.chkRegex.AutoSize = true;
			this.chkRegex.Location = new Point(16, 151);
			this.chkRegex.Name = "chkRegex";
			this.chkRegex.Size = new Size(137, 19);
			this.chkRegex.TabIndex = 11;
			this.chkRegex.Text = "Regulärer Ausdruck";
			this.chkRegex.UseVisualStyleBackColor = true;
			//
			// chkHighlight
			//
			this.chkHighlight.AutoSize = true;
			this.chkHighlight.Location = new Point(16, 174);
			this.chkHighlight.Name = "chkHighlight";
			this.chkHighlight.Size = new Size(168, 19);
			this.chkHighlight.TabIndex = 12;
			this.chkHighlight.Text = "Alle Treffer hervorheben";
			this.chkHighlight.UseVisualStyleBackColor = true;
			this.chkHighlight.CheckedChanged += new EventHandler(this.chkHighlight_CheckedChanged);
			//
			// chkSelection
			//
			this.chkSelection.AutoSize = true;
			this.chkSelection.Location = new Point(16, 197);
			this.chkSelection.Name = "chkSelection";
			this.chkSelection.Size = new Size(197, 19);
			this.chkSelection.TabIndex = 13;
			this.chkSelection.Text = "Alle ersetzen nur in Auswahl";
			this.chkSelection.UseVisualStyleBackColor = true;
			//
			// grpDirection
			//
			this.grpDirection.Controls.Add(this.rbDown);
			this.grpDirection.Controls.Add(this.rbUp);
			this.grpDirection.Location = new Point(262, 82);
			this.grpDirection.Name = "grpDirection";
			this.grpDirection.Size = new Size(116, 72);
			this.grpDirection.TabIndex = 14;
			this.grpDirection.TabStop = false;
			this.grpDirection.Text = "Richtung";
			//
			// rbDown
			//
			this.rbDown.AutoSize = true;
			this.rbDown.Checked = true;
			this.rbDown.Location = new Point(12, 20);
			this.rbDown.Name = "rbDown";
			this.rbDown.Size = new Size(40, 19);
			this.rbDown.TabIndex = 0;
			this.rbDown.TabStop = true;
			this.rbDown.Text = "Ab";
			this.rbDown.UseVisualStyleBackColor = true;
			//
			// rbUp
			//
			this.rbUp.AutoSize = true;
			this.rbUp.Location = new Point(12, 44);
			this.rbUp.Name = "rbUp";
			this.rbUp.Size = new Size(42, 19);
			this.rbUp.TabIndex = 1;
			this.rbUp.Text = "Auf";
			this.rbUp.UseVisualStyleBackColor = true;
			//
			// frmFindReplace
			//
			this.AcceptButton = this.btnFindNext;
			this.AutoScaleDimensions = new SizeF(7F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new Size(524, HeightWithReplace);
			this.Controls.Add(this.grpDirection);
			this.Controls.Add(this.chkSelection);
			this.Controls.Add(this.chkHighlight);
			this.Controls.Add(this.chkRegex);
			this.Controls.Add(this.chkWrap);
			this.Controls.Add(this.chkWholeWord);
			this.Controls.Add(this.chkCase);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnReplaceAll);
			this.Controls.Add(this.btnReplace);
			this.Controls.Add(this.btnFindNext);
			this.Controls.Add(this.tbReplace);
			this.Controls.Add(this.lblReplace);
			this.Controls.Add(this.tbFind);
			this.Controls.Add(this.lblFind);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmFindReplace";
			this.ShowInTaskbar = false;
			this.Text = "Suchen und Ersetzen";
			this.FormClosing += new FormClosingEventHandler(this.frmFindReplace_FormClosing);
			this.KeyDown += new KeyEventHandler(this.frmFindReplace_KeyDown);
			this.grpDirection.ResumeLayout(false);
			this.grpDirection.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion Formular-Designer-generierter Code

		#region private Konstanten

		private const Int32 HeightWithReplace = 229;
		private const Int32 HeightWithoutReplace = 175;
		private const Int32 MaxHighlights = 2000;
		private const Int32 WM_SETREDRAW = 0x000B;
		private static readonly Color HighlightColor = Color.FromArgb(255, 241, 150);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam);

		#endregion private Konstanten

		#region private Felder

		private TextBoxBase target;

		/// <summary>Unterdrueckt die Meldung bei ungueltigem Ausdruck waehrend der Eingabe.</summary>
		private Boolean suppressRegexWarning;

		/// <summary>Geometrie der Optionen, die eine Zeile nach oben ruecken, wenn die Ersetzen-Felder fehlen.</summary>
		private Int32 topHighlight, topCase, topWholeWord, topWrap, topRegex, topDirection, topCloseWithReplace, topCloseWithoutReplace;

		#endregion private Felder

		#region private Komponenten

		private IContainer components = null;

		private Label lblFind;
		private TextBox tbFind;
		private Label lblReplace;
		private TextBox tbReplace;
		private Button btnFindNext;
		private Button btnReplace;
		private Button btnReplaceAll;
		private Button btnClose;
		private CheckBox chkCase;
		private CheckBox chkWholeWord;
		private CheckBox chkWrap;
		private CheckBox chkRegex;
		private CheckBox chkHighlight;
		private CheckBox chkSelection;
		private GroupBox grpDirection;
		private RadioButton rbDown;
		private RadioButton rbUp;

		#endregion private Komponenten
	}
}
