using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace WelnoTix.MongoDbFramework
{
    /// <summary>
    /// Einzelnes Feld eines geänderten Dokuments (Update / Replace / Delete).
    /// Alt = Wert vor Änderung. Neu = Wert nach Änderung (bei Update).
    /// </summary>
    public class ChangeLogField
    {
        public string Feld { get; set; } = string.Empty;   // Feldname, z.B. "Name", "Costs.0.Amount"
        public string Alt  { get; set; } = string.Empty;   // Wert vorher (erst bei Update relevant)
        public string Neu  { get; set; } = string.Empty;   // Wert nachher / entfernt / ersetzt
    }

    /// <summary>
    /// Eintrag im "ChangeLog"-Collection.
    /// Nutzung: Zeitpunkt = wann · Benutzer = wer · Arbeitsplatz = von welchem Arbeitsplatz
    ///          EntityId = welcher Datensatz · Aktion = was · FelderText = welche Felder
    ///          Felder[].Alt = vorher · Felder[].Neu = nachher
    /// </summary>
    [BsonIgnoreExtraElements] // damit ältere DB-Einträge ohne Felder-Property nicht crashen
    public class ChangeLogEntry
    {
        public const string CollectionName = "ChangeLog";
        public const int MaxWertLaenge = 2000;

        [BsonId]
        public ObjectId Id { get; set; }

        public string    Collection  { get; set; } = string.Empty; // CollectionName des Parents
        /// <summary>
        /// BsonValue lets one entry type hold int, long, string or ObjectId ids; null is stored as
        /// BsonNull so the field is never missing.
        /// </summary>
        public BsonValue EntityId    { get; set; } = BsonNull.Value; // _id des Parents (object für alle Typen)
        /// <summary>
        /// DateTime.Now is local time; without a local-time convention the driver stores it as UTC
        /// and reads it back as UTC.
        /// </summary>
        public DateTime  Zeitpunkt   { get; set; } = DateTime.Now;  // Lokale Systemzeit
        public string    Benutzer    { get; set; } = string.Empty; // Environment.UserName (plattformübergreifend)
        public string    Arbeitsplatz{ get; set; } = string.Empty; // Environment.MachineName
        public ChangeLogAction Aktion { get; set; } = ChangeLogAction.Update;

        /// <summary>Liste der geänderten Felder; Alt/Neu je nach Action relevant.</summary>
        public List<ChangeLogField> Felder { get; set; } = new List<ChangeLogField>();

        /// <summary>Komma-getrennte Kurzansicht der geänderten Feldnamen (nur im Code, nicht persistent).</summary>
        [BsonIgnore]
        public string FelderText => string.Join(", ", Felder.Select(f => f.Feld));

        /// <summary>
        /// Erzeugt einen neuen Log-Eintrag mit Benutzer, Arbeitsplatz und aktuellem Zeitpunkt.
        /// </summary>
        public static ChangeLogEntry Erzeuge(
            string    collection,
            BsonValue entityId,
            ChangeLogAction aktion,
            List<ChangeLogField> felder = null)
        {
            // Null collection, id or field list are replaced so a saved entry never has null
            // members.
            return new ChangeLogEntry
            {
                Id           = ObjectId.GenerateNewId(),
                Collection   = collection ?? string.Empty,
                EntityId     = entityId   ?? BsonNull.Value,
                Zeitpunkt    = DateTime.Now,
                Benutzer     = SicherenWertHolen(() => System.Environment.UserName),
                Arbeitsplatz = SicherenWertHolen(() => System.Environment.MachineName),
                Aktion       = aktion,
                Felder       = felder ?? new List<ChangeLogField>()
            };
        }

        /// <summary>
        /// Kürzt den Text auf MaxWertLaenge (2.000) Zeichen und hängt " ... (gekürzt)" an.
        /// </summary>
        public static string WertKuerzen(string wert)
        {
            // Null becomes an empty string; exactly 2000 characters are kept unchanged, 2001
            // become the first 2000 plus the suffix, so results can exceed MaxWertLaenge by the
            // suffix length.
            if (string.IsNullOrEmpty(wert) || wert.Length <= MaxWertLaenge)
                return wert ?? string.Empty;
            return wert.Substring(0, MaxWertLaenge) + " ... (gekürzt)";
        }

        private static string SicherenWertHolen(Func<string> f)
        {
            // Reading user or machine name can throw on some platforms; failure yields an empty
            // string so logging never aborts the write.
            try { return f() ?? string.Empty; }
            catch { return string.Empty; }
        }
    }
}
