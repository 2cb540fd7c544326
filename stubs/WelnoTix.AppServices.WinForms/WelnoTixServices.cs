// Stand-in for WelnoTix.AppServices.WinForms.WelnoTixServices, the vendor's WinForms glue for licence and feedback board
// (no registry serves it). It is built over the licence stand-in (every activation and server check refuses, no key is
// made; the program runs unlicensed with its start reminders) and the feedback stand-in (the board lives on this
// machine). Only the members the Windows front end calls.
using System.Drawing;
using WelnoTix.Feedback.Client;
using WelnoTix.Licensing;

namespace WelnoTix.AppServices.WinForms;

/// <summary>Welche Herstellerdienste ein Programm anbietet.</summary>
[Flags]
public enum AppFeatures
{
    None = 0,
    License = 1,
    Feedback = 2,
    All = License | Feedback
}

/// <summary>Wer Rückmeldungen senden darf und wie er sich ausweist.</summary>
public enum FeedbackAccess
{
    /// <summary>Ohne Bestätigung: die Meldungen laufen unter der Kennung dieses Geräts.</summary>
    Disabled,
    /// <summary>Mit einer per Code bestätigten E-Mail-Adresse.</summary>
    Email,
    /// <summary>Nur mit gültiger Lizenz.</summary>
    LicenseKey
}

/// <summary>Eine Mail an den Hersteller (Rückmeldung ohne Server, Lizenzanforderung), gesendet über ein Konto des Programms.</summary>
public sealed record VendorMail(string To, string Subject, string Text, string ReplyToName, string ReplyToEmail,
    IReadOnlyList<FeedbackAttachment> Attachments);

/// <summary>Die Angaben, aus denen die Herstellerdienste eines Programms gebildet werden.</summary>
public sealed class WelnoTixServicesOptions
{
    public string Product { get; set; } = string.Empty;
    public string AppName { get; set; } = string.Empty;
    public string Vendor { get; set; } = "WelnoTix.at";
    public AppFeatures Features { get; set; } = AppFeatures.All;
    /// <summary>Der Lizenzserver.</summary>
    public string ServerUrl { get; set; } = string.Empty;
    /// <summary>Der Server der Rückmeldungen.</summary>
    public string SupportUrl { get; set; } = string.Empty;
    public string DataFolder { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public FeedbackAccess FeedbackAccess { get; set; } = FeedbackAccess.Email;
    public LicenseClientOptions License { get; set; } = new();
    /// <summary>Adresse für Lizenzanforderungen per E-Mail.</summary>
    public string LicenseAddress { get; set; } = "license@vendor.example";
    /// <summary>Adresse für Rückmeldungen per E-Mail, wenn der Server nicht erreichbar ist.</summary>
    public string SupportAddress { get; set; } = "support@vendor.example";
    public Icon? Icon { get; set; }
    public Image? Logo { get; set; }
    public Color AccentColor { get; set; } = Color.FromArgb(15, 108, 189);
    public bool IsDemo { get; set; }
    /// <summary>Schlägt Name und Adresse des Anwenders vor (z.B. aus seinem ersten Versandkonto).</summary>
    public Func<Task<(string Name, string Email)?>>? SuggestContactAsync { get; set; }
    /// <summary>Sendet eine Mail an den Hersteller; liefert, worüber gesendet wurde, oder <c>null</c>.</summary>
    public Func<VendorMail, Task<string?>>? SendMailAsync { get; set; }
    public Action<string, Exception?>? Log { get; set; }
}

/// <summary>Lizenz und Rückmeldungen eines Programms mit ihren WinForms-Fenstern.</summary>
public sealed class WelnoTixServices
{
    public WelnoTixServices(WelnoTixServicesOptions options)
    {
        Options = options;
        if (!options.Features.HasFlag(AppFeatures.License)) return;

        var license = options.License;
        if (license.Product.Length == 0) license.Product = options.Product;
        if (license.AppName.Length == 0) license.AppName = options.AppName;
        if (license.ServerUrl.Length == 0) license.ServerUrl = options.ServerUrl;
        if (license.DataFolder.Length == 0) license.DataFolder = options.DataFolder;
        if (license.RequestAddress.Length == 0) license.RequestAddress = options.LicenseAddress;
        license.Log ??= options.Log;
        License = new LicenseClient(license);
    }

    public WelnoTixServicesOptions Options { get; }

    /// <summary>Der Lizenz-Client; <c>null</c>, wenn das Programm keine Lizenz kennt.</summary>
    public LicenseClient? License { get; }

