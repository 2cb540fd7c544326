/*
 * Builds the compose window's sender, signature, font and line-spacing controls. Signature menu
 * entries replace the message signature, and the manage entry reloads signatures, the chooser and
 * sending accounts after its dialog closes. Font changes go through ApplyBaseFontAsync, which
 * styles the editor and refills the font and size boxes. Edit and line-spacing choices are then
 * stored for the sender's account via SaveDefaultFontAsync.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Schreibfenster des Linux-Clients.
/// </summary>
public partial class ComposeWindow : Window
{
    /// <summary>
    /// Runs the given save on the thread pool and reports success or the exception message in the
    /// status bar, so a failure never propagates to the caller.
    /// </summary>
    private async Task ChangeSenderChoiceAsync(Func<Task> change)
    {
        try
        {
            await Task.Run(change);
            StatusText.Text = L.T("Standardabsender gespeichert.");
        }
        catch (Exception error)
        {
            StatusText.Text = L.T("Der Absender konnte nicht gespeichert werden:") + " " + error.Message;
        }
    }

    private void ShowSignatureMenu(Control anchor)
    {
        var menu = new MenuFlyout();
        // Signatures are sorted by name ignoring case in the current culture; each entry keeps
        // only its name and HTML for the click handler.
        var choices = _signatures.OrderBy(signature => signature.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(signature => (signature.Name, Html: signature.Html))
            .ToList();
        // The account's default signature is added at the top only when it is not blank and no
        // stored signature has identical HTML, so it never appears twice.
        if (!string.IsNullOrWhiteSpace(_defaultSignatureHtml)
            && choices.All(entry => entry.Html != _defaultSignatureHtml))
            choices.Insert(0, (L.T("Standardsignatur"), _defaultSignatureHtml));

        // With no choices a disabled placeholder is shown, but the separator and manage entry
        // below are still added.
        if (choices.Count == 0)
            menu.Items.Add(new MenuItem { Header = L.T("Keine Signatur hinterlegt"), IsEnabled = false });

        foreach (var (name, html) in choices)
        {
            var item = new MenuItem { Header = name };
            item.Click += async (_, _) =>
            {
                _signatureChosen = true;
                await ReplaceSignatureAsync(html);
            };
            menu.Items.Add(item);
        }

        menu.Items.Add(new Separator());
        var manage = new MenuItem { Header = L.T("Signaturen verwalten...") };
        // After the dialog closes, signatures are reloaded first because the new chooser is built
        // from that list; accounts are refreshed too.
        manage.Click += async (_, _) =>
        {
            await new SignaturesWindow(Session).ShowDialog(this);
            _signatures = await Session.Items.GetSignaturesAsync();
            _chooser = new SignatureChooser(Session, _signatures);
            _accounts = await Session.Accounts.GetSendingAccountsAsync();
        };
        menu.Items.Add(manage);

        menu.ShowAt(anchor);
    }

    /// <summary>Baut die Schriftleiste neu auf: den Basiswert sowie den Vorrat aus ComposeFormatting.Fonts/FontSizes.</summary>
    private async Task ApplyBaseFontAsync(ComposeBaseFont font)
    {
        _baseFont = font;
        await Editor.SetBaseStyleAsync(font.Css);

        // The flag is true only while the box sources and selections are being replaced and is
        // reset once both boxes are filled.
        _updatingFont = true;
        var fonts = ComposeFormatting.Fonts.ToList();
        // A family or size missing from the preset lists is appended at the end so it can still be
        // selected.
        if (!fonts.Contains(font.Family)) fonts.Add(font.Family);
        FontBox.ItemsSource = fonts;
        FontBox.SelectedItem = font.Family;

        // Sizes use the "0.#" format, so 11 becomes "11" and 10.5 becomes "10,5" under a German
        // culture, matching SizeText strings.
        var sizes = ComposeFormatting.FontSizes.Select(size => size.ToString("0.#", CultureInfo.CurrentCulture)).ToList();
        if (!sizes.Contains(font.SizeText)) sizes.Add(font.SizeText);
        SizeBox.ItemsSource = sizes;
        SizeBox.SelectedItem = font.SizeText;
        _updatingFont = false;
    }

    private async Task ApplySenderFontAsync()
    {
        // Skips work before the window is ready, without a sender, or when the address matches the
        // last one ignoring case ("A@x" equals "a@x"). The account font is used when present,
        // otherwise the default.
        if (!_ready || From is not { } sender
            || string.Equals(sender.Address, _fontSender, StringComparison.OrdinalIgnoreCase)) return;
        _fontSender = sender.Address;
        await ApplyBaseFontAsync(ComposeBaseFont.From(FromAccount?.ComposeFont) ?? ComposeBaseFont.Default);
    }

    private async Task EditDefaultFontAsync()
    {
        var font = await new FontWindow(_baseFont).ShowDialog<ComposeBaseFont?>(this);
        // A null dialog result means the user cancelled, so nothing is applied or saved.
        if (font == null) return;
        await ApplyBaseFontAsync(font);
        await SaveDefaultFontAsync(font);
    }

    private async Task SaveDefaultFontAsync(ComposeBaseFont font, bool lineSpacingOnly = false)
    {
        if (FromAccount is not { } account)
        {
            // Without an account the font stays applied to the editor but is not stored.
            StatusText.Text = L.T("Zu diesem Absender gibt es kein Konto; die Schrift gilt nur für diese Nachricht.");
            return;
        }
        try
        {
            await ComposeFormatting.SaveAccountFontAsync(Session, account, font);
            var sender = From?.Address ?? account.DisplayName;
            // Line-spacing saves report the spacing, with 0 shown as "Ohne Angabe"; other saves
            // report family and size.
            StatusText.Text = lineSpacingOnly
                ? L.T("Standard-Zeilenabstand für {0} gespeichert: {1}", sender,
                    font.LineHeight > 0 ? ComposeBaseFont.LineHeightText(font.LineHeight) : L.T("Ohne Angabe"))
                : L.T("Standardschrift für {0} gespeichert: {1}, {2} pt", sender, font.Family, font.SizeText);
        }
        catch (Exception error)
        {
            await Dialogs.ErrorAsync(this, L.T(""), error);
        }
    }

    private void ShowLineSpacingMenu(Control anchor)
    {
        var menu = new MenuFlyout();

        // Gängige Abstände sowie "wie der übrige Text".
        foreach (var lineHeight in ComposeBaseFont.LineHeights)
        {
            var item = new MenuItem { Header = ComposeBaseFont.LineHeightText(lineHeight) };
            // These entries change only the current message; 0 passed by "Wie der übrige Text"
            // sets no explicit spacing.
            item.Click += async (_, _) => await Editor.SetLineHeightAsync(lineHeight);
            menu.Items.Add(item);
        }
        var normal = new MenuItem { Header = L.T("Wie der übrige Text") };
        normal.Click += async (_, _) => await Editor.SetLineHeightAsync(0);
        menu.Items.Add(normal);

        menu.Items.Add(new Separator());
        var defaults = new MenuItem { Header = L.T("Standard für neue Nachrichten") };
        // 0.0 is prepended so "Ohne Angabe" is a default choice; the radio check uses a 0.001
        // tolerance against the stored double.
        foreach (var lineHeight in new[] { 0.0 }.Concat(ComposeBaseFont.LineHeights))
        {
            var item = new MenuItem
            {
                Header = lineHeight == 0 ? L.T("Ohne Angabe") : ComposeBaseFont.LineHeightText(lineHeight),
                ToggleType = MenuItemToggleType.Radio,
                IsChecked = Math.Abs(_baseFont.LineHeight - lineHeight) < 0.001,
            };
            item.Click += async (_, _) =>
            {
                // The with-expression copies the base font with only the spacing changed, which is
                // applied and then saved as the account default.
                var font = _baseFont with { LineHeight = lineHeight };
                await ApplyBaseFontAsync(font);
                await SaveDefaultFontAsync(font, lineSpacingOnly: true);
            };
            defaults.Items.Add(item);
        }
        menu.Items.Add(defaults);
        menu.ShowAt(anchor);
    }

    /// <summary>Alle Reiter in Tabulator-Reihenfolge; Index 0 bleibt frei.</summary>
    private StackPanel[] Tabs => new[] { null!, TabMessage, TabInsert, TabOptions, TabFormat, TabReview, TabHelp };
}
