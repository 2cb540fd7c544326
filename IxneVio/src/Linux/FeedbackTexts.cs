using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Enthält die Texte für die Anzeige der Vorschläge oder der Supportanfragen.</summary>
public sealed class FeedbackTexts {

	private static (string Language, FeedbackTexts Texts)? _suggestions;
	private static (string Language, FeedbackTexts Texts)? _support;

	/// <summary>Die Texte für <see cref="FeedbackBoard.Suggestions"/>.</summary>
	public static FeedbackTexts Suggestions => Cached(ref _suggestions, CreateSuggestions);

	/// <summary>Die Texte für <see cref="FeedbackBoard.Support"/>.</summary>
	public static FeedbackTexts Support => Cached(ref _support, CreateSupport);

	private static FeedbackTexts Cached(ref (string Language, FeedbackTexts Texts)? slot, System.Func<FeedbackTexts> create) {
		if (slot?.Language != L.Language) {
			slot = (L.Language, create());
		}
		return slot.Value.Texts;
	}

	private static FeedbackTexts CreateSuggestions() => new FeedbackTexts {
		IsSupport = false,
		Caption = L.T("Verbesserungsvorschläge"),
		SubmitTitle = L.T("Vorschlag senden / Fehler melden"),
		TextLabel = L.T(""),
		EmailHint = L.T("Freiwillig – nur wenn Sie eine Antwort per E-Mail möchten."),
		MineLink = L.T("Meine bisherigen Vorschläge…"),
		MineTitle = L.T("Meine Vorschläge"),
		One = L.T(""),
		Many = L.T("Vorschläge"),
		NewButton = L.T("Neuer Vorschlag…"),
		Your = L.T(""),
		Thanks = L.T("Vielen Dank für Ihren Vorschlag!"),
		SentByMail = L.T("Vielen Dank für Ihren Vorschlag! Er wurde per E-Mail gesendet."),
		Rejected = L.T("Der Vorschlag wurde abgelehnt: "),
		LoadFailed = L.T("Der Vorschlag konnte nicht geladen werden: "),
		ListEmpty = L.T("Noch keine Vorschläge. Mit „Neuer Vorschlag“ reichen Sie einen ein."),
		SubmitInfoFormat = L.T("Was fehlt Ihnen in {0}, was stört Sie, was könnte besser sein? Ihr Vorschlag geht direkt an {1}."),
		NotSentFormat = L.T("Der Vorschlag konnte nicht gesendet werden. Er wurde in die Zwischenablage kopiert – bitte senden Sie ihn an {0}."),
	};

	private static FeedbackTexts CreateSupport() => new FeedbackTexts {
		IsSupport = true,
		Caption = L.T("Supportanfragen"),
		SubmitTitle = L.T("Supportanfrage stellen"),
		TextLabel = L.T("Anfrage"),
		EmailHint = L.T("Empfohlen – an diese Adresse schicken wir auch unsere Antwort."),
		MineLink = L.T("Meine bisherigen Anfragen…"),
		MineTitle = L.T("Meine Supportanfragen"),
		One = L.T("Anfrage"),
		Many = L.T("Anfragen"),
		NewButton = L.T("Neue Anfrage…"),
		Your = L.T("Ihre Anfrage:"),
		Thanks = L.T("Vielen Dank – Ihre Anfrage ist eingegangen. Wir melden uns so bald wie möglich."),
		SentByMail = L.T("Vielen Dank – Ihre Anfrage wurde per E-Mail gesendet."),
		Rejected = L.T("Die Anfrage wurde abgelehnt: "),
		LoadFailed = L.T("Die Anfrage konnte nicht geladen werden: "),
		ListEmpty = L.T("Noch keine Anfragen. Mit „Neue Anfrage“ stellen Sie eine."),
		SubmitInfoFormat = L.T("Beschreiben Sie Ihr Problem mit {0} möglichst genau: Was haben Sie getan, was ist passiert? Bildschirmfotos helfen. Die Anfrage geht direkt an {1}."),
		NotSentFormat = L.T("Die Anfrage konnte nicht gesendet werden. Sie wurde in die Zwischenablage kopiert – bitte senden Sie sie an {0}."),
	};

	/// <summary>Liefert die Texte für die angegebene Tafel.</summary>
	public static FeedbackTexts For(FeedbackBoard board) => board == FeedbackBoard.Support ? Support : Suggestions;

	// ------------------------------------------------------------------------

	/// <summary>Wahr bei den Supportanfragen, sonst bei den Verbesserungsvorschlägen.</summary>
	public bool IsSupport { get; private init; }

	/// <summary>Liefert „X Vorschläge“ bzw. „1 Vorschlag“</summary>
	public string Count(int count) => count == 1 ? $"1 {One}" : $"{count} {Many}";

	/// <summary>Der Titel der beiden Fenster samt der Überschrift.</summary>
	public string Caption { get; private init; } = string.Empty;

	/// <summary>Der Titel des Fensters zum Einreichen eines neuen Vorschlags bzw. einer neuen Supportanfrage.</summary>
	public string SubmitTitle { get; private init; } = string.Empty;

	/// <summary>Die Beschriftung des Textfelds im Formular.</summary>
	public string TextLabel { get; private init; } = string.Empty;

	/// <summary>Der Hinweis zur E-Mail-Adresse im Formular.</summary>
	public string EmailHint { get; private init; } = string.Empty;

	/// <summary>Die Verlinkung zur Anzeige der eigenen Vorschläge.</summary>
	public string MineLink { get; private init; } = string.Empty;

	/// <summary>Der Titel des Fensters mit den eigenen Vorschlägen bzw. Supportanfragen.</summary>
	public string MineTitle { get; private init; } = string.Empty;

	/// <summary>„Vorschlag“ bzw. „Anfrage“</summary>
	public string One { get; private init; } = string.Empty;

	/// <summary>„Vorschläge“ bzw. „Anfragen“</summary>
	public string Many { get; private init; } = string.Empty;

	/// <summary>Die Beschriftung der Schaltfläche für einen neuen Vorschlag bzw. eine neue Supportanfrage.</summary>
	public string NewButton { get; private init; } = string.Empty;

	/// <summary>„Ihr Vorschlag:“ bzw. „Ihre Anfrage:“</summary>
	public string Your { get; private init; } = string.Empty;

	/// <summary>Der Dank nach dem Einreichen.</summary>
	public string Thanks { get; private init; } = string.Empty;

	/// <summary>Der Dank nach dem Einreichen, wenn er per E-Mail erfolgt ist.</summary>
	public string SentByMail { get; private init; } = string.Empty;

	/// <summary>Der Anfang der Meldung, wenn der Server den Vorschlag abgelehnt hat.</summary>
	public string Rejected { get; private init; } = string.Empty;

	/// <summary>Der Anfang der Meldung, wenn die eigenen Vorschläge bzw. Supportanfragen nicht geladen werden konnten.</summary>
	public string LoadFailed { get; private init; } = string.Empty;

	/// <summary>Der Hinweis in der „noch keine“-Zeile der Liste.</summary>
	public string ListEmpty { get; private init; } = string.Empty;

	/// <summary>Der Hinweis unter dem Formular – <c>{0}</c> für Vorschlag/Anfrage, <c>{1}</c> für die Adresse.</summary>
	public string SubmitInfoFormat { get; private init; } = string.Empty;

	/// <summary>Die Meldung, wenn E-Mail nicht genutzt werden konnte – <c>{0}</c> ist die Adresse.</summary>
	public string NotSentFormat { get; private init; } = string.Empty;
}
