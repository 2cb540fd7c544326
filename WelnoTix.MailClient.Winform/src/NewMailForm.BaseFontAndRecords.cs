/*
 * Holds the compose form's session-wide ribbon defaults, a greeting lookup entry, the saving of a
 * chosen base font, and the MailBaseFont record that converts between stored user settings,
 * WinForms fonts, JS-measured CSS values and inline CSS. SaveDefaultFontAsync stores the font
 * through the SenderFontSaver delegate when one is set, and otherwise writes it to the user's mail
 * settings on a background thread. In both cases it then applies the font to the message and
 * reports the result in the status label. MailBaseFont factories fill any missing or invalid field
 * from Default.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.WinForm.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;

namespace WelnoTix.MailClient
{
	/// <summary>
	/// E-Mail versenden: von, an, cc, bcc, betreff u. inhalt
	/// </summary>
	public partial class NewMailForm : Form
	{
		/// <summary>Ob die Bearbeiten-Ribbon beim nächsten Öffnen sichtbar ist (sitzungsübergreifend)</summary>
		public static bool DefaultRibbonVisible { get; set; } = true;
		/// <summary>Zuletzt aktiver Ribbon-Reiter (sitzungsübergreifend)</summary>
		public static string DefaultRibbonTab { get; set; } = L.T("Nachricht");

		/// <summary>
		/// Contact and Loading are fixed at construction, while Loaded and Greeting can be set
		/// later to hold the outcome of the Loading task.
		/// </summary>
		private sealed class GreetingEntry
		{
			public GreetingEntry(EmailContact contact, Task<MailGreeting> loading)
			{
				Contact = contact;
				Loading = loading;
			}
			public EmailContact Contact { get; }
			public Task<MailGreeting> Loading { get; }
			public bool Loaded { get; set; }
			public MailGreeting Greeting { get; set; }
		}

		/// <summary>Die gewählte Grundschrift als persönliche Standardschrift für Von merken (Konto).</summary>
		async Task SaveDefaultFontAsync(MailBaseFont font, bool lineSpacingOnly = false)
		{
			// MailDb is read once into a local, so the null check and the background lambda both
			// work on the same instance.
			MailDbContext mailDb = MailDb;
			try
			{
				// Warns and returns only when neither storage path exists; either the delegate or
				// the database alone is enough.
				if (mailDb == null && SenderFontSaver == null) { MessageBox.Show(this, L.T("Vorlagenspeicher oder Von-Konto ist nicht verfügbar."), L.T(""), MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
				// The delegate takes precedence: when it is set, the font is saved for the current
				// From contact and the method returns without touching UserMailSettings.
				// lineSpacingOnly changes only the status wording, not what is saved.
				if (SenderFontSaver != null) { var contact = From; await SenderFontSaver(contact, font); await ApplyBaseFontAsync(font); lblStatus.Text = lineSpacingOnly ? L.T("Standard-Zeilenabstand für {0} gespeichert: {1}", contact.Email, LineHeightStatus(font)) : L.T("Standardschrift für {0} gespeichert: {1}, {2} pt", contact.Email, font.Family, font.SizeText); return; }
				// Read on the UI thread before Task.Run, so the lambda captures a plain string
				// instead of reading the property off-thread.
				string userName = SignatureUserName;
				// GetOrCreate followed by Upsert also works for a user with no settings row yet.
				// Every font field, LineHeight included, is copied, so a line-spacing-only save
				// still rewrites the whole font.
				await Task.Run(() => { UserMailSetting s = mailDb.UserMailSettings.GetOrCreate(userName); s.FontFamily = font.Family; s.FontSize = font.Size; s.FontColor = font.Color; s.FontBold = font.Bold; s.FontItalic = font.Italic; s.FontUnderline = font.Underline; s.FontLineHeight = font.LineHeight; mailDb.UserMailSettings.Upsert(s); });
				// Invalidated only after the write, so later lookups for this user read the new
				// setting; it is skipped when no cache exists.
				TemplateCache?.InvalidateUserSetting(userName);
				await ApplyBaseFontAsync(font); lblStatus.Text = lineSpacingOnly ? L.T("Standard-Zeilenabstand gespeichert: {0}", LineHeightStatus(font)) : L.T("Standardschrift gespeichert: {0}, {1} pt", font.Family, font.SizeText);
			}
			catch (Exception ex) { _logger?.LogWarning(ex, L.T("Standardschrift konnte nicht gespeichert werden")); MessageBox.Show(this, L.T("Die Standardschrift konnte nicht gespeichert werden:{0}{1}", Environment.NewLine, ex.Message), L.T(""), MessageBoxButtons.OK, MessageBoxIcon.Warning); }
		}
	}

	/// <summary>Grundschrift einer Nachricht (entspricht den Signatur-Font-Variablen)</summary>
	public sealed record MailBaseFont(string Family, double Size, string Color, bool Bold, bool Italic, bool Underline)
	{
		/// <summary>Wiederkehrende Standardwerte (Outlook-artig). Eine vorhandene Nutzereinstellung gewinnt.</summary>
		public static readonly MailBaseFont Default = new MailBaseFont("Segoe UI", 11, "#1b1b1b", false, false, false);

		/// <summary>Optionaler Zeilenabstand in CSS. 0 bedeutet Automatik.</summary>
		public double LineHeight { get; init; }

		/// <summary>Auswahl der Outlook-typischen Zeilenabstände.</summary>
		public static readonly double[] LineHeights = new[] { 1.0, 1.15, 1.5, 2.0 };
		/// <summary>
		/// "0.0#" always shows one decimal and at most two, in the current culture: 1 gives "1.0"
		/// and 1.15 gives "1.15".
		/// </summary>
		public static string LineHeightText(double value) => value.ToString("0.0#", System.Globalization.CultureInfo.CurrentCulture);

		/// <summary>Aus einer gespeicherten Nutzereinstellung (fehlende Felder auf die Grundschrift)</summary>
		public static MailBaseFont FromSetting(UserMailSetting? setting)
		    => setting == null
		    ? Default
		    : new MailBaseFont(
		      string.IsNullOrWhiteSpace(setting.FontFamily) ? Default.Family : setting.FontFamily,
		      setting.FontSize > 0 ? setting.FontSize : Default.Size,
		      string.IsNullOrWhiteSpace(setting.FontColor) ? Default.Color : setting.FontColor,
		      setting.FontBold, setting.FontItalic, setting.FontUnderline)
		      {
			      LineHeight = setting.FontLineHeight > 0 ? setting.FontLineHeight : 0
		      };

		/// <summary>Aus der aktuell angezeigten Schrift (auf halbe pt runden)</summary>
		public static MailBaseFont FromFont(Font font, Color color)
		    => new MailBaseFont(font.FontFamily.Name,
		      Math.Round(font.SizeInPoints * 2) / 2,
		      ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.R, color.G, color.B)).ToLowerInvariant(),
		      font.Bold, font.Italic, font.Underline);

		/// <summary>
		/// Aus den per JS gemessenen haeufigsten Font-Werten (fehlende Felder auf die Grundschrift setzen)
		/// </summary>
		internal static MailBaseFont? FromCss(JsonElement f)
		{
			// Text yields an empty string for missing or non-string properties, so the parsing
			// below never sees null. Flag is true only for a JSON true literal, so false, a
			// missing property or the string "true" all give false.
			string Text(string name) => f.TryGetProperty(name, out JsonElement e) && e.ValueKind == JsonValueKind.String ? (e.GetString() ?? string.Empty) : string.Empty;
			bool Flag(string name)   => f.TryGetProperty(name, out JsonElement e) && e.ValueKind == JsonValueKind.True;

			// Erste Schriftart aus dem CSS-Stapel, ohne Anführungszeichen (z. B. "'Segoe UI', Arial" -> Segoe UI)
			string family = Text("family").Split(',')[0].Trim().Trim('"', '\'').Trim();
			// Returns null rather than Default when no family was measured, so callers can tell
			// "nothing found" apart from real values.
			if (family.Length == 0)
			{
				return null;
			}
			// A missing or non-numeric size falls back to Default.Size; zero or negative sizes are
			// replaced at the return.
			double size  = f.TryGetProperty("size", out JsonElement ns) && ns.ValueKind == JsonValueKind.Number ? ns.GetDouble() : Default.Size;
			string color = Default.Color;
			// Takes only the first three integer components of rgb() or rgba() and ignores alpha.
			// For example, "rgb(27, 27, 27)" becomes "#1b1b1b". Hex values or colour names do not
			// match and keep Default.Color.
			var match = Regex.Match(Text("color"), @"rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)");
			if (match.Success)
			{
				color = string.Format(System.Globalization.CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}", int.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), int.Parse(match.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture), int.Parse(match.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture));
			}
			// Keine Zeilenabstand-Messung.
			return new MailBaseFont(family, size <= 0d ? Default.Size : size, color, Flag("bold"), Flag("italic"), Flag("underline"));
		}

		/// <summary>Als Font für das Vorschau-Fenster</summary>
		public Font ToFont()
		{
			FontStyle style = FontStyle.Regular;
			if (Bold)
				style |= FontStyle.Bold;
			if (Italic)
				style |= FontStyle.Italic;
			if (Underline)
				style |= FontStyle.Underline;
			// GraphicsUnit.Point keeps this preview size consistent with the pt unit written by
			// Css.
			return new Font(Family, (float)Size, style, GraphicsUnit.Point);
		}

		/// <summary>Als Vordergrundfarbe für das Vorschau-Fenster</summary>
		public Color ToColor()
		{
			// A colour string that FromHtml rejects falls back to the default colour instead of
			// throwing into the preview.
			try { return ColorTranslator.FromHtml(Color); }
			catch (Exception) { return ColorTranslator.FromHtml(Default.Color); }
		}

		/// <summary>Punktgröße als Text (eine Nachkommastelle, z.B. "10,5")</summary>
		public string SizeText => Size.ToString("0.#", System.Globalization.CultureInfo.CurrentCulture);

		/// <summary>Grundschrift als CSS-Deklarationen (Inline-Style)</summary>
		public string Css
		{
			get
			{
				// Quotes are stripped so the family can be wrapped in single quotes without
				// breaking the declaration or an enclosing style attribute.
				string family = Family.Replace("'", string.Empty).Replace("\"", string.Empty);
				// Invariant culture keeps the decimal point, so 10.5 becomes "10.5pt" even under a
				// comma culture. Default yields "font-family:'Segoe
				// UI',Arial,sans-serif;font-size:11pt;color:#1b1b1b".
				string css    = $"font-family:'{family}',Arial,sans-serif;" +
					$"font-size:{Size.ToString(System.Globalization.CultureInfo.InvariantCulture)}pt;" +
					$"color:{Color}";
				// Each optional declaration carries its own leading semicolon, because the base
				// string ends without one.
				if (Bold)
					css += ";font-weight:bold";
				if (Italic)
					css += ";font-style:italic";
				if (Underline)
					css += ";text-decoration:underline";
				// A LineHeight of 0 means automatic and emits nothing; otherwise it is written as
				// a unitless multiplier such as "line-height:1.15".
				if (LineHeight > 0)
					css += ";line-height:" + LineHeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
				return css;
			}
		}
	}


	/// <summary>Liste anzeigbarer Nachrichtenvorlagen</summary>
	public record MailTemplateInfo(string Id, string Description, EmailContact? From = null);
	/// <summary>Fertige Signatur (Name und HTML)</summary>
	public record MailSignature(string Name, string Html);
	/// <summary>Textbaustein für den Nachrichtentext</summary>
	public record MailSnippet(string Name, string Html);
}
