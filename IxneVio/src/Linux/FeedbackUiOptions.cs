using Avalonia.Controls;
using WelnoTix.Feedback.Client;
using System;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Enthält die Parameter, welche die Benutzeroberfläche benötigt.</summary>
public sealed class FeedbackUiOptions {

	/// <summary>Der Name des Programms.</summary>
	public string AppName { get; set; } = string.Empty;

	/// <summary>Der Aussteller – wird zu „Ihre Lizenz von &lt;Anbieter&gt;“.</summary>
	public string Vendor { get; set; } = "WelnoTix.at";

	/// <summary>Vorbelegung für das Feld Ihr Name.</summary>
	public string DefaultName { get; set; } = string.Empty;

	/// <summary>Vorbelegung für das Feld E-Mail-Adresse.</summary>
	public string DefaultEmail { get; set; } = string.Empty;

	/// <summary>Wird gesetzt, wenn gerade nicht gesendet werden kann – dann erscheinen die Schaltflächen ausgegraut mit diesem Hinweis als Tooltip, und ein Anklick eröffnet keine Eingabe.</summary>
	public string? SendingDisabledMessage { get; set; }

	/// <summary>Wird gesetzt, wenn die Servermodule derzeit nicht zugänglich sind – dann erklären die Dialoge das beim Einreichen, statt rätselnd einen Fehler zu melden.</summary>
	public string? UnavailableMessage { get; set; }

	/// <summary>Wird aufgerufen, wenn der Eintrag nicht an den Server gesendet, sondern per E-Mail verschickt werden soll. Liefert wahr, wenn geschickt wurde.</summary>
	public Func<Window, FeedbackFallback, Task<bool>>? SubmitFallback { get; set; }

	/// <summary>Wird zum Protokollieren von Fehlern aufgerufen.</summary>
	public Action<string, Exception>? Log { get; set; }

	/// <summary>Sollen Update-Infos per E-Mail angeboten werden?</summary>
	public bool OfferUpdates { get; set; }
}
