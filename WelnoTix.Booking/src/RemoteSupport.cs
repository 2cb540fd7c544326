using System.Net;
using System.Text.RegularExpressions;
using WelnoTix.Localization;

namespace WelnoTix.Booking;

/// <summary>
/// Remote-support tools a business can offer for appointments.
///
/// <para>
/// Each name carries its download link; the <i>guide</i> (how a customer
/// prepares) is available as plain text and as HTML, each with the
/// optional per-booking download URL.
/// </para>
/// </summary>
public static partial class RemoteSupport
{
    public const string TeamViewer = "TeamViewer";
    public const string AnyDesk = "AnyDesk";
    public const string RustDesk = "RustDesk";
    public const string QuickAssist = "Microsoft Quick Assist";

    /// <summary>The tools a business can enable, e.g. for the settings checkboxes.</summary>
    public static IReadOnlyList<string> Names { get; } =
    [
        TeamViewer, AnyDesk, RustDesk, QuickAssist,
    ];

    /// <summary>
    /// Comparison is ordinal and case-sensitive; "anydesk" is not a tool.
    /// </summary>
    public static bool IsTool(string? name) => name != null && Names.Contains(name);

    /// <summary>Where the customer needs the program.</summary>
    public static string DownloadUrl(string name) => name switch
    {
        TeamViewer => "https://www.teamviewer.com/download/",
        AnyDesk => "https://anydesk.com/downloads",
        RustDesk => "https://rustdesk.com/download",
        QuickAssist => "https://apps.microsoft.com/detail/9P7BP5VNWKX5",
        _ => string.Empty,
    };

    /// <summary>
    /// A direct download where one exists, so a beginner does not first have
    /// to find the right button on a web page. Other systems and devices keep
    /// the download page.
    ///
    /// <para>
    /// Windows only. TeamViewer's direct link is the QuickSupport module,
    /// which runs without installation.
    /// </para>
    /// </summary>
    private static string WindowsUrl(string name) => name switch
    {
        TeamViewer => "https://download.teamviewer.com/download/TeamViewerQS.exe",
        AnyDesk => "https://download.anydesk.com/AnyDesk.exe",
        _ => string.Empty,
    };

    /// <summary>The title of the guide, e.g. "Remote support with AnyDesk".</summary>
    public static string Header(Translator t, string name) => t.T("Fernwartung mit {0}", name);

    /// <summary>
    /// The numbered steps a customer follows to let an employee access their
    /// machine.
    ///
    /// <para>
    /// Where a tool has a direct download (<see cref="WindowsUrl"/>) the
    /// guide names it next to the download page.
    /// </para>
    /// </summary>
    public static IReadOnlyList<string> Steps(Translator t, string name, string? ownDownloadUrl = null)
    {
        var steps = new List<string>();
        // A per-booking download replaces the tool's own download links.
        string download = ownDownloadUrl?.Trim() ?? string.Empty;

        // Quick Assist ships with Windows; the store link is only a fallback.
        if (name == QuickAssist)
        {
            // An own download replaces the built-in hint entirely, so the Windows shortcut is not
            // mentioned then.
            steps.Add(download.Length > 0
                ? t.T("Laden Sie das Programm hier herunter: {0}", download)
                : t.T("Die Schnellhilfe ist in Windows 10 und 11 enthalten: Startmenü → „Schnellhilfe“ oder Strg + Windows + Q. Falls sie fehlt: {0}",
                    DownloadUrl(name)));
            steps.Add(t.T("Zu Beginn des Termins nennen wir Ihnen einen Sicherheitscode. Tragen Sie ihn unter „Hilfe erhalten“ ein."));
            steps.Add(t.T("Erlauben Sie anschließend die Bildschirmfreigabe. Sie sehen jederzeit, was wir tun, und können die Sitzung jederzeit beenden."));
            // Quick Assist returns three steps; the other tools return four, since they add the
            // start step.
            return steps;
        }

        if (download.Length > 0)
        {
            steps.Add(t.T("Laden Sie das Programm hier herunter: {0}", download));
        }
        else
        {
            // Empty for tools without a direct Windows file, which then get the single
            // download-page sentence.
            string direct = WindowsUrl(name);
            steps.Add(direct.Length > 0
                ? t.T("Laden Sie {0} herunter – Windows: {1}, macOS, Linux, Smartphone: {2}",
                    name == TeamViewer ? "TeamViewer QuickSupport" : name, direct, DownloadUrl(name))
                : t.T("Laden Sie {0} herunter: {1}", name, DownloadUrl(name)));
        }
        steps.Add(t.T("Starten Sie das Programm kurz vor dem Termin. Eine Installation ist nicht nötig."));
        // TeamViewer and any unlisted name fall to the generic ID-and-password wording.
        steps.Add(name switch
        {
            AnyDesk => t.T("Nennen Sie uns zu Beginn des Termins Ihre AnyDesk-Adresse (die Nummer unter „Dieser Arbeitsplatz“)."),
            RustDesk => t.T("Nennen Sie uns zu Beginn des Termins Ihre ID und das Einmalkennwort, die das Programm anzeigt."),
            _ => t.T("Nennen Sie uns zu Beginn des Termins Ihre ID und das Kennwort, die das Programm anzeigt."),
        });
        steps.Add(t.T("Bestätigen Sie die Verbindung, wenn das Programm danach fragt. Sie sehen jederzeit, was wir tun, und können die Sitzung jederzeit beenden."));
        return steps;
    }

