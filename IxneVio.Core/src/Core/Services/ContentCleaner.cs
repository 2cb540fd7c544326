using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Core.Services;

public static partial class ContentCleaner
{
    // Greetings — German, English, French, Russian, Chinese, Polish, Hungarian
    [GeneratedRegex(@"^(?:mit\s+(?:den\s+)?(?:freundlichen|besten|herzlichen|lieben)\s+grü(?:ß|ss)en|(?:freundliche|liebe|viele|beste|herzliche|schöne|sonnige)\s+grü(?:ß|ss)e|grü(?:ß|ss)e|lg|glg|mfg|vg|bg|(?:best|kind|warm)(?:\s+regards)?|regards|best\s+wishes|cheers|(?:many\s+)?thanks(?:\s+and\s+regards)?|cordialement|bien\s+(?:à\s+vous|cordialement)|amicalement|с\s+уважением|всего\s+доброго|此致|祝好|pozdrawiam(?:\s+serdecznie)?|z\s+poważaniem|üdvözlettel|tisztelettel|-{2,}|_{3,})\s*[,!.]?\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex ClosingPhraseRegex();
}
