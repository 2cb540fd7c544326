using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>Kontakt oder Kontaktgruppe (Verteilerliste) eines Adressbuchs.</summary>
public class ContactItem : StoreItem, IFolderItem
{
    public string AccountId { get; set; } = string.Empty;
    public string FolderId { get; set; } = string.Empty;

    public string? RemoteId { get; set; }

    /// <summary>Änderungskennung des Servers (ETag, ChangeKey).</summary>
    public string RemoteChangeKey { get; set; } = string.Empty;

    /// <summary>Kontaktgruppe: die Adressen stehen in <see cref="Members"/>.</summary>
    public bool IsGroup { get; set; }

    /// <summary>Mitglieder einer Kontaktgruppe.</summary>
    public List<AddressInfo> Members { get; set; } = new();

    /// <summary>Ablegen unter (Sortier- und Anzeigename).</summary>
    public string FileAs { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    /// <summary>Anrede bzw. Titel vor dem Namen.</summary>
    public string Title { get; set; } = string.Empty;

    public string GivenName { get; set; } = string.Empty;

    public string MiddleName { get; set; } = string.Empty;

    public string Surname { get; set; } = string.Empty;

    public string Suffix { get; set; } = string.Empty;

    public string Nickname { get; set; } = string.Empty;

    public string Company { get; set; } = string.Empty;

    public string Department { get; set; } = string.Empty;

    public string JobTitle { get; set; } = string.Empty;

    /// <summary>E‑Mail-Adressen; die erste ist die bevorzugte.</summary>
    public List<string> Emails { get; set; } = new();

    public string BusinessPhone { get; set; } = string.Empty;

    public string MobilePhone { get; set; } = string.Empty;

    public string HomePhone { get; set; } = string.Empty;

    public string BusinessFax { get; set; } = string.Empty;

    public PostalAddress BusinessAddress { get; set; } = new();

    public PostalAddress HomeAddress { get; set; } = new();

    public string WebPage { get; set; } = string.Empty;

    /// <summary>Geburtstag als Datum (UTC-Mitternacht).</summary>
    public DateTime? Birthday { get; set; }

    /// <summary>Kontaktfoto (JPEG/PNG), null = keines.</summary>
    public byte[]? Photo { get; set; }

    public string Notes { get; set; } = string.Empty;

    public List<string> Categories { get; set; } = new();

    /// <summary>Die bevorzugte E‑Mail-Adresse; leer, wenn keine hinterlegt ist.</summary>
    [JsonIgnore, BsonIgnore]
    public string PrimaryEmail => Emails.FirstOrDefault(e => !string.IsNullOrWhiteSpace(e)) ?? string.Empty;
}
