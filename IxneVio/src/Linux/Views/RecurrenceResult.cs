namespace WelnoTix.MailClient.IxneVio.Linux.Views;

using Model;

/// <summary>
/// Ergebnis des Wiederholungs-Dialogs: das konfigurierte Muster.
/// </summary>
/// <param name="Pattern">Das vom Benutzer konfigurierte Wiederholungsmuster</param>
public sealed record RecurrenceResult(RecurrencePattern Pattern);
