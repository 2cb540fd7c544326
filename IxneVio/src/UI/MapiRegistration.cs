using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using Microsoft.Win32;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Registrierung als MAPI-Mail-Hülle und als Standard-Mailprogramm.
/// Die Hülle ist ein Nur-Host ohne eigene Oberfläche: Sie startet den normalen
/// Kommando-Weg (Primärinstanz wird benutzt, erste Instanz startet das Programm)
/// und überträgt die Verfassen-Anfrage – Anwender merken die Hülle nicht.
/// </summary>
public static class MapiRegistration
{
    private const string ClientName = "IxneVio";
    private const string MailClientsKey = @"Software\Clients\Mail";

    /// <summary>Vom Setup eingetragen (HKLM) – ohne den Zusatz-Schritt im Setup false.</summary>
    public static bool IsInstalled
    {
        get
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey($@"{MailClientsKey}\{ClientName}");
            // Installed only if the setup's value exists and the file it names, after expanding
            // variables, is present.
            return key?.GetValue("DLLPathEx") is string path
                   && File.Exists(Environment.ExpandEnvironmentVariables(path));
        }
    }

    /// <summary>Als Standard-Mailprogramm dieses Benutzers.</summary>
    public static bool IsDefault
    {
        get
        {
            using RegistryKey? user = Registry.CurrentUser.OpenSubKey(MailClientsKey);
            // A non-empty per-user default decides alone; the machine value counts only when the
            // user has none.
            if (user?.GetValue(null) is string own && !string.IsNullOrEmpty(own))
            {
                return string.Equals(own, ClientName, StringComparison.OrdinalIgnoreCase);
            }

            using RegistryKey? machine = Registry.LocalMachine.OpenSubKey(MailClientsKey);
            return string.Equals(machine?.GetValue(null) as string, ClientName,
                StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Trägt das Programm als Standard-Mailprogramm dieses Benutzers ein bzw. –
    /// statt den Rechner-Standard fremder Programme umzubiegen – nimmt einen nur von
    /// diesem Programm eingetragenen Standard zurück.
    /// Ein HKCU-Standard hat Vorrang vor HKLM.
    /// </summary>
    public static void SetDefault(bool enabled)
    {
        using RegistryKey user = Registry.CurrentUser.CreateSubKey(MailClientsKey)!;
        if (enabled)
        {
            user.SetValue(null, ClientName);
        }
        else if (string.Equals(user.GetValue(null) as string, ClientName,
                     StringComparison.OrdinalIgnoreCase))
        {
            // Deleting the default value falls back to the machine default, since the user key
            // then has no own value.
            user.DeleteValue(string.Empty, throwOnMissingValue: false);
        }

        // The log names the machine default when disabling, even if the user value belonged to
        // another program and was kept.
        Log.Info($"MAPI-Standardprogramm für diesen Benutzer: {(enabled ? ClientName : L.T("Vorgabe des Rechners"))}");
    }
}
