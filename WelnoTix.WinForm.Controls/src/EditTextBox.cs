/*
 * Extends the WinForms TextBox with two features: a modal editor opened by double-click or by
 * ShowEditor, and input normalisation when focus leaves the field. ShowEditor picks a JSON, XML,
 * HTML or plain-text editor form based on the current text, keeps one form of each kind in a
 * field, and writes an accepted result back through TakeOver. On LostFocus, ApplyInputFormat
 * passes the text to the static ParseDate or Calculate. Both return null for input they cannot
 * handle, so the text stays as typed. Dispose releases any cached editor forms.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WelnoTix.ObjectExtensions;
using NCalc;

namespace WelnoTix.WinForm.Controls
{
    [ToolboxItem(true)]
    public class EditTextBox : TextBox
    {
        /// <summary>
        /// Editor forms are created on first use and reused by later calls, and a new one is
        /// created if the old one has been disposed. Dispose releases them together with the
        /// control.
        /// </summary>
        private frmTextEdit frmTxt;
        private frmHTMLEdit frmHtml;
        private frmXmlEdit frmXml;
        private frmJsonTextEdit frmJson;

        /// <summary>
        /// Bei true wird immer der Texteditor angeboten, auch wenn der Inhalt HTML ist.
        /// </summary>
        [Browsable(true)]
        [Category("Verhalten")]
        [DefaultValue(false)]
        [Description("Immer den Texteditor oeffnen, auch wenn der Inhalt HTML ist.")]
        public bool EditAsText { get; set; }

        /// <summary>
        /// Bei true wird die Eingabe beim Verlassen des Felds als mathematischer Ausdruck gelesen.
        /// Das Ergebnis wird auf <see cref="DecimalPlaces"/> gerundet.
        /// </summary>
        [Browsable(true)]
        [Category("Verhalten")]
        [DefaultValue(false)]
        [Description("Rechner: beim Verlassen des Felds wird der Eingabetext als mathematischer Ausdruck ausgewertet (1+2 => 3, 1/1,2 => 8,33) und auf DecimalPlaces gerundet.")]
        public bool IsCalculator { get; set; }

        /// <summary>
        /// Bei true wird die Eingabe beim Verlassen des Felds zu TT.MM.JJJJ ergaenzt
        /// (311226 => 31.12.2026, 20 => 20. des aktuellen Monats).
        /// </summary>
        [Browsable(true)]
        [Category("Verhalten")]
        [DefaultValue(false)]
        [Description("Datum: beim Verlassen des Felds wird die Eingabe zu TT.MM.JJJJ ergaenzt (311226 => 31.12.2026, 20 => 20. des aktuellen Monats). Hat Vorrang vor IsCalculator.")]
        public bool IsDate { get; set; }

        /// <summary>
        /// Bei true oeffnet ein Doppelklick den Text- bzw. HTML-Editor.
        /// </summary>
        [Browsable(true)]
        [Category("Verhalten")]
        [DefaultValue(true)]
        [Description("Doppelklick oeffnet den Text- bzw. HTML-Editor. Aus: Doppelklick markiert wie gewohnt.")]
        public bool EditOnDoubleClick { get; set; } = true;

        /// <summary>
        /// Anzahl der Nachkommastellen der Rechner-Funktion.
        /// </summary>
        [Browsable(true)]
        [Category("Verhalten")]
        [DefaultValue(2)]
        [Description("Anzahl der Nachkommastellen bei IsCalculator (auch bei manuell eingegebenen Werten wird gerundet).")]
        public int DecimalPlaces { get; set; } = 2;

        /// <summary>
        /// Virtual so derived controls can supply their own caption. It falls back to an empty
        /// string when Name is null.
        /// </summary>
        protected virtual string EditorTitle
        {
            get { return Name ?? ""; }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // The base call raises the DoubleClick event first, so its handlers run before the
            // modal editor blocks. DesignMode keeps the editor from opening inside the designer.
            base.OnDoubleClick(e);
            if (EditOnDoubleClick && !DesignMode)
            {
                ShowEditor();
            }
        }

        /// <summary>
        /// Oeffnet den passenden Editor (Text, HTML, XML oder JSON) und uebernimmt das Ergebnis.
        /// </summary>
        public void ShowEditor()
        {
            // The owner can be null when the control is not yet on a form. Show then opens the
            // dialog without an owner.
            Form owner = FindForm();

            // The kinds are tested in the order JSON, XML, HTML, and the first match wins.
            // EditAsText skips all three, so the plain-text editor is used.
            if (!EditAsText && StructuredText.IsJson(Text))
            {
                if (frmJson == null || frmJson.IsDisposed)
                    frmJson = new frmJsonTextEdit();
                frmJson.FieldTitle = EditorTitle;
                frmJson.TextReadOnly = ReadOnly;
                frmJson.EditedText = Text;
                // The result is taken over only on OK and only when the box is editable. In
                // read-only mode the editor just displays the text.
                if (Show(frmJson, owner) == DialogResult.OK && !ReadOnly)
                    TakeOver(frmJson.EditedText);
                return;
            }

            if (!EditAsText && StructuredText.IsXml(Text))
            {
                if (frmXml == null || frmXml.IsDisposed)
                    frmXml = new frmXmlEdit();
                frmXml.FieldTitle = EditorTitle;
                frmXml.TextReadOnly = ReadOnly;
                frmXml.EditedText = Text;
                if (Show(frmXml, owner) == DialogResult.OK && !ReadOnly)
                    TakeOver(frmXml.EditedText);
                return;
            }

            if (!EditAsText && Text.IsHtml())
            {
                if (frmHtml == null || frmHtml.IsDisposed)
                    frmHtml = new frmHTMLEdit();
                // The HTML editor receives the text after BeautifyHtml. It is given no title or
                // read-only flag, unlike the other three editors.
                frmHtml.EditedText = Text.BeautifyHtml();
                if (Show(frmHtml, owner) == DialogResult.OK && !ReadOnly)
                    TakeOver(frmHtml.EditedText);
                return;
            }

            if (frmTxt == null || frmTxt.IsDisposed)
                frmTxt = new frmTextEdit();
            // 32767 is the TextBox default MaxLength. That default is passed on as 0, and any
            // other limit is passed unchanged.
            frmTxt.MaxTextLength = MaxLength == 32767 ? 0 : MaxLength;
            frmTxt.FieldTitle = EditorTitle;
            frmTxt.TextReadOnly = ReadOnly;
            frmTxt.EditedText = Text;
            if (Show(frmTxt, owner) == DialogResult.OK && !ReadOnly)
                TakeOver(frmTxt.EditedText);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (!DesignMode)
            {
                // Formatting runs before the base call, so LostFocus handlers already see the
                // normalised text.
                ApplyInputFormat();
            }

            base.OnLostFocus(e);
        }

        /// <summary>
        /// Wendet IsDate bzw. IsCalculator auf die aktuelle Eingabe an
        /// (wird automatisch beim Verlassen des Felds aufgerufen).
        /// </summary>
        public void ApplyInputFormat()
        {
            // Read-only or blank fields are never rewritten.
            if (ReadOnly || string.IsNullOrWhiteSpace(Text))
            {
                return;
            }

            // IsDate takes precedence over IsCalculator. With neither set, formatted stays null
            // and nothing changes.
            var formatted = IsDate ? ParseDate(Text, DateTime.Today) :
                IsCalculator ? Calculate(Text, DecimalPlaces) : null;

            // Text is assigned only on a real change, which avoids a needless TextChanged.
            if (formatted != null && formatted != Text)
            {
                Text = formatted;
            }
        }

        /// <summary>
        /// Wertet den Eingabetext als mathematischen Ausdruck aus
        /// und rundet auf die Anzahl der Nachkommastellen. Null, wenn nicht auswertbar.
        /// </summary>
        public static string Calculate(string input, int decimalPlaces)
        {
            var expression = input.Trim();
            // Example: "1.234,5*2" becomes "1234,5*2" here and "1234.5*2" below, which evaluates
            // to 2469. A dot without a comma is kept as the decimal point, so "1.5+2" gives 3.5.
            if (expression.Contains(',') && expression.Contains('.'))
            {
                // deutsche Notation: Tausenderpunkt weg, Komma als Dezimaltrenner
                expression = expression.Replace(".", "");
            }
            expression = expression.Replace(',', '.');

            try
            {
                // Any failure, whether parsing, evaluating or converting, lands in the catch and
                // yields null.
                var result = Convert.ToDecimal(new Expression(expression).Evaluate(), CultureInfo.InvariantCulture);
                if (decimalPlaces >= 0)
                {
                    // The 28 cap keeps the value within what Math.Round accepts for decimal. A
                    // negative decimalPlaces skips rounding and uses the "G" format.
                    result = Math.Round(result, Math.Min(decimalPlaces, 28), MidpointRounding.AwayFromZero);
                }

                // Output uses the current culture. For example, "1,5+2" with 2 places gives 3.50,
                // shown with that culture's decimal separator.
                return result.ToString(
                    decimalPlaces >= 0 ? "F" + decimalPlaces.ToString() : "G",
                    CultureInfo.CurrentCulture);
            }
            catch
            {
                // nicht als Rechnung auswertbar -> Eingabe bleibt unveraendert
                return null;
            }
        }

        /// <summary>
        /// Normalisiert eine Eingabe zu TT.MM.JJJJ:
        /// 31122026 / 31.12.26 / 311226 => 31.12.2026, 3112 => 31.12. des aktuellen Jahres, 20 => 20. des aktuellen Monats.
        /// Trennzeichen (. / - ,) sind frei. Null, wenn keine korrigierbare Eingabe vorliegt.
        /// </summary>
        public static string ParseDate(string input, DateTime today)
        {
            var value = input.Trim();
            string day, month = null, year = null;

            // Digit-only input is split by length: 1–2 digits give a day, 3 digits give d + MM
            // ("112" is 1 December), 4 give ddMM, and 6 or 8 give ddMM + year. Lengths 5, 7 and
            // above 8 return null.
            if (Regex.IsMatch(value, @"^\d+$"))
            {
                switch (value.Length)
                {
                    case 1:
                    case 2:
                        day = value;
                        break;
                    case 3:
                        day = value.Substring(0, 1);
                        month = value.Substring(1);
                        break;
                    case 4:
                        day = value.Substring(0, 2);
                        month = value.Substring(2);
                        break;
                    case 6:
                    case 8:
                        day = value.Substring(0, 2);
                        month = value.Substring(2, 2);
                        year = value.Substring(4);
                        break;
                    default:
                        return null;
                }
            }
            else
            {
                // Each run of non-digits acts as one separator, so ".", "/", "-", "," and spaces
                // are interchangeable.
                var parts = Regex.Split(value, @"[^\d]+");
                // Removes the empty tail left by a trailing separator: "31.12." splits into "31",
                // "12", "" and keeps "31", "12". A leading separator leaves an empty first part,
                // which the check below rejects.
                if (parts.Length > 0 && parts[^1] == "")
                {
                    parts = parts[..^1];
                }

                // Limiting each part to 4 digits keeps every int.Parse below within range.
                if (parts.Length < 1 || parts.Length > 3 || parts.Any(p => p.Length == 0 || p.Length > 4))
                {
                    return null;
                }

                day = parts[0];
                if (parts.Length > 1) month = parts[1];
                if (parts.Length > 2) year = parts[2];
            }

            var d = int.Parse(day);
            var m = month == null ? today.Month : int.Parse(month);
            var y = year == null ? today.Year : int.Parse(year);
            // A one- or two-digit year is placed in the 2000s ("5" becomes 2005). A three-digit
            // year is taken as written.
            if (year != null && year.Length <= 2)
            {
                y += 2000; // 26 => 2026
            }

            // The order of these tests matters: DaysInMonth throws for an out-of-range year or
            // month, so those are checked first. Example: "29.2.25" fails because February 2025
            // has 28 days.
            if (y is < 1 or > 9999 || m is < 1 or > 12 || d < 1 || d > DateTime.DaysInMonth(y, m))
            {
                return null;
            }

            return new DateTime(y, m, d).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        private void TakeOver(string text)
        {
            // An unchanged editor result leaves the control untouched.
            if (text == Text)
            {
                return;
            }

            // Giving the box focus means that leaving it later raises LostFocus, which runs
            // ApplyInputFormat on the editor's result too.
            if (!Focused && CanFocus)
            {
                // Text-Aenderung per Code loest kein Leave-Event aus
                Focus();
            }

            Text = text;
        }

        private static DialogResult Show(Form editor, Form owner)
        {
            return owner != null ? editor.ShowDialog(owner) : editor.ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the managed path disposes the cached forms. The fields are nulled so a later
            // ShowEditor would build new ones.
            if (disposing)
            {
                if (frmTxt != null && !frmTxt.IsDisposed)
                {
                    frmTxt.Dispose();
                }

                frmTxt = null;

                if (frmHtml != null && !frmHtml.IsDisposed)
                {
                    frmHtml.Dispose();
                }

                frmHtml = null;

                if (frmXml != null && !frmXml.IsDisposed)
                {
                    frmXml.Dispose();
                }

                frmXml = null;

                if (frmJson != null && !frmJson.IsDisposed)
                {
                    frmJson.Dispose();
                }

                frmJson = null;
            }

            base.Dispose(disposing);
        }
    }
}
