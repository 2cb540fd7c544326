using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// A folder Outlook has under Favorites: the folder itself and, when it is
/// one of the special ones (Inbox, Sent, Trash ...), which of ours that is.
/// </summary>
/// <param name="Path">The folder's path, as Outlook shows it.</param>
/// <param name="Special">The special folder it duplicates, for matching it
/// to one of our accounts' stores.</param>
public sealed record OutlookFavorite(string Path, SpecialFolder Special);
