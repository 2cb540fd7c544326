/*
 * Wraps one ContactItem for binding in the card, table and people views. The constructor decodes
 * the photo and picks the category dots once; every other value is an expression-bodied property,
 * recomputed from the contact on each read. Group contacts get empty strings or group-specific
 * texts, and the Has flags are true only when the matching string is non-empty, so views can hide
 * empty rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

using WelnoTix.MailClient.IxneVio.Linux.Views;

namespace WelnoTix.MailClient.IxneVio.Linux.ViewModels;

/// <summary>
/// Darstellung eines Kontakts in den Ansichten "Karte" (Avatar, Foto, Telefon, Job),
/// "Tabelle" (volle E-Mail, Firma, Telefone) und "Personen" (zusätzlich Kategorien).
/// </summary>
public sealed class ContactEntry
{
    public ContactEntry(ContactItem contact, IReadOnlyList<CategoryItem>? categories = null)
    {
        Contact = contact;
        Photo = ContactPhoto.Load(contact.Photo);
        // Dots are built only when a category list was passed and the contact has categories, and
        // at most the first three brushes are kept; otherwise the list is empty.
        CategoryBrushes = categories != null && contact.Categories.Count > 0
            ? CategoryMenu.Dots(contact.Categories, categories).Take(3).ToList()
            : new List<IBrush>();
    }

    public ContactItem Contact { get; }
    public string FileAs => Contact.FileAs;

    /// <summary>
    /// For a non-group, joins the first two non-blank values of company, primary email and main
    /// phone; for example, an empty company, "a@b" and "123" give "a@b · 123".
    /// </summary>
    public string Line2 => Contact.IsGroup
        ? L.T("Gruppe, {0} Mitglieder", Contact.Members.Count)
        : string.Join(" · ", new[] { Contact.Company, Contact.PrimaryEmail, ContactRules.MainPhone(Contact) }
            .Where(s => !string.IsNullOrWhiteSpace(s)).Take(2));

    public string Initials => ContactRules.Initials(Contact);
    /// <summary>
    /// Creates a new brush on each read, with the color taken from Colors2.ForName for FileAs.
    /// </summary>
    public IBrush AvatarBrush => new SolidColorBrush(Colors2.ForName(Contact.FileAs));
    public Bitmap? Photo { get; }
    public bool HasPhoto => Photo != null;
    public bool IsGroup => Contact.IsGroup;
    public List<IBrush> CategoryBrushes { get; }

    /// <summary>Karte: Gruppenzeile.</summary>
    public string GroupLine => Contact.Members.Count == 1
        ? L.T("Kontaktgruppe · 1 Mitglied")
        : L.T("Kontaktgruppe · {0} Mitglieder", Contact.Members.Count);

    /// <summary>
    /// Lists only the first six member names and adds no marker when there are more.
    /// </summary>
    public string MemberNames =>
        string.Join(", ", Contact.Members.Take(6).Select(m => m.Display));

    /// <summary>
    /// Groups get an empty string, so HasJobCompany is false for them; otherwise the non-blank
    /// values of job title and company are joined with " · ".
    /// </summary>
    public string JobCompany => Contact.IsGroup ? "" :
        string.Join(" · ", new[] { Contact.JobTitle, Contact.Company }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
    public bool HasJobCompany => JobCompany.Length > 0;
    public string Email => Contact.IsGroup ? "" : Contact.PrimaryEmail;
    public bool HasEmail => Email.Length > 0;
    public string Phone => Contact.IsGroup ? "" : ContactRules.MainPhone(Contact);
    public bool HasPhone => Phone.Length > 0;

    /// <summary>Tabelle: Firma als eigene Spalte.</summary>
    public string Company => Contact.Company;
    /// <summary>Tabelle: volle E-Mail-Adresse (statt gekürztem Zeilen-Teiltext).</summary>
    public string EmailColumn => Contact.IsGroup
        ? L.T("(Gruppe, {0} Mitglieder)", Contact.Members.Count)
        : Contact.PrimaryEmail;
    public string BusinessPhone => Contact.BusinessPhone;
    public string MobilePhone => Contact.MobilePhone;

    /// <summary>Personenansicht: Kategorien kommagetrennt.</summary>
    public string CategoriesText => string.Join(", ", Contact.Categories);
}
