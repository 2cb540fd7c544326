/*
 * Stores per-user string settings in a MongoDB collection, one document per combination of
 * application, user, form and control, each holding a Values dictionary of key/value pairs.
 * Database must be assigned from outside before use. Until then Get returns null, while Set and
 * Remove throw InvalidOperationException. Set upserts one dictionary entry, and Remove unsets one
 * entry without creating a document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MongoDB.Driver;

namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// Persistiert beliebige Einstellungen pro Benutzer in einer MongoDB.
    /// Schluessel ist die Kombination aus Application + User + Form + Control
    /// ("welches Steuerelement auf welcher Form" der betreffenden Applikation).
    /// </summary>
    public class UserSetting
    {
        /// <summary>
        /// Built by BuildId. For example, application "App", user "u1", form "Main" and control
        /// "Window" give "App|u1|Main|Window".
        /// </summary>
        public string Id { get; set; } = "";                                     // "{Application}|{User}|{Form}|{Control}"
        public string Application { get; set; } = "";                             // z.B. "EasyFinance"
        public string User { get; set; } = "";
        public string Form { get; set; } = "";
        public string Control { get; set; } = "";
        /// <summary>
        /// Updates address each entry through the field path "Values.{key}", so a key is a field
        /// name inside this dictionary.
        /// </summary>
        public Dictionary<string, string> Values { get; set; } = new();          // key -> value
    }

    public static class UserSettingsStore
    {
        public const string CollectionName = "UserSettings";

        /// <summary>
        /// Name der laufenden Applikation (gleichzeitig Speicher-Applikation in der Datenbank).
        /// Standard: Entry-Assembly-Name (Dateiname ohne Endung).
        /// </summary>
        public static string ApplicationName { get; set; } =
            Assembly.GetEntryAssembly()?.GetName().Name ?? "Application";

        // die Datenbank muss von aussen konfiguriert werden (z.B. in Program.Main der Applikation)
        public static IMongoDatabase? Database { get; set; } = null;

        /// <summary>
        /// Defaults to the operating-system login name. Changing it switches which documents Get,
        /// Set and Remove use.
        /// </summary>
        public static string UserName { get; set; } = Environment.UserName;

        /// <summary>
        /// WindowBoundsStore checks this so it can skip all storage work when no database is set.
        /// </summary>
        public static bool IsConfigured => Database != null;

        /// <summary>
        /// The four parts are joined with '|' as given, with no escaping.
        /// </summary>
        public static string BuildId(string application, string user, string form, string control) =>
            $"{application}|{user}|{form}|{control}";

        public static string? Get(string form, string control, string key)
        {
            // An unconfigured store reads the same as a missing setting.
            if (Database == null)
                return null;

            string id = BuildId(ApplicationName, UserName, form, control);
            var setting = Database.GetCollection<UserSetting>(CollectionName).Find(x => x.Id == id).FirstOrDefault();

            // Null when no document matches the Id or the document lacks the key.
            return setting != null && setting.Values.TryGetValue(key, out var value)
                ? value
                : null;
        }

        public static void Set(string form, string control, string key, string value)
        {
            if (Database == null)
                throw new InvalidOperationException("UserSettingsStore.Database ist nicht gesetzt.");

            // '.' would split the key into a nested field path and a leading '$' marks an
            // operator, so both are rejected before any update is built. A null key throws here
            // too.
            if (key.Contains('.') || key.StartsWith('$'))
                throw new ArgumentException("Der Schluessel darf weder '.' enthalten noch mit '$' beginnen.", "key");

            string id = BuildId(ApplicationName, UserName, form, control);
            // SetOnInsert fields are written only when the upsert creates the document, while the
            // Values entry is set on every call. For example, key "Bounds" sets the field
            // "Values.Bounds".
            var update = Builders<UserSetting>.Update
                .SetOnInsert(x => x.Application, ApplicationName)
                .SetOnInsert(x => x.User, UserName)
                .SetOnInsert(x => x.Form, form)
                .SetOnInsert(x => x.Control, control)
                .Set($"{nameof(UserSetting.Values)}.{key}", value);

            // With IsUpsert, a missing document is inserted, taking its Id from the equality
            // filter.
            Database.GetCollection<UserSetting>(CollectionName)
                .UpdateOne(x => x.Id == id, update, new UpdateOptions { IsUpsert = true });
        }

        public static void Remove(string form, string control, string key)
        {
            if (Database == null)
                throw new InvalidOperationException("UserSettingsStore.Database ist nicht gesetzt.");

            if (key.Contains('.') || key.StartsWith('$'))
                throw new ArgumentException("Der Schluessel darf weder '.' enthalten noch mit '$' beginnen.", "key");

            string id = BuildId(ApplicationName, UserName, form, control);
            // Only this one entry is removed; the other Values entries and the identity fields
            // stay.
            var update = Builders<UserSetting>.Update.Unset($"{nameof(UserSetting.Values)}.{key}");

            // There is no upsert here, so a missing document or key leaves the collection
            // unchanged.
            Database.GetCollection<UserSetting>(CollectionName)
                .UpdateOne(x => x.Id == id, update);
        }
    }
}
