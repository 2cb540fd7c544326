/*
 * Sets a WinForms timer to the smallest sync interval among enabled non-local accounts and starts
 * it if it is stopped.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Takt des Hintergrundabfragers nach den Konten: deren kleinstes Intervall, mindestens eine Minute.</summary>
internal static class PeriodicRefresh
{
    public static void Apply(System.Windows.Forms.Timer timer, IEnumerable<MailAccount> accounts)
    {
        // Each interval is raised to at least 1 minute, and no qualifying account gives 1 minute.
        // Intervals of 5 and 15 give 5 * 60000 = 300000 ms.
        var interval = accounts
                           .Where(a => a.Enabled && a.Kind != AccountKind.Local)
                           .Select(a => Math.Max(1, a.SyncIntervalMinutes))
                           .DefaultIfEmpty(1)
                           .Min() *
                       60_000;
        if (timer.Interval != interval)
            timer.Interval = interval;
        if (!timer.Enabled)
            timer.Start();
    }

    public static async Task ApplyAsync(System.Windows.Forms.Timer timer, ProfileSession session)
    {
        try
        {
            // Errors while loading the accounts are logged, and the timer keeps its previous
            // setting.
            Apply(timer, await session.Accounts.GetAllAsync());
        }
        catch (Exception ex)
        {
            Log.Error("Aktualisierungsintervall", ex);
        }
    }
}
