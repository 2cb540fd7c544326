/*
 * Translates between the client's MailRule objects and the inbox message rules on Microsoft Graph,
 * and runs list, create, update, patch and delete requests against that endpoint. ExecuteAsync
 * first loads the account's mail folders that have a remote id, because MailRule holds local
 * folder ids while Graph exchanges remote ones. Listing passes each server rule through FromJson,
 * which writes everything the rule dialog cannot represent into ServerNote. An update of a rule
 * with a non-empty ServerNote then sends only the header through ToJson's full flag. List returns
 * serialized JSON and the other actions return an empty string; an unknown action or one lacking
 * its rule or id throws.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;
using JsonValueKind = System.Text.Json.JsonValueKind;


namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Serverregeln für Exchange Online / Microsoft 365.
/// Microsoft legt sie unter /me/mailFolders/inbox/messageRules ab.
/// </summary>
internal static class GraphServerRules
{
    private const string Path = "/me/mailFolders/inbox/messageRules";

    public static async Task<string> ExecuteAsync(GraphHttp http, SyncContext ctx, ServerRulesRequest request, CancellationToken ct)
    {
        // Only mail folders with a remote id are kept; the same list maps remote moveToFolder ids
        // to local ids in FromJson and back again in ToJson.
        var folders = (await ctx.Store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false))
            .Where(f => f.Kind == FolderKind.Mail && !string.IsNullOrEmpty(f.RemoteId)).ToList();

        switch (request.Action)
        {
            case "list":
                var rules = new List<MailRule>();
                foreach (var item in await http.GetAllAsync(Path, ct, 100000).ConfigureAwait(false))
                    rules.Add(FromJson(item, ctx.Account.Id, folders));
                // Rules are sorted by SortOrder, which is the server's sequence or 0 when missing,
                // before they are serialized for the caller.
                return JsonSerializer.Serialize(rules.OrderBy(r => r.SortOrder).ToList());

            case "create":
                if (request.Rule is null) break;
                // Create always sends the full rule with conditions and actions; the response is
                // disposed unread.
                using (await http.SendAsync(HttpMethod.Post, Path, ToJson(request.Rule, folders, true), ct).ConfigureAwait(false)) { }
                return string.Empty;

            case "update":
                if (request.Rule is null || request.Rule.Id.Length == 0) break;
                // Regeln mit Teilen, die der Dialog nicht darstellen kann, nur im Kopf ändern,
                // damit der Server ihre Bedingungen und Aktionen behält
                using (await http.SendAsync(HttpMethod.Patch, Path + "/" + Uri.EscapeDataString(request.Rule.Id),
                    ToJson(request.Rule, folders, request.Rule.ServerNote.Length == 0), ct).ConfigureAwait(false)) { }
                return string.Empty;

            case "patch":
                if (request.RuleId.Length > 0)
                {
                    // Only the fields the request sets go into the body, so toggling isEnabled
                    // leaves sequence untouched; with neither set, an empty object is sent.
                    var body = new JsonObject();
                    if (request.Sequence is not null) body["sequence"] = request.Sequence.Value;
                    if (request.Enabled is not null) body["isEnabled"] = request.Enabled.Value;
                    using (await http.SendAsync(HttpMethod.Patch, Path + "/" + Uri.EscapeDataString(request.RuleId), body, ct).ConfigureAwait(false)) { }
                    return string.Empty;
                }
                break;

            case "delete":
                if (request.RuleId.Length == 0) break;
                // Delete sends no body.
                using (await http.SendAsync(HttpMethod.Delete, Path + "/" + Uri.EscapeDataString(request.RuleId), null, ct).ConfigureAwait(false)) { }
                return string.Empty;
        }
        // Reached both for unknown actions and for known ones whose required rule or id was
        // missing, so the message names the action in either case.
        throw new InvalidOperationException("Unbekannter Auftrag: " + request.Action);
    }

    /// <summary>Regelbedingungen außerhalb dieser Menge sind mehr, als der Regeldialog zeigt – die Regel wird dann nur angezeigt.</summary>
    private static readonly HashSet<string> KnownConditions = new(StringComparer.OrdinalIgnoreCase)
    {
        "senderContains", "recipientContains", "subjectContains", "bodyContains", "hasAttachments", "importance"
    };

    /// <summary>Ebenso die Aktionen.</summary>
    private static readonly HashSet<string> KnownActions = new(StringComparer.OrdinalIgnoreCase)
    {
        "moveToFolder", "markAsRead", "delete", "assignCategories", "forwardTo", "stopProcessingRules"
    };

    /// <summary>
    /// Builds a MailRule from one Graph rule element and collects every unsupported part as a note.
    /// Enabled is true only for a JSON true, and SortOrder falls back to 0 when sequence is missing
    /// or not an Int32.
    /// </summary>
    private static MailRule FromJson(JsonElement e, string accountId, List<FolderItem> folders)
    {
        var rule = new MailRule
        {
            Id = Str(e, "id"), Name = Str(e, "displayName"),
            Enabled = e.TryGetProperty("isEnabled", out var en) && en.ValueKind == JsonValueKind.True,
            SortOrder = e.TryGetProperty("sequence", out var seq) && seq.TryGetInt32(out var s) ? s : 0,
            AccountId = accountId, Kind = RuleKind.Incoming, StopProcessing = false,
        };
        var issues = new List<string>();
        // Read-only rules get a note, so the dialog only shows them and an update sends just the
        // header.
        if (e.TryGetProperty("isReadOnly", out var ro) && ro.ValueKind == JsonValueKind.True)
            issues.Add(L.T("vom Server schreibgeschützt"));

        // ---- Bedingungen
        if (e.TryGetProperty("conditions", out var cond) && cond.ValueKind == JsonValueKind.Object)
            foreach (var c in cond.EnumerateObject())
            {
                // Unknown conditions are noted only when they carry a value; IsEmpty treats null,
                // false, an empty array or an empty string as unset, so such entries do not block
                // editing.
                if (!KnownConditions.Contains(c.Name)) { if (!IsEmpty(c.Value)) issues.Add(L.T("Bedingung „{0}“", c.Name)); continue; }
                // KnownConditions matches case-insensitively, so the name is lower-cased to hit
                // the lower-case switch labels.
                switch (c.Name.ToLowerInvariant())
                {
                    // Join turns the string array into "a; b" text, which ToJson's Split turns
                    // back into an array.
                    case "sendercontains": rule.FromContains = Join(c.Value); break;
                    case "recipientcontains": rule.ToContains = Join(c.Value); break;
                    case "subjectcontains": rule.SubjectContains = Join(c.Value); break;
                    case "bodycontains": rule.BodyContains = Join(c.Value); break;
                    case "hasattachments": rule.OnlyWithAttachments = c.Value.ValueKind == JsonValueKind.True; break;
                    // Only "high" maps to the flag; any other set value is noted, so the rule is
                    // only shown and updates keep its importance condition.
                    case "importance":
                        rule.OnlyHighImportance = string.Equals(c.Value.GetString(), "high", StringComparison.OrdinalIgnoreCase);
                        if (!rule.OnlyHighImportance && !IsEmpty(c.Value)) issues.Add(L.T("Bedingung „{0}“", c.Name));
                        break;
                }
            }
        // AllMessages is true only when no supported condition was read and no note exists yet, so
        // a rule whose only condition is unknown is not shown as matching all mail.
        rule.AllMessages = rule.FromContains.Length == 0 && rule.ToContains.Length == 0 && rule.SubjectContains.Length == 0
                           && rule.BodyContains.Length == 0 && !rule.OnlyWithAttachments && !rule.OnlyHighImportance && issues.Count == 0;

        // Exceptions are not parsed at all; any non-empty one makes the rule display-only.
        if (e.TryGetProperty("exceptions", out var exc) && exc.ValueKind == JsonValueKind.Object
            && exc.EnumerateObject().Any(p => !IsEmpty(p.Value)))
            issues.Add(L.T("Ausnahmen"));

        // ---- Aktionen
        if (e.TryGetProperty("actions", out var act) && act.ValueKind == JsonValueKind.Object)
            foreach (var a in act.EnumerateObject())
            {
                if (!KnownActions.Contains(a.Name)) { if (!IsEmpty(a.Value)) issues.Add(L.T("Aktion „{0}“", a.Name)); continue; }
                switch (a.Name.ToLowerInvariant())
                {
                    case "movetofolder":
                        // The remote folder id is mapped to a local id; an unknown target is noted
                        // and MoveToFolderId keeps its default.
                        var target = folders.FirstOrDefault(f => f.RemoteId == a.Value.GetString());
                        if (target is not null) rule.MoveToFolderId = target.Id;
                        else issues.Add(L.T("Zielordner unbekannt"));
                        break;
                    case "markasread": rule.MarkAsRead = a.Value.ValueKind == JsonValueKind.True; break;
                    case "delete": rule.Delete = a.Value.ValueKind == JsonValueKind.True; break;
                    case "assigncategories":
                        if (a.Value.ValueKind != JsonValueKind.Array) break;
                        // Only the first non-empty category is kept. For example ["Red","","Blue"]
                        // gives AssignCategory "Red" plus a note, so an update keeps the server's
                        // full list.
                        var cats = a.Value.EnumerateArray().Select(c => c.GetString() ?? string.Empty).Where(c => c.Length > 0).ToList();
                        rule.AssignCategory = cats.FirstOrDefault() ?? string.Empty;
                        if (cats.Count > 1) issues.Add(L.T("mehrere Kategorien"));
                        break;
                    case "forwardto":
                        if (a.Value.ValueKind != JsonValueKind.Array) break;
                        // Recipients without emailAddress or address are dropped and the rest are
                        // joined with "; ".
                        rule.ForwardTo = string.Join("; ", a.Value.EnumerateArray().Select(r => r.TryGetProperty("emailAddress", out var em) ? Str(em, "address") : string.Empty)
                                                                   .Where(a => a.Length > 0));
                        break;
                    case "stopprocessingrules": rule.StopProcessing = a.Value.ValueKind == JsonValueKind.True; break;
                }
            }
        // An empty note means the dialog can edit the whole rule; ExecuteAsync's update relies on
        // this to choose a full or header-only body.
        rule.ServerNote = string.Join(", ", issues.Distinct());
        return rule;
    }

    /// <summary>
    /// Returns "" for a missing or non-string property.
    /// </summary>
    private static string Str(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? string.Empty : string.Empty;

    /// <summary>
    /// Numbers, true and objects count as set; only Undefined, null, false, [] and "" count as
    /// empty.
    /// </summary>
    private static bool IsEmpty(JsonElement v) => v.ValueKind switch
    {
        JsonValueKind.Undefined or JsonValueKind.Null or JsonValueKind.False => true,
        JsonValueKind.Array => v.GetArrayLength() == 0,
        JsonValueKind.String => string.IsNullOrEmpty(v.GetString()),
        _ => false,
    };

    /// <summary>
    /// A non-array gives ""; null and empty entries are skipped, so ["a", null, "b"] becomes "a;
    /// b".
    /// </summary>
    private static string Join(JsonElement list) => list.ValueKind == JsonValueKind.Array
        ? string.Join("; ", list.EnumerateArray().Select(v => v.GetString() ?? string.Empty).Where(v => v.Length > 0))
        : string.Empty;

    /// <summary>
    /// Splits on semicolons or newlines, trims, and drops blanks: "a; b\n\nc" gives [a, b, c].
    /// </summary>
    private static List<string> Split(string text) =>
        text.Split(new[] { ';', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    private static JsonArray Strings(IEnumerable<string> values)
    {
        var array = new JsonArray();
        foreach (var v in values) array.Add(v);
        return array;
    }

    /// <summary>
    /// With full false, only name, sequence and isEnabled are sent, which leaves the server's
    /// conditions and actions as they are.
    /// </summary>
    private static JsonObject ToJson(MailRule rule, List<FolderItem> folders, bool full)
    {
        // An empty name becomes "Regel", and sequence is at least 1, so a SortOrder of 0 is sent
        // as 1.
        var graph = new JsonObject
        {
            ["displayName"] = rule.Name.Length > 0 ? rule.Name : "Regel",
            ["sequence"] = Math.Max(1, rule.SortOrder),
            ["isEnabled"] = rule.Enabled,
        };
        if (!full) return graph;            // nur Kopf, ohne Bedingungen und Aktionen

        var conditions = new JsonObject();
        // For AllMessages no condition is written, and the conditions object stays empty.
        if (!rule.AllMessages)
        {
            if (rule.FromContains.Length > 0) conditions["senderContains"] = Strings(Split(rule.FromContains));
            if (rule.ToContains.Length > 0) conditions["recipientContains"] = Strings(Split(rule.ToContains));
            if (rule.SubjectContains.Length > 0) conditions["subjectContains"] = Strings(Split(rule.SubjectContains));
            if (rule.BodyContains.Length > 0) conditions["bodyContains"] = Strings(Split(rule.BodyContains));
            if (rule.OnlyWithAttachments) conditions["hasAttachments"] = true;
            if (rule.OnlyHighImportance) conditions["importance"] = "high";
        }
        // The conditions object is always sent in a full body, even when empty.
        graph["conditions"] = conditions;

        var actions = new JsonObject();
        if (rule.MoveToFolderId.Length > 0)
        {
            // The local folder id is mapped back to its remote id; a folder missing from the
            // account's remote folders throws before anything is sent.
            var remote = folders.FirstOrDefault(f => f.Id == rule.MoveToFolderId)?.RemoteId
                         ?? throw new InvalidOperationException(L.T("Der Zielordner der Regel liegt nicht auf dem Server dieses Kontos."));
            actions["moveToFolder"] = remote;
        }
        if (rule.MarkAsRead) actions["markAsRead"] = true;
        if (rule.Delete) actions["delete"] = true;
        if (rule.AssignCategory.Length > 0) actions["assignCategories"] = Strings(new[] { rule.AssignCategory });
        if (rule.ForwardTo.Length > 0)
        {
            var recipients = new JsonArray();
            foreach (var a in Split(rule.ForwardTo))
                recipients.Add(new JsonObject { ["emailAddress"] = new JsonObject { ["address"] = a } });
            actions["forwardTo"] = recipients;
        }
        if (rule.StopProcessing) actions["stopProcessingRules"] = true;
        // && binds tighter than ||, so this rejects no actions or stopProcessingRules alone; at
        // least one real action is required.
        if (actions.Count == 0 || actions.Count == 1 && rule.StopProcessing)
            throw new InvalidOperationException(L.T("Eine Serverregel braucht mindestens eine Aktion (verschieben, als gelesen markieren, Kategorie, weiterleiten oder löschen)."));
        graph["actions"] = actions;
        return graph;
    }
}