    internal void Log(string text, Exception? ex = null) => Options.Log?.Invoke(text, ex);

    /// <summary>Zählt den Programmstart und gleicht die Lizenz im Hintergrund ab; <c>true</c>, wenn an die Lizenz erinnert werden soll.</summary>
    public bool Start()
    {
        if (License is null || Options.IsDemo) return false;
        try
        {
            var remind = License.CountStart();
            _ = Task.Run(() => License.RefreshAsync());
            return remind;
        }
        catch (Exception ex)
        {
            Log("Lizenz beim Programmstart", ex);
            return false;
        }
    }

    /// <summary>Das Lizenzfenster, noch nicht angezeigt.</summary>
    public Form CreateLicenseDialog()
        => new LicenseDialog(this, License ?? throw new InvalidOperationException("Dieses Programm hat keine Lizenz."));

    /// <summary>Zeigt das Lizenzfenster; <c>true</c>, wenn eine Anforderung gesendet oder ein Schlüssel eingetragen wurde.</summary>
    public bool ShowLicense(IWin32Window? owner)
    {
        if (License is null) return false;
        using var dialog = CreateLicenseDialog();
        return dialog.ShowDialog(owner) == DialogResult.OK;
    }

    /// <summary>
    /// Die Identität für Rückmeldungen: mit gültiger Lizenz die Lizenz, sonst nach <see cref="FeedbackAccess"/>
    /// (<c>null</c>, wenn eine Lizenz verlangt wird).
    /// </summary>
    public FeedbackIdentity? CreateFeedbackIdentity()
    {
        if (License?.ValidLicense(License.Load()) is { } valid)
            return FeedbackIdentity.License(valid.Item2.Email, valid.Item1);
        return Options.FeedbackAccess switch
        {
            FeedbackAccess.LicenseKey => null,
            FeedbackAccess.Email => FeedbackIdentity.VerifiedEmail(Options.DataFolder, Options.Product),
            _ => FeedbackIdentity.Device(Options.DataFolder)
        };
    }

    /// <summary>Die Oberfläche einer Tafel (Vorschläge, Support).</summary>
    public FeedbackUi CreateFeedbackUi(FeedbackBoard board = FeedbackBoard.Feedback)
    {
        var data = License?.Load();
        var identity = CreateFeedbackIdentity();
        var client = new FeedbackClient(new FeedbackClientOptions
        {
            ServerUrl = Options.SupportUrl,
            Product = Options.Product,
            Identity = identity,
            Board = board,
            AppVersion = Options.AppVersion
        });
        var texts = FeedbackTexts.For(board);
        string? unavailable = null;
        if (!Options.Features.HasFlag(AppFeatures.Feedback))
            unavailable = L.T("{0} sind in dieser Installation nicht möglich.", texts.Caption);
        else if (identity is null)
            unavailable = L.T("{0} sind in dieser Installation nur mit Lizenz möglich.", texts.Caption)
                          + L.T(" Den Lizenzschlüssel tragen Sie unter „Hilfe → Lizenz“ ein.");
        return new FeedbackUi(this, client, texts)
        {
            DefaultName = data is null ? string.Empty : data.Name.Length > 0 ? data.Name : data.Company,
            DefaultEmail = data?.Email ?? string.Empty,
            UnavailableMessage = unavailable
        };
    }

    public bool ShowSubmit(IWin32Window? owner, FeedbackBoard board = FeedbackBoard.Feedback) => CreateFeedbackUi(board).ShowSubmit(owner);

    public void ShowMine(IWin32Window? owner, FeedbackBoard board = FeedbackBoard.Feedback) => CreateFeedbackUi(board).ShowMine(owner);

    public void ShowVotes(IWin32Window? owner) => CreateFeedbackUi(FeedbackBoard.Suggestion).ShowVotes(owner);

    public Task<bool> IsVotingOfferedAsync() => CreateFeedbackUi(FeedbackBoard.Suggestion).IsVotingOfferedAsync();

    public Task PromptOpenVotesAsync(IWin32Window? owner) => CreateFeedbackUi(FeedbackBoard.Suggestion).PromptOpenVotesAsync(owner);

    /// <summary>Sendet eine Mail an den Hersteller über das Programm; <c>null</c>, wenn es keinen Weg dafür gibt.</summary>
    internal async Task<string?> SendMailAsync(VendorMail mail)
        => Options.SendMailAsync is { } send ? await send(mail) : null;
}
