namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// A signature, as the foreign clients keep it.
/// </summary>
/// <param name="Item">The signature itself, with its body and attachments.</param>
/// <param name="DefaultFor">Who it is the default for - "new mail", "replies
/// and forwards" or both, as the client phrases it, for reporting; empty when
/// it is not anyone's default.</param>
public sealed record ForeignSignature(ForeignTextItem Item, string DefaultFor);
