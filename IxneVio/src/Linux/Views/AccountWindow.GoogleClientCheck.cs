using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Form for adding and editing a mail account.
/// </summary>
public partial class AccountWindow : Window
{
    /// <summary>One named value for a dropdown.</summary>
    private sealed record Entry<T>(string Text, T Value)
    {
        /// <summary>
        /// Dropdowns show ToString, so this makes them list Text rather than the record's default
        /// form.
        /// </summary>
        public override string ToString() => Text;
    }

    /// <summary>
    /// Checks the own Google OAuth client fields before leaving the OAuth dialogue:
    /// a Client ID in the shape Google issues, and a client secret entered or already
    /// stored for that Client ID.
    /// </summary>
    private async Task<bool> ValidateGoogleClientAsync()
    {
        var clientId = Text(GoogleClientIdBox);
        // An empty Client ID means no own client is used, so neither its shape nor a secret is
        // checked.
        if (clientId.Length == 0)
        {
            return true;
        }

        // The suffix check ignores case, so an ID typed in capitals passes.
        if (!clientId.EndsWith(".apps.googleusercontent.com", StringComparison.OrdinalIgnoreCase))
        {
            await WarnAsync(
                L.T("Die Client-Id eines Google-OAuth-Clients endet auf „.apps.googleusercontent.com“."),
                GoogleClientIdBox);
            return false;
        }

        // The stored secret counts only while the entered Client ID still equals the saved one, so
        // changing the ID demands a new secret. With no account yet, the comparison on null is
        // false.
        var isStored = clientId == (_account?.GoogleClientId ?? string.Empty)
                       && _account?.GoogleProtectedClientSecret.Length > 0;
        if (Text(GoogleSecretBox).Length == 0 && !isStored)
        {
            await WarnAsync(L.T("Bitte den Clientschlüssel zur Client-Id eintragen."), GoogleSecretBox);
            return false;
        }

        return true;
    }
}

/// <summary>One row of the setup assistant's list: the entry plus how it reads.</summary>
public sealed class SetupChoiceRow
{
    /// <summary>The selectable entry this row represents.</summary>
    public SetupChoice Choice { get; init; } = new();
    /// <summary>The row text.</summary>
    public string Title { get; init; } = "";
    /// <summary>The secondary line.</summary>
    public string Detail { get; init; } = "";
    /// <summary>The text weight.</summary>
    public FontWeight Weight { get; init; } = FontWeight.Normal;
    /// <summary>The text colour.</summary>
    public IBrush Brush { get; init; } = AppTheme.Brush("Text");
}
