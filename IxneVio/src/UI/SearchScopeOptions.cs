/*
 * Applies a caller-supplied change to the main form's options and saves them to the session's
 * store. Failures are logged, not shown.
 */
using System;
using System.Windows.Forms;

using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using L = WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Suchbereich in den Optionen merken.</summary>
public static class SearchScopeOptions
{
    /// <summary>
    /// apply runs synchronously. The caller regains control before the save finishes.
    /// </summary>
    public static async void Save(MainForm host, Action<AppOptions> apply)
    {
        try
        {
            apply(host.Options);
            await host.Options.SaveAsync(host.Session.Store);
        }
        catch (Exception ex) { Log.Error("Suchbereich speichern", ex); }
    }
}
