using System.Net;
using System.Text.RegularExpressions;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.Booking;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Online-Besprechungs- und Fernwartungsdienste für einen Termin: Namen, Links zum Anlegen, Erkennung von
/// Beitrittslinks und Einfügen bzw. Entfernen der Beitritts- und Supportblöcke im Mailtext.
/// </summary>
public static partial class OnlineMeetings
{
    public const string NewGoogleMeetUrl = "https://meet.google.com/new";
    public const string NewTeamsMeetingUrl = "https://teams.microsoft.com/l/meeting/new";
    public const string NewZoomMeetingUrl = "https://zoom.us/meeting/schedule";
    public const string NewWebexMeetingUrl = "https://web.webex.com/";
    public const string NewGoToMeetingUrl = "https://app.goto.com/meeting";
    public const string NewGoToWebinarUrl = "https://app.goto.com/webinar";

    /// <summary>Trennstrich vor dem Beitrittsblock im Mailtext.</summary>
    public const string JoinSeparator = "────────────────────────────────────────";

    /// <summary>Zoom-Links zu Besprechungen und Webinaren (<c>j</c>, <c>my</c>, <c>s</c>, <c>w</c>, <c>wc</c>).</summary>
    [GeneratedRegex(@"https://([a-z0-9-]+\.)*zoom\.(us|com)/(j|my|s|w|wc/join|wc)/[^\s""'<>]+", RegexOptions.IgnoreCase)]
    private static partial Regex ZoomRegex();

    /// <summary>Cisco Webex-Besprechungslinks wie die Desktop-App (webex.com/meet/…) oder die alte web-app (j.php).</summary>
    [GeneratedRegex(@"https://([a-z0-9-]+\.)*webex\.com/(meet/|join/|wbxmjs/|webappng/|[^\s""'<>]*(j\.php|MTID=))[^\s""'<>]*", RegexOptions.IgnoreCase)]
    private static partial Regex WebexRegex();

    /// <summary>GoTo-Besprechungslinks – neu <c>goto.com/meeting/&lt;Nummer&gt;</c>, alt <c>gotomeeting.com</c>/<c>gotomeet.me</c>.</summary>
    [GeneratedRegex(@"https://([a-z0-9-]+\.)*(gotomeet(ing)?\.(me|com)/|goto\.com/(meeting/|j/|(?=[0-9])))[^\s""'<>]+", RegexOptions.IgnoreCase)]
    private static partial Regex GoToMeetingRegex();

    /// <summary>GoTo-Webinarlinks – <c>goto.com/webinar/…</c> oder <c>gotowebinar.com/…</c>.</summary>
    [GeneratedRegex(@"https://([a-z0-9-]+\.)*(gotowebinar\.com|goto\.com/webinar)/[^\s""'<>]+", RegexOptions.IgnoreCase)]
    private static partial Regex GoToWebinarRegex();

    /// <summary>Google-Meet-Raumlink: drei Buchstaben-Gruppen (abc-defg-hij).</summary>
    [GeneratedRegex(@"https://meet\.google\.com/[a-z]{3,4}-[a-z]{4}-[a-z]{3,4}\b[^\s""'<>]*", RegexOptions.IgnoreCase)]
    private static partial Regex GoogleMeetRegex();

    /// <summary>Microsoft-Teams-Besprechungslink (Unternehmen/Privat).</summary>
    [GeneratedRegex(@"https://teams\.(microsoft|live)\.com/(l/meetup-join|meet)/[^\s""'<>]+", RegexOptions.IgnoreCase)]
    private static partial Regex TeamsRegex();

    /// <summary>Sprechender Name des Dienstes.</summary>
    public static string Name(OnlineMeetingProvider provider) => provider switch
    {
        OnlineMeetingProvider.Teams => "Microsoft Teams",
        OnlineMeetingProvider.GoogleMeet => "Google Meet",
        OnlineMeetingProvider.Zoom => "Zoom",
        OnlineMeetingProvider.Webex => "Cisco Webex",
        OnlineMeetingProvider.GoToMeeting => "GoTo Meeting",
        OnlineMeetingProvider.GoToWebinar => "GoTo Webinar",
        OnlineMeetingProvider.TeamViewer => "TeamViewer",
        OnlineMeetingProvider.AnyDesk => "AnyDesk",
        OnlineMeetingProvider.RustDesk => "RustDesk",
        OnlineMeetingProvider.QuickAssist => "Microsoft Quick Assist",
        _ => "",
    };

