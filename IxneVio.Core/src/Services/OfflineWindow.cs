using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Pro Konto wählbares Offline-Fenster: wie weit zurück Daten lokal vorgehalten werden. Ein Fenster gibt es
/// nur für synchronisierende Kontoarten (IMAP, Microsoft 365, Exchange, JMAP); alle übrigen sind unbegrenzt.
/// </summary>
public static class OfflineWindow
{
    /// <summary>
    /// Fenster in Tagen. Ein Tageswert ab 0 gilt unmittelbar, 0 bedeutet unbegrenzt. Ist kein Tageswert gesetzt,
    /// wird ein Monatswert mit durchschnittlich 30,44 Tagen je Monat umgerechnet; sonst 0.
    /// </summary>
    public static int Days(MailAccount account)
    {
        // A negative OfflineDays means no day value is set, so only then does the month value
        // count; 0 is a real choice and means unlimited.
        if (account.OfflineDays >= 0)
        {
            return account.OfflineDays;
        }

        // Months become days at 30.44 per month and are rounded, so 6 months give 183 days and 24
        // months give 731; zero or negative months give 0, which is unlimited.
        return account.OfflineMonths > 0 ? (int)Math.Round(account.OfflineMonths * 30.44) : 0;
    }

    /// <summary>Ob das Konto ein begrenztes Offline-Fenster hat.</summary>
    public static bool IsLimited(MailAccount account) => account.Kind is AccountKind.Imap or AccountKind.Microsoft365
            or AccountKind.ExchangeActiveSync or AccountKind.ExchangeMapiHttp or AccountKind.ExchangeEws
            or AccountKind.Jmap
        && Days(account) > 0;

    /// <summary>
    /// Frühestes Datum des Fensters in UTC (Tagesbeginn); <see cref="Unlimited"/>, wenn unbegrenzt oder wenn die
    /// Kontoart kein Fenster kennt. Monate werden hier als Kalendermonate zurückgerechnet.
    /// </summary>
    public static DateTime SinceUtc(MailAccount account, DateTime nowUtc)
    {
        // Account kinds that do not sync keep all data, whatever day or month values they carry.
        if (account.Kind is not (AccountKind.Imap or AccountKind.Microsoft365
            or AccountKind.ExchangeActiveSync or AccountKind.ExchangeMapiHttp or AccountKind.ExchangeEws
            or AccountKind.Jmap))
        {
            return Unlimited;
        }

        if (account.OfflineDays >= 0)
        {
            // The days are counted back from the start of today in UTC, so 7 days at 15:00 on the
            // 10th give midnight on the 3rd.
            return account.OfflineDays != 0 ? nowUtc.Date.AddDays(-account.OfflineDays) : Unlimited;
        }

        // Unlike Days, this goes back by calendar months, so the result can differ by a day or two
        // from the rounded day count.
        return account.OfflineMonths > 0 ? nowUtc.Date.AddMonths(-account.OfflineMonths) : Unlimited;
    }

    /// <summary>
    /// Bereich des Kalenders: Beginn mindestens einen Monat und höchstens fünf Jahre zurück, Ende 18 Monate voraus.
    /// </summary>
    public static (DateTime Since, DateTime Until) CalendarRange(MailAccount account, DateTime nowUtc)
    {
        var heute = nowUtc.Date;
        var since = SinceUtc(account, nowUtc);
        // Clamping to one month back keeps recent appointments visible even when the mail window
        // is shorter, for example 3 days.
        if (since > heute.AddMonths(-1)) since = heute.AddMonths(-1);
        // The Unlimited date falls before this bound, so an unlimited account gets exactly five
        // years of calendar history.
        if (since < heute.AddYears(-5)) since = heute.AddYears(-5);
        return (since, heute.AddMonths(18));
    }

    /// <summary>Datum, das für „unbegrenzt“ steht.</summary>
    public static readonly DateTime Unlimited = new(1990, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>Wählbare Tageszahlen; 0 steht für unbegrenzt.</summary>
    public static readonly int[] ChoiceDays = [3, 7, 14, 30, 91, 182, 365, 730, 1826, 0];
}
