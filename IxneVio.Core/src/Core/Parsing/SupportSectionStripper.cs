using System;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Core.Parsing;

/// <summary>
/// Pure string helper: strips the clearly demarcated WelnoTix support block
/// (&lt;p data-dc-support&gt;…&lt;/p&gt;) from HTML before it is embedded in a reply.
/// Not a DOM editor — it only removes that exact block, by design, nothing else.
/// </summary>
public static partial class SupportSectionStripper
{
    [GeneratedRegex(@"<p[^>]*data-dc-support[^>]*>.*?</p>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex DataDcSupportParagraphRegex();

    public static string Strip(string? html)
    {
        if (string.IsNullOrEmpty(html)) return html ?? string.Empty;
        return DataDcSupportParagraphRegex().Replace(html, string.Empty);
    }
}
