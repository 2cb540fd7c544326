/*
 * Builds a one-line readable sentence for a mail filter rule. It collects condition phrases in a
 * fixed order, then appends either a phone-lookup clause or the list of actions. Folder and
 * command ids are turned into display names through caller-supplied callbacks, and "?" is shown
 * when a name cannot be resolved.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.Localization;
using System.IO;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Sprachliche Beschreibung einer Filterregel für Listen und Dialoge.</summary>
public static class RuleDescription
{
    /// <param name="commandName">Liefert den Anzeigenamen eines Befehls zu seiner Befehls-Id.</param>
    public static string Describe(MailRule rule, Func<string, string?> folderName, Func<string, string?>? commandName = null)
    {
        // Set conditions are later joined with the localized " und ".
        var conditions = new List<string>();
        if (rule.AllMessages) conditions.Add(L.T("alle Nachrichten"));
        if (rule.FromContains.Length > 0) conditions.Add(L.T("Absender enthält „{0}“", rule.FromContains));
        if (rule.ToContains.Length > 0) conditions.Add(L.T("An/Cc enthält „{0}“", rule.ToContains));
        if (rule.SubjectContains.Length > 0) conditions.Add(L.T("Betreff enthält „{0}“", rule.SubjectContains));
        if (rule.BodyContains.Length > 0) conditions.Add(L.T("Text enthält „{0}“", rule.BodyContains));
        if (rule.OnlyWithAttachments) conditions.Add(L.T("mit Anlagen"));
        if (rule.OnlyHighImportance) conditions.Add(L.T("hohe Wichtigkeit"));

        // Phone-lookup rules return early, so their action fields are not described.
        if (rule.Kind == RuleKind.PhoneLookup)
        {
            // A missing lookup configuration yields an empty list, which is shown as "(keine
            // Quelle)".
            var sources = rule.PhoneLookup?.Sources.Where(s => s.Enabled).Select(PhoneLookup.SourceName).ToList()
                          ?? new List<string>();
            return L.T("Beim Anzeigen") + (conditions.Count == 0 ? string.Empty : L.T(", wenn ") + string.Join(L.T(" und "), conditions))
                   + L.T(": Namen zu Telefonnummern suchen in ") + (sources.Count == 0 ? L.T("(keine Quelle)") : string.Join(", ", sources));
        }

        var actions = new List<string>();
        // The folder name comes from the callback; if it returns null, "?" is shown.
        if (rule.MoveToFolderId.Length > 0) actions.Add(L.T("verschieben nach „{0}“", folderName(rule.MoveToFolderId) ?? "?"));
        if (rule.MarkAsRead) actions.Add(L.T("als gelesen markieren"));
        if (rule.Flag) actions.Add(L.T("kennzeichnen"));
        if (rule.AssignCategory.Length > 0) actions.Add(L.T("Kategorie „{0}“", rule.AssignCategory));
        if (rule.ForwardTo.Length > 0) actions.Add(L.T("weiterleiten an {0}", rule.ForwardTo));
        if (rule.SaveAttachmentsPath.Length > 0)
            actions.Add(L.T("Anlagen {0}speichern nach „{1}“", rule.SaveAttachmentsPattern.Length > 0 ? rule.SaveAttachmentsPattern + " " : string.Empty, rule.SaveAttachmentsPath));
        // When no commandName callback is given or it returns null, "?" is shown.
        if (rule.RunCommandId.Length > 0) actions.Add(L.T("Befehl „{0}“ ausführen", commandName?.Invoke(rule.RunCommandId) ?? "?"));
        // Only the file name without directory or extension is shown.
        if (rule.PlaySoundFile.Length > 0) actions.Add(L.T("Ton „{0}“ abspielen", Path.GetFileNameWithoutExtension(rule.PlaySoundFile)));
        if (rule.Delete) actions.Add(L.T("löschen"));
        if (rule.StopProcessing) actions.Add(L.T("keine weiteren Regeln"));

        // Empty condition or action lists get placeholder texts instead of empty strings.
        return L.T("Wenn {0}: ", conditions.Count == 0 ? L.T("(keine Bedingung)") : string.Join(L.T(" und "), conditions))
               + (actions.Count == 0 ? L.T("(keine Aktion)") : string.Join(", ", actions));
    }
}
