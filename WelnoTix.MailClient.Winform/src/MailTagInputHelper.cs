/*
 * Immutable records for citation menu entries with HTML, and for greeting text.
 */
namespace WelnoTix.MailClient;

public record MailCitationSuggestion(string MenuText, string Html, string? ToolTip = null);

public record MailGreeting(string Text, bool IsSuggestion, string? Hint = null);
