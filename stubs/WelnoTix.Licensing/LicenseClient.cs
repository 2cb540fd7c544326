// Stand-in for WelnoTix.Licensing.LicenseClient, the client of the vendor's licence server (no registry serves it).
// It keeps the licence request data and the start counter on this machine; every activation and every check against
// the server refuses, so the program runs unlicensed as its own code allows. No key is made or accepted.
using System.Text.Json;

namespace WelnoTix.Licensing;

/// <summary>Einstellungen des Lizenz-Clients.</summary>
public sealed class LicenseClientOptions
{
    public string Product { get; set; } = string.Empty;
    public string AppName { get; set; } = string.Empty;
    public string ServerUrl { get; set; } = string.Empty;
    public string DataFolder { get; set; } = string.Empty;
    public string KeyPrefix { get; set; } = string.Empty;
    public string MachineKey { get; set; } = string.Empty;
    public string MachineEmail { get; set; } = string.Empty;
    public Func<string?>? LegacyKeyReader { get; set; }
    public string RequestAddress { get; set; } = string.Empty;
    public Action<string, Exception?>? Log { get; set; }
}

/// <summary>Die gespeicherten Angaben der Lizenzanforderung.</summary>
public sealed class LicenseData
{
    public string Name { get; set; } = string.Empty;
    public string Company { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Plan { get; set; } = string.Empty;
    public DateTime? RequestedUtc { get; set; }
    public string Key { get; set; } = string.Empty;
    public string KeyEmail { get; set; } = string.Empty;
    public int Starts { get; set; }
}

/// <summary>Angaben eines Lizenzschlüssels.</summary>
public sealed record LicenseKeyInfo(string Email, DateTime? ValidUntilUtc);

/// <summary>Eine Lizenzform des Servers.</summary>
public sealed record LicensePlanInfo(string Id, string Name, string Description, bool IsDefault, bool RequiresPayment, int TrialDays)
{
    public override string ToString() => Name;
}

/// <summary>Antwort auf eine Lizenzanforderung.</summary>
public sealed record LicenseRequestResult(bool Sent, bool PaymentRequired, string? Error);

/// <summary>Schlüssel früherer Versionen.</summary>
public static class DcLicense
{
    /// <summary>Liest einen Schlüssel einer früheren Version; diese Ablage gibt es hier nicht.</summary>
    public static string? ReadLegacyKey() => null;
}

/// <summary>Client des Lizenzservers (Stand-in: lehnt jede Aktivierung und Prüfung ab).</summary>
public sealed class LicenseClient
{
    /// <summary>Nach so vielen Starts ohne Lizenz erinnert das Programm an die Lizenz.</summary>
    const int ReminderInterval = 10;

    readonly LicenseClientOptions _options;

    public LicenseClient(LicenseClientOptions options) => _options = options;

    string DataFile => Path.Combine(_options.DataFolder.Length > 0 ? _options.DataFolder : AppContext.BaseDirectory,
        (_options.Product.Length > 0 ? _options.Product : "app") + ".license.json");

    /// <summary>Ob ein Lizenzserver eingetragen ist.</summary>
    public bool IsConfigured => !string.IsNullOrWhiteSpace(_options.ServerUrl);

    /// <summary>Ob ein gültiger Schlüssel vorliegt: ohne Lizenzserver nie.</summary>
    public bool IsLicensed => ValidLicense(Load()) is not null;

    public LicenseData Load()
    {
        try
        {
            if (File.Exists(DataFile))
                return JsonSerializer.Deserialize<LicenseData>(File.ReadAllText(DataFile)) ?? new LicenseData();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            _options.Log?.Invoke("Lizenzdaten lesen", ex);
        }
        return new LicenseData();
    }

    public void Save(LicenseData data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DataFile)!);
        File.WriteAllText(DataFile, JsonSerializer.Serialize(data));
    }

    /// <summary>Zählt den Programmstart; <c>true</c>, wenn an die Lizenz erinnert werden soll.</summary>
    public bool CountStart()
    {
        var data = Load();
        data.Starts++;
        Save(data);
        return !IsLicensed && data.Starts % ReminderInterval == 0;
    }

    /// <summary>Abgleich mit dem Lizenzserver: der Server lehnt ab, es ändert sich nichts.</summary>
    public Task<bool> RefreshAsync(bool fetchKey = false)
    {
        if (IsConfigured)
            _options.Log?.Invoke("Lizenzabgleich abgelehnt: kein Lizenzserver verfügbar", null);
        return Task.FromResult(false);
    }

    public Task<IReadOnlyList<LicensePlanInfo>> GetPlansAsync()
        => Task.FromException<IReadOnlyList<LicensePlanInfo>>(new HttpRequestException("Der Lizenzserver ist nicht erreichbar."));

    public Task<LicenseRequestResult> RequestAsync(LicenseData data, string email, string appVersion, string? plan)
        => Task.FromException<LicenseRequestResult>(new HttpRequestException("Der Lizenzserver ist nicht erreichbar."));

    /// <summary>Die Adresse, für die eine gültige Lizenz besteht: keine.</summary>
    public string? LicensedEmail(LicenseData data) => ValidLicense(data)?.Item2.Email;

    /// <summary>Der eingetragene Schlüssel: ohne Lizenzserver wird keiner anerkannt.</summary>
    public LicenseKeyInfo? KeyInfo(LicenseData data) => null;

    /// <summary>Der Schlüssel einer gültigen Lizenz: keiner.</summary>
    public string? ValidKey(LicenseData data) => ValidLicense(data)?.Item1;

    /// <summary>Schlüssel und Angaben einer gültigen Lizenz: keine.</summary>
    public (string, LicenseKeyInfo)? ValidLicense(LicenseData data) => null;

    /// <summary>Ob der Text die Form eines Schlüssels hat (Präfix, Bindestrich, Buchstaben und Ziffern).</summary>
    public bool LooksLikeKey(string? key)
        => !string.IsNullOrEmpty(key)
           && key.StartsWith(_options.KeyPrefix + "-", StringComparison.OrdinalIgnoreCase)
           && key.Length >= _options.KeyPrefix.Length + 17
           && key.All(c => char.IsAsciiLetterOrDigit(c) || c == '-');

    /// <summary>Aktiviert einen Schlüssel: der Lizenzserver lehnt jede Aktivierung ab.</summary>
    public bool Activate(string key, string email)
    {
        _options.Log?.Invoke("Lizenzaktivierung abgelehnt", null);
        return false;
    }

    /// <summary>Der Text einer Lizenzanforderung per E-Mail.</summary>
    public string RequestText(LicenseData data, string appVersion) => string.Join(Environment.NewLine,
    [
        "Produkt: " + (_options.AppName.Length > 0 ? _options.AppName : _options.Product),
        "Version: " + appVersion,
        "Name: " + data.Name,
        "Firma: " + data.Company,
        "Anschrift: " + data.Address,
        "E-Mail: " + data.Email,
        "Lizenzform: " + data.Plan
    ]);
}
