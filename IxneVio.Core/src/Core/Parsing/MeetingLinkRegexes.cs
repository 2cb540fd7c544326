/*
 * Source-generated, case-insensitive patterns, each matching one platform's https join link; every
 * link ends at whitespace, a quote or an angle bracket, so it stops before surrounding HTML.
 */
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Core.Parsing;

/// <summary>
/// Recognisers for video-call join links of the supported platforms.
/// </summary>
internal static partial class MeetingLinkRegexes
{
    /// <summary>
    /// The lookahead lets goto.com/ be followed directly by a digit without consuming it, so
    /// goto.com/123 matches but goto.com/webinar does not.
    /// </summary>
    [GeneratedRegex(@"https://([a-z0-9-]+\.)*(gotomeet(ing)?\.(me|com)/|goto\.com/(meeting/|j/|(?=[0-9])))[^\s""'<>]+", RegexOptions.IgnoreCase)]
    internal static partial Regex GoToMeetingLinkRegex();

    [GeneratedRegex(@"https://([a-z0-9-]+\.)*(gotowebinar\.com|goto\.com/webinar)/[^\s""'<>]+", RegexOptions.IgnoreCase)]
    internal static partial Regex GoToWebinarLinkRegex();

    /// <summary>
    /// The \b means the code, such as abc-defg-hij, must end at a word boundary.
    /// </summary>
    [GeneratedRegex(@"https://meet\.google\.com/[a-z]{3,4}-[a-z]{4}-[a-z]{3,4}\b[^\s""'<>]*", RegexOptions.IgnoreCase)]
    internal static partial Regex GoogleMeetLinkRegex();

    [GeneratedRegex(@"https://teams\.(microsoft|live)\.com/(l/meetup-join|meet)/[^\s""'<>]+", RegexOptions.IgnoreCase)]
    internal static partial Regex TeamsLinkRegex();
}