    /// <summary>Guide as plain text, for a plain message body.</summary>
    public static string Text(Translator t, string name, string? ownDownloadUrl = null) =>
        $"{Header(t, name)}\n{t.T("So bereiten Sie die Fernwartung vor:")}\n" +
        string.Join("\n", Steps(t, name, ownDownloadUrl).Select((s, i) => $"{i + 1}. {s}"));

    /// <summary>
    /// Guide as an HTML fragment, ready for an email template: the same
    /// numbered steps, with links made clickable and line breaks in place.
    /// Text is HTML-encoded first, so a customer name or a link cannot break
    /// the markup; the links are recognised afterwards.
    /// </summary>
    /// <param name="attributes">
    /// Attributes for the opening <c>&lt;p&gt;</c> tag (without the angle
    /// brackets), e.g. the template's paragraph style.
    /// </param>
    /// <param name="separator">
    /// Encoded and shown as its own line before the guide.
    /// </param>
    public static string Html(Translator t, string name, string? ownDownloadUrl = null, string attributes = "", string? separator = null)
    {
        var parts = new List<string>();
        if (separator != null)
        {
            // The separator is encoded like all other text; markup passed in shows as literal
            // characters.
            parts.Add(WebUtility.HtmlEncode(separator));
        }

        parts.Add($"<b>{WebUtility.HtmlEncode(Header(t, name))}</b>");
        parts.Add(WebUtility.HtmlEncode(t.T("So bereiten Sie die Fernwartung vor:")));
        // Every step on its own line.
        parts.AddRange(Steps(t, name, ownDownloadUrl)
            .Select((s, i) => $"{i + 1}. " + Linkify(WebUtility.HtmlEncode(s))));
        // Steps are joined with <br> inside one paragraph rather than a list, so the template's
        // paragraph attributes style the whole guide.
        return $"<p{(attributes.Length > 0 ? " " + attributes : string.Empty)}>{string.Join("<br>", parts)}</p>";
    }

    /// <summary>
    /// The match must end on a character other than sentence punctuation or a closing parenthesis,
    /// so "…/download." links without its full stop. Commas and angle brackets stop a match; after
    /// encoding, quotes appear as entities, so the value cannot leave the href attribute.
    /// </summary>
    [GeneratedRegex(@"https://[^\s<>,]+[^\s<>,.;:\)]", RegexOptions.IgnoreCase)]
    private static partial Regex UrlRegex();

    /// <summary>
    /// Expects text that is already HTML-encoded; an "&amp;amp;" inside a link stays encoded in the
    /// href, which browsers decode back to "&amp;".
    /// </summary>
    private static string Linkify(string encoded) =>
        UrlRegex().Replace(encoded, m => $"<a href=\"{m.Value}\">{m.Value}</a>");
}
