using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>Externer Befehl (Programm oder Adresse), der auf Mails angewendet wird.</summary>
public class ExternalCommand
{
    public string Id { get; set; } = StoreItem.NewId();

    public string Name { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;

    public ExternalCommandKind Kind { get; set; }

    /// <summary>Programm bzw. Adresse, mit Platzhaltern.</summary>
    public string Target { get; set; } = string.Empty;

    public string Arguments { get; set; } = string.Empty;

    public ExternalCommandScope Scope { get; set; }

    /// <summary>Als Schaltfläche in der Leiste zeigen.</summary>
    public bool ShowButton { get; set; }

    /// <summary>Der vom Benutzer freigegebene <see cref="Fingerprint"/>.</summary>
    public string ApprovedFingerprint { get; set; } = string.Empty;

    /// <summary>Prüfsumme über Art, Ziel und Argumente: jede Änderung daran verlangt eine neue Freigabe.</summary>
    [JsonIgnore, BsonIgnore]
    public string Fingerprint => Convert.ToHexString(SHA256.HashData(
        Encoding.UTF8.GetBytes((int)Kind + "\n" + Target + "\n" + Arguments)));

    [JsonIgnore, BsonIgnore]
    public bool IsApproved => ApprovedFingerprint.Length > 0 && ApprovedFingerprint == Fingerprint;

    public ExternalCommand Clone() => JsonSerializer.Deserialize<ExternalCommand>(JsonSerializer.Serialize(this))!;

    public override string ToString() => Name;
}
