/*
 * Shows a card with one address's contact details: an avatar, two tabs of label/value rows and
 * several menus. It raises events for sending mail, opening or adding a contact, changing the
 * salutation and closing, and leaves the handling of each to the host. `ShowInfo` stores the given
 * info in `_info` and rebuilds both row panels. Every click handler reads `_info` at the moment of
 * the click, so each action applies to the most recently shown person.
 */
using Avalonia.Input.Platform;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class PersonCard : UserControl
{
    /// <summary>
    /// Resource key looked up through `Brush` for muted labels and the hint text; if it cannot be
    /// resolved, `Foreground` is set to null.
    /// </summary>
    private const string DcTextMuted = "DcTextMuted";

    public event EventHandler<AddressInfo>? SendMailClicked;

    public event EventHandler<AddressInfo>? ContactClicked;

    public event EventHandler<AddressInfo>? SalutationClicked;

    public event EventHandler? CardClosed;

    /// <summary>
    /// Starts as a default instance, so `_info` is non-null even before the first `ShowInfo`.
    /// </summary>
    private ContactCardInfo _info = new();

    public PersonCard()
    {
        InitializeComponent();

        foreach (var item in new[] { OpenContactItem, AddContactItem,
            CopyAddressItem, CopyNameItem, SalutationItem })
        {
            // The header text from the markup is passed through `L.T`; a header that is not a
            // string is passed as an empty string.
            item.Header = L.T(item.Header as string ?? "");
        }

        CloseButton.Click += (_, _) => CloseCard();
        // `Recipient` picks the display name that goes with the card's address.
        SendMailButton.Click += (_, _) => SendMailClicked?.Invoke(this, Recipient(_info.Address));
        OpenContactItem.Click += (_, _) => RequestContact();
        AddContactItem.Click += (_, _) => RequestContact();
        CopyAddressItem.Click += async (_, _) => await CopyAsync(_info.Address);
        CopyNameItem.Click += async (_, _) => await CopyAsync(_info.Name);
        SalutationItem.Click += (_, _) => SalutationClicked?.Invoke(this, Recipient(_info.Address));
        // Right-click anywhere works, not only on the elusive small ⋯ button.
        NameText.ContextRequested += (_, e) => ShowMoreMenu(e);
        SubtitleText.ContextRequested += (_, e) => ShowMoreMenu(e);
        AvatarPanel.ContextRequested += (_, e) => ShowMoreMenu(e);

        // Escape closes the card.
        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                CloseCard();
            }
        };
    }

    public void ShowInfo(ContactCardInfo info, Color avatarColor)
    {
        _info = info;
        NameText.Text = info.Name;
        SubtitleText.Text = info.Subtitle.Length > 0 ? info.Subtitle
            : info.Name.Equals(info.Address, StringComparison.OrdinalIgnoreCase) ? string.Empty
            : info.Address;
        SubtitleText.IsVisible = SubtitleText.Text.Length > 0;

        AvatarText.Text = info.Initials;
        AvatarCircle.Fill = new SolidColorBrush(avatarColor);
        // When no photo loads, the photo layer is hidden and its fill is cleared.
        var photo = ContactPhoto.Load(info.Photo);
        AvatarPhoto.IsVisible = photo is not null;
        AvatarPhoto.Fill = photo is null ? null : new ImageBrush(photo) { Stretch = Stretch.UniformToFill };

        OpenContactItem.IsVisible = info.Contact is not null;
        AddContactItem.IsVisible = info.Contact is null;
        // Copying the name is offered only when the name differs from the address, ignoring case.
        CopyNameItem.IsVisible = !info.Name.Equals(info.Address, StringComparison.OrdinalIgnoreCase);

        FillRows(OverviewPanel, L.T("Kontaktinformationen"), info.Overview);
        FillRows(DetailsPanel, L.T("Kontaktangaben"), info.Details);

        // With no contact, the overview gets an extra contact link and the details tab gets a
        // hint. The details tab then gets its own link after the hint, because the link on the
        // next line is added in every case.
        if (info.Contact is null)
        {
            OverviewPanel.Children.Add(ContactLink());
            DetailsPanel.Children.Add(new TextBlock
            {
                Text = L.T("Zu dieser Adresse gibt es noch keinen Kontakt im Adressbuch."),
                Margin = new Thickness(0, 6, 0, 2),
                Foreground = Brush(DcTextMuted),
                TextWrapping = TextWrapping.Wrap,
            });
        }

        DetailsPanel.Children.Add(ContactLink());
        // Each new card starts on the first tab.
        Tabs.SelectedIndex = 0;
    }

    /// <summary>
    /// Returns null when there is no current application, the key is missing, or the resource is
    /// not a brush.
    /// </summary>
    private IBrush? Brush(string key) =>
        Application.Current?.TryGetResource(key, null, out var value) == true ? value as IBrush : null;

    private void FillRows(StackPanel panel, string title, IEnumerable<ContactCardRow> rows)
    {
        // Clearing first keeps repeated `ShowInfo` calls from stacking old rows.
        panel.Children.Clear();
        panel.Children.Add(new TextBlock
        {
            Text = title,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 4, 0, 8),
        });

        foreach (var row in rows)
        {
            panel.Children.Add(new TextBlock
            {
                Text = row.Label,
                Margin = new Thickness(0, 4, 0, 0),
                Foreground = Brush(DcTextMuted),
            });

            // Text rows become selectable text. Every other kind becomes a link that `OpenRow`
            // dispatches, and it gets its own `RowMenu`.
            if (row.Kind == ContactCardRowKind.Text)
            {
                panel.Children.Add(new SelectableTextBlock
                {
                    Text = row.Value,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 4),
                });
            }
            else
            {
                var link = new HyperlinkButton
                {
                    Content = new TextBlock { Text = row.Value, TextWrapping = TextWrapping.Wrap },
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 4),
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                };
                link.Click += (_, _) => OpenRow(row);
                link.ContextMenu = RowMenu(row);
                panel.Children.Add(link);
            }
        }
    }

    private HyperlinkButton ContactLink()
    {
        var link = new HyperlinkButton
        {
            Content = _info.Contact is not null ? L.T("Kontakt öffnen") : L.T("Zu Kontakten hinzufügen"),
            Padding = new Thickness(0),
            Margin = new Thickness(0, 10, 0, 4),
        };
        link.Click += (_, _) => RequestContact();
        return link;
    }

    private ContextMenu RowMenu(ContactCardRow row)
    {
        // Example: a 50-character value shows its first 40 characters plus "…" in the menu, but
        // the copy item still copies the full value.
        var preview = row.Value.Length > 40 ? row.Value.Substring(0, 40) + "…" : row.Value;

        var copyItem = new MenuItem { Header = L.T("„{0}“ kopieren", preview) };
        copyItem.Click += async (_, _) => await CopyAsync(row.Value);

        var contactItem = new MenuItem
        {
            Header = _info.Contact is not null ? L.T("Kontakt öffnen") : L.T("Zu Kontakten hinzufügen"),
        };
        contactItem.Click += (_, _) => RequestContact();

        var salutationItem = new MenuItem { Header = L.T("Standardanrede ändern…") };
        salutationItem.Click += (_, _) => SalutationClicked?.Invoke(this, Recipient(_info.Address));

        return new ContextMenu { Items = { copyItem, new Separator(), contactItem, salutationItem } };
    }

    private void ShowMoreMenu(ContextRequestedEventArgs e)
    {
        e.Handled = true;
        // Marking the event handled suppresses any other context menu. The ⋯ flyout always opens
        // anchored to `MoreButton`, whichever element was right-clicked.
        MoreButton.Flyout?.ShowAt(MoreButton);
    }

    private void OpenRow(ContactCardRow row)
    {
        // Text rows never reach here, because they are not links. Any kind not listed does
        // nothing.
        switch (row.Kind)
        {
            case ContactCardRowKind.Email:
                SendMailClicked?.Invoke(this, Recipient(row.Value));
                break;
            case ContactCardRowKind.Phone:
                Shell.Open(ContactCards.TelUri(row.Value));
                break;
            case ContactCardRowKind.Web:
                Shell.Open(ContactCards.WebUri(row.Value));
                break;
        }
    }

    /// <summary>
    /// Uses the address-book name when a contact exists; otherwise it uses the name taken from the
    /// message.
    /// </summary>
    private AddressInfo Recipient(string address) =>
        new(_info.Contact is not null ? _info.Name : _info.MessageName, address);

    /// <summary>
    /// Always passes the message name, whether or not a contact exists.
    /// </summary>
    private void RequestContact() =>
        ContactClicked?.Invoke(this, new AddressInfo(_info.MessageName, _info.Address));

    private async Task CopyAsync(string text)
    {
        // If the card is not attached to a top level, the copy is skipped without error.
        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        if (clipboard is not null)
        {
            await clipboard.SetTextAsync(text);
        }
    }

    private void CloseCard()
    {
        // The card is only hidden, not removed; the host reacts through `CardClosed`.
        IsVisible = false;
        CardClosed?.Invoke(this, EventArgs.Empty);
    }
}