    /// <summary>Ob der Dienst ein Fernwartungsprogramm ist statt einer Online-Besprechung.</summary>
    public static bool IsRemoteSupport(OnlineMeetingProvider provider) => provider is
        OnlineMeetingProvider.TeamViewer or OnlineMeetingProvider.AnyDesk or OnlineMeetingProvider.RustDesk or OnlineMeetingProvider.QuickAssist;

    /// <summary>Eintrag in der Auswahlliste: Fernwartung oder Online mit dem Namen des Dienstes.</summary>
    public static string ChoiceText(OnlineMeetingProvider provider) => IsRemoteSupport(provider)
        ? L.T("Fernwartung – {0}", Name(provider)) : L.T("Online – {0}", Name(provider));

    /// <summary>Zeile mit der Art des Termins und dem Namen des Dienstes.</summary>
    public static string KindText(OnlineMeetingProvider provider) => IsRemoteSupport(provider)
        ? L.T("Art: Fernwartung ({0})", Name(provider)) : L.T("Art: Online ({0})", Name(provider));

    /// <summary>HTML-Block mit den Fernwartungsschritten für den Mailtext, optional mit eigenem Download-Link.</summary>
    public static string SupportHtml(OnlineMeetingProvider provider, string? ownDownloadUrl = null)
    {
        // Loads the strings for the current language once and passes them to the block builder.
        var l = L.For(L.Language);
        return RemoteSupport.Html(l, Name(provider), ownDownloadUrl, "data-dc-support=\"1\"", JoinSeparator);
    }

