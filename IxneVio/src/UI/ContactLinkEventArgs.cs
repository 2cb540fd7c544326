/*
 * Event data for a link clicked in a contact view: whether it is an e-mail or web link, the value
 * to open, and a name.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

public class ContactLinkEventArgs(ContactLinkKind kind, string value, string name) : EventArgs
{
    public ContactLinkKind Kind { get; } = kind;

    public string Value { get; } = value;

    public string Name { get; } = name;
}

/// <summary>Was ein Verweis der Kontaktansicht öffnet.</summary>
public enum ContactLinkKind
{
    Email,
    Web
}

public delegate void ContactLinkEventHandler(object? sender, ContactLinkEventArgs e);
