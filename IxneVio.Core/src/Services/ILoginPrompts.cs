using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// UI-agnostic prompts the sync engine needs — the UI layer supplies the
/// dialogs.
/// </summary>
public interface ILoginPrompts
{
    /// <summary>Asks a yes/no question.</summary>
    Task<bool> ConfirmAsync(string title, string message);

    /// <summary>Shows a warning.</summary>
    Task WarnAsync(string title, string message);

    /// <summary>
    /// Asks for the account's password, null when canceled. A non-empty
    /// <paramref name="reason" /> tells the reason before typing.
    /// </summary>
    Task<string?> AskPasswordAsync(MailAccount account, string reason);

    /// <summary>The first-login notice for an admin-consent Microsoft 365 connection.</summary>
    Task ShowAdminConsentAsync(MailAccount account);

    /// <summary>The window backing the prompts — parents the interactive Microsoft sign-in.</summary>
    object? LoginParent { get; }

    /// <summary>Opens an authentication URL in the system browser.</summary>
    void OpenBrowser(string url);
}
