namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Ein Kommando mit Tastenkürzel: stabile Id, Bereich, Titel für die Oberfläche und das
/// Standardkürzel in der kanonischen Textform.
/// </summary>
public sealed record ShortcutCommand(string Id, ShortcutScope Scope, string Title, string DefaultChord);
