using WelnoTix.Feedback.Client;
using System.Collections.Generic;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Enthält die Angaben, wenn er oder sie nicht an den Server gesendet,
/// sondern per E-Mail verschickt und ausgewertet wird.</summary>
/// <param name="Name">Der Name des Absenders bzw. der Absenderin.</param>
/// <param name="Email">Die E-Mail-Adresse – maßgeblich und überprüft, wenn Nachrichten empfangen werden.</param>
/// <param name="Text">Der Text des Eintrags bzw. der Anfrage.</param>
/// <param name="Images">Die angehängten Bilder als Rohbytes – als Anhang statt als eingebettetes Bild.</param>
/// <param name="Context">Die technischen Angaben.</param>
public sealed record FeedbackFallback(
	string Name,
	string Email,
	string Text,
	IReadOnlyList<FeedbackAttachment> Images,
	string Context = "");