    /// <summary>Den eingefügten Supportblock im HTML erkennen.</summary>
    [GeneratedRegex(@"<p[^>]*data-dc-support[^>]*>.*?</p>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex SupportHtmlRegex();

    /// <summary>Den eingefügten Supportblock aus einem HTML-Dokument entfernen.</summary>
    public static string RemoveSupportHtml(string html) => SupportHtmlRegex().Replace(html, string.Empty);

    /// <summary>
    /// Die Fernwartungsschritte im reinen Text anpassen: den Block des bisherigen Fernwartungsdienstes samt Trennlinie
    /// entfernen und für einen neuen Fernwartungsdienst den passenden Block anhängen.
    /// </summary>
    public static string ApplySupportText(string text, OnlineMeetingProvider oldProvider, OnlineMeetingProvider provider, string? url)
    {
        // Lines are compared and rebuilt with "\n" only, so Windows line endings are removed
        // first; the result keeps "\n".
        text = text.Replace("\r\n", "\n");
        if (IsRemoteSupport(oldProvider) && text.Split('\n') is var lines)
        {
            var list = lines.ToList();
            var t = L.For(L.Language);
            // The old block is found by its header text in the current language, so a block
            // written in another language is not found and stays.
            var start = list.FindIndex(l => l.Trim() == WelnoTix.Booking.RemoteSupport.Header(t, Name(oldProvider)));
            if (start >= 0)
            {
                var end = start + 1;
                // The intro line is optional; after it every following line that starts with "n. "
                // counts as a step of the block.
                if (end < list.Count && list[end].Trim() == t.T("So bereiten Sie die Fernwartung vor:")) end++;
                while (end < list.Count && StepRegex().IsMatch(list[end])) end++;
                // The separator line directly above the header goes with the block, so no stray
                // line is left behind.
                if (start > 0 && list[start - 1].Trim() == JoinSeparator) start--;
                list.RemoveRange(start, end - start);
                // Trimming the end removes the blank lines that stood before the block that was
                // taken out.
                text = string.Join("\n", list).TrimEnd();
            }
        }
        // This runs even when oldProvider is the same service, so switching to the same tool swaps
        // in a fresh block, for example with a new URL.
        if (IsRemoteSupport(provider))
        {
            var joined = text.TrimEnd();
            // A blank line is kept between the existing text and the separator; empty text starts
            // directly with the separator.
            text = (joined.Length > 0 ? joined + "\n\n" : string.Empty) + JoinSeparator + "\n"
                + WelnoTix.Booking.RemoteSupport.Text(L.For(L.Language), Name(provider), url);
        }
        return text;
    }

    /// <summary>Nummerierter Schritt im Supportblock (z. B. „1. “).</summary>
    [GeneratedRegex(@"^\d+\. ")]
    private static partial Regex StepRegex();

    /// <summary>Ohne gespeicherten Dienst wird er aus dem Ort ermittelt, wenn dort sein Name steht.</summary>
    public static OnlineMeetingProvider OrFromLocation(OnlineMeetingProvider online, string? location) =>
        online == OnlineMeetingProvider.None ? FromName(location?.Trim()) : online;

    /// <summary>Beitrittsblock als HTML für den Mailtext (Trennlinie, Dienstname, Link).</summary>
    public static string JoinHtml(OnlineMeetingProvider provider, string url)
    {
        // The URL is encoded once and used both as href and as link text, so quotes or angle
        // brackets cannot break the markup.
        var encodedUrl = WebUtility.HtmlEncode(url);
        return $"<p data-dc-join=\"1\">{JoinSeparator}<br>" +
               $"{WebUtility.HtmlEncode(JoinHeader(provider))}<br>" +
               $"{WebUtility.HtmlEncode(L.T("Jetzt teilnehmen: "))}<a href=\"{encodedUrl}\">{encodedUrl}</a></p>";
    }

    /// <summary>Den Dienst anhand seines Namens ermitteln; <c>None</c>, wenn keiner passt.</summary>
    public static OnlineMeetingProvider FromName(string? name) => Enum.GetValues<OnlineMeetingProvider>()
        .FirstOrDefault(p => p != OnlineMeetingProvider.None && Name(p) == name);

    /// <summary>Adresse zum Anlegen einer neuen Besprechung im Browser bzw. zum Download des Fernwartungsprogramms.</summary>
    public static string NewUrl(OnlineMeetingProvider provider) => provider switch
    {
        OnlineMeetingProvider.Teams => NewTeamsMeetingUrl, OnlineMeetingProvider.GoogleMeet => NewGoogleMeetUrl,
        OnlineMeetingProvider.Zoom => NewZoomMeetingUrl, OnlineMeetingProvider.Webex => NewWebexMeetingUrl,
        OnlineMeetingProvider.GoToMeeting => NewGoToMeetingUrl, OnlineMeetingProvider.GoToWebinar => NewGoToWebinarUrl,
        _ => IsRemoteSupport(provider) ? RemoteSupport.DownloadUrl(Name(provider)) : string.Empty,
    };

    /// <summary>Hinweistext für das Linkfeld.</summary>
    public static string LinkHint(OnlineMeetingProvider provider) => provider switch
    {
        OnlineMeetingProvider.Teams => L.T("Link der Teams-Besprechung einfügen"),
        OnlineMeetingProvider.GoogleMeet => L.T("Link von meet.google.com einfügen"),
        OnlineMeetingProvider.None => "",
        _ when IsRemoteSupport(provider) => L.T("Eigener Download-Link (optional)"),
        _ => L.T("Link der {0}-Besprechung einfügen", Name(provider)),
    };

    /// <summary>Namen aller Dienste für die Auswahl.</summary>
    public static string[] Names() => Enum.GetValues<OnlineMeetingProvider>()
        .Select(p => p == OnlineMeetingProvider.None ? L.T("Keine Online-Besprechung") : Name(p))
        .ToArray();

    /// <summary>
    /// Only meeting services have a link pattern; remote-support tools and None return null and
    /// take no part in Detect or in URL checks.
    /// </summary>
    static Regex? RegexOf(OnlineMeetingProvider provider) => provider switch
    {
        OnlineMeetingProvider.Teams => TeamsRegex(),
        OnlineMeetingProvider.GoogleMeet => GoogleMeetRegex(),
        OnlineMeetingProvider.Zoom => ZoomRegex(),
        OnlineMeetingProvider.Webex => WebexRegex(),
        OnlineMeetingProvider.GoToMeeting => GoToMeetingRegex(),
        OnlineMeetingProvider.GoToWebinar => GoToWebinarRegex(),
        _ => null,
    };

    /// <summary>
    /// Online-Besprechungsdienst und URL in den Texten finden. Die Texte werden der Reihe nach durchsucht; im ersten Text
    /// mit einem Treffer gewinnt der am weitesten vorne stehende Link. Die URL wird HTML-dekodiert zurückgegeben.
    /// </summary>
    public static (OnlineMeetingProvider Provider, string Url) Detect(params string[] texts)
    {
        foreach (var text in texts)
        {
            if (string.IsNullOrEmpty(text)) continue;
            (OnlineMeetingProvider Provider, Match Match)? best = null;
            // Every pattern runs over the whole text, and the match with the smallest index wins.
            // When two services match at the same position, the one earlier in the enum order is
            // kept.
            foreach (var p in Enum.GetValues<OnlineMeetingProvider>())
            {
                var re = RegexOf(p);
                if (re == null) continue;
                var m = re.Match(text);
                if (m.Success && (best == null || m.Index < best.Value.Match.Index)) best = (p, m);
            }
            // Links taken from HTML may contain entities such as &amp;, so the match is decoded
            // before it is returned.
            if (best != null) return (best.Value.Provider, WebUtility.HtmlDecode(best.Value.Match.Value));
        }
        return (OnlineMeetingProvider.None, string.Empty);
    }

    public static string JoinHeader(OnlineMeetingProvider provider) => L.T("Online-Besprechung mit {0}", Name(provider));

    /// <summary>
    /// Den Beitrittsblock (Trennlinie, Zeile mit dem Dienstnamen, Link-Zeile) aus dem Text entfernen: die Zeile mit der
    /// <c>url</c> fällt weg; steht direkt davor der Kopf eines Dienstes, verschwindet er mitsamt der Trennlinie davor.
    /// </summary>
    public static string RemoveJoinBlock(string text, string url)
    {
        var lines = text.Replace("\r\n", "\n").Split('\n').ToList();
        // The first line that contains the URL is removed, ignoring case. The URL must appear as
        // it is written in the text, because a shorter URL also matches inside a longer one.
        var i = lines.FindIndex(l => l.Contains(url, StringComparison.OrdinalIgnoreCase));
        if (i < 0) return text;
        lines.RemoveAt(i);
        if (i > 0)
        {
            var header = lines[i - 1].Trim();
            // The header is checked against every service, so a block is removed even when its
            // service differs from the current one.
            if (Enum.GetValues<OnlineMeetingProvider>().Any(p => p != OnlineMeetingProvider.None && header == JoinHeader(p)))
            {
                // After the link line is removed, the header sits at i - 1, and the separator, if
                // present, sits directly above it.
                lines.RemoveAt(--i);
                if (i > 0 && lines[i - 1].Trim() == JoinSeparator) lines.RemoveAt(--i);
            }
        }
        // When nothing is found, the text is returned unchanged with its original line endings.
        // Otherwise it is returned with "\n" and with trailing whitespace trimmed.
        return string.Join("\n", lines).TrimEnd();
    }

    /// <summary>
    /// Einen Beitrittsblock an einen Mailtext legen: den alten Block (anderer Link) entfernen, dann, falls der Link noch nicht
    /// vorhanden ist, den neuen anhängen.
    /// </summary>
    public static string ApplyJoinBlock(string text, string oldUrl, string url, OnlineMeetingProvider provider)
    {
        text = text.Replace("\r\n", "\n");
        // An unchanged URL keeps its block; removing it here would just re-add the same lines.
        if (oldUrl.Length > 0 && oldUrl != url) text = RemoveJoinBlock(text, oldUrl);
        // The check ignores case, so the same link in different casing is not added twice, even
        // when the user typed it.
        if (url.Length > 0 && !text.Contains(url, StringComparison.OrdinalIgnoreCase))
        {
            var joined = text.TrimEnd();
            text = (joined.Length > 0 ? joined + "\n\n" : string.Empty) + JoinSeparator + "\n"
                + JoinHeader(provider) + "\n" + L.T("Jetzt teilnehmen: ") + url;
        }
        return text;
    }

    /// <summary>Ob die URL zum Dienst passt. Ohne eigenes Muster gilt jede URL als gültig.</summary>
    public static bool IsValidUrl(OnlineMeetingProvider provider, string url)
    {
        // Meeting URLs must match the service pattern; remote-support URLs are a user's own
        // download link instead.
        if (!IsRemoteSupport(provider))
        {
            var re = RegexOf(provider);
            // Surrounding spaces are ignored, and the pattern may match anywhere in the string, so
            // extra text around a link still passes.
            return re == null || re.IsMatch(url.Trim());
        }

        // Eigener Download-Link bei Fernwartung: jede vollständige HTTPS-Adresse.
        return Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri)
               && uri.Scheme == Uri.UriSchemeHttps;
    }
}
