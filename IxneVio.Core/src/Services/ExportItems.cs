using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Ein Konto im Einstellungs-Paket: die Geheimnisse stehen lesbar daneben, weil der
/// Schlüssel dieses Geräts am Ziel nicht gilt.</summary>
public sealed class ExportAccount
{
    public MailAccount Account { get; set; } = new();

    public string Password { get; set; } = string.Empty;

    public string SmtpPassword { get; set; } = string.Empty;

    public string GoogleRefreshToken { get; set; } = string.Empty;

    public string GoogleClientSecret { get; set; } = string.Empty;
}

/// <summary>Eine Regel im Einstellungs-Paket; ihr Zielordner steht als Pfad im Konto.</summary>
public sealed class ExportRule
{
    public MailRule Rule { get; set; } = new();

    public string FolderAccountId { get; set; } = string.Empty;

    /// <summary>Pfad des Zielordners (<see cref="SettingsTransfer.PathOf"/>); leer = keiner.</summary>
    public string FolderPath { get; set; } = string.Empty;
}

/// <summary>Ergebnis eines iCalendar-Imports.</summary>
public sealed class IcsImportResult
{
    public int Created { get; set; }

    public int Updated { get; set; }

    public int Deleted { get; set; }

    public int Skipped { get; set; }

    public List<string> Warnings { get; } = new();
}
