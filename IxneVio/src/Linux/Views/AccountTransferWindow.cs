/*
 * Lets the user pick mail accounts, optionally with signatures, and shows them as a rotating
 * series of QR codes protected by a short one-time code. LoadAsync reads the accounts, signatures,
 * folder tree and options from the profile session, builds one checkbox per account and triggers
 * the first GenerateAsync. Every checkbox change, the signature box, the new-code button and the
 * expiry of the validity time run GenerateAsync again, which builds and encodes the parts on a
 * background thread. A generation counter discards results from runs that have since been
 * superseded, and two timers count down the validity and cycle the parts.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;
using QRCoder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AccountTransferWindow : Window
{
    /// <summary>
    /// Konten aufs Handy übertragen: die angehakten Konten mit Einstellungen,
    /// auf Wunsch dazu Signaturen samt Einstellungen. Die QR-Codes
    /// verschlüsseln mit einem frischen Einmalcode – wer den Code nicht kennt,
    /// kommt nicht an die Kennwörter.
    /// </summary>
    private readonly ProfileSession? _session;

    /// <summary>
    /// Shown on the validity line only when signatures had to be left out.
    /// </summary>
    private static IBrush Danger => AppTheme.Brush("Danger");
    private List<MailAccount> _accounts = new();
    private readonly List<CheckBox> _checks = new();
    private List<SignatureItem> _signatures = new();
    /// <summary>
    /// Shrunk signature lists keyed by scale; this is locked because Shrunk runs on the background
    /// thread inside GenerateAsync.
    /// </summary>
    private readonly Dictionary<double, List<SignatureItem>> _shrunk = new();
    private bool _autoSignature;
    private MailFolderTree? _tree;
    private string _note = string.Empty;
    private DateTime _validUntilUtc;
    /// <summary>
    /// Increased by each GenerateAsync call; a run whose number is no longer current throws away
    /// its result.
    /// </summary>
    private int _generation;
    /// <summary>
    /// The window owns these bitmaps, and ClearParts disposes them before new ones are added or
    /// when the window closes.
    /// </summary>
    private readonly List<Bitmap> _parts = new();
    private int _partIndex;
    /// <summary>
    /// The original foreground, kept so that the text can go back to it after the Danger colour.
    /// </summary>
    private IBrush? _validBrush;
    private readonly DispatcherTimer _validTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly DispatcherTimer _partsTimer = new() { Interval = TimeSpan.FromMilliseconds(700) };

    public AccountTransferWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The parameterless constructor leaves _session null, so LoadAsync then does nothing.
    /// </summary>
    public AccountTransferWindow(ProfileSession session) : this()
    {
        _session = session;
        UiText.Apply(this);
        _validBrush = ValidText.Foreground;
        _validTimer.Tick += async (_, _) => await ValidTickAsync();
        // This cycles through the parts, so with three parts the index runs 0, 1, 2, 0.
        _partsTimer.Tick += (_, _) =>
        {
            if (_parts.Count < 2)
            {
                return;
            }
            _partIndex = (_partIndex + 1) % _parts.Count;
            QrImage.Source = _parts[_partIndex];
        };

        SignaturesBox.IsCheckedChanged += async (_, _) => await GenerateAsync();
        NewCodeButton.Click += async (_, _) => await GenerateAsync();
        CloseButton.Click += (_, _) => Close();
        Opened += async (_, _) => await LoadAsync();
        // Stops both timers and releases the bitmaps; a GenerateAsync still running afterwards
        // sees IsVisible false and adds nothing.
        Closed += (_, _) =>
        {
            _validTimer.Stop();
            _partsTimer.Stop();
            QrImage.Source = null;
            ClearParts();
        };
    }

    private async Task LoadAsync()
    {
        if (_session == null)
        {
            return;
        }
        try
        {
            var accounts = await _session.Accounts.GetAllAsync();
            _accounts = accounts
                .OrderBy(a => a.SortOrder)
                .ToList();
            // Accounts of the Microsoft365 kind with an empty login name have it fetched and set
            // on the in-memory account before the transfer is built.
            foreach (var graph in _accounts.Where(a =>
                         a.Kind == AccountKind.Microsoft365 && a.LoginName.Length == 0))
            {
                // Anmeldename nachholen, falls er beim Neuanlegen noch nicht
                // feststand.
                graph.LoginName = await GraphAuth.GetLoginNameAsync(graph, _session.Settings);
            }
            _signatures = await _session.Items.GetSignaturesAsync();
            _tree = await MailFolderTree.LoadAsync(_session);
            _autoSignature = (await AppOptions.LoadAsync(_session.Store)).AutoSignature;
        }
        catch (Exception ex)
        {
            // After an error no checkboxes are built and no code is generated.
            await Dialogs.ErrorAsync(this, L.T("Konten übertragen"), ex);
            return;
        }
        foreach (var account in _accounts)
        {
            // Each checkbox starts with the account's Enabled state, and its index in _checks
            // matches the account's index in _accounts, which GenerateAsync relies on.
            var check = new CheckBox { Content = Describe(account), IsChecked = account.Enabled };
            check.IsCheckedChanged += async (_, _) => await GenerateAsync();
            _checks.Add(check);
            AccountsPanel.Children.Add(check);
        }
        await GenerateAsync();
    }

    private static string Describe(MailAccount a)
    {
        // Every kind other than Pop3 and Microsoft365 is labelled IMAP.
        var kind = a.Kind switch
        {
            AccountKind.Pop3 => "POP3",
            AccountKind.Microsoft365 => "Microsoft 365",
            _ => "IMAP"
        };
        return a.EmailAddress.Length > 0 && a.EmailAddress != a.DisplayName
            ? $"{a.DisplayName} ({kind}, {a.EmailAddress})"
            : $"{a.DisplayName} ({kind})";
    }

    private async Task ValidTickAsync()
    {
        var left = _validUntilUtc - DateTime.UtcNow;
        // At expiry a new code and new QR codes replace the old ones instead of the countdown
        // stopping.
        if (left <= TimeSpan.Zero)
        {
            await GenerateAsync();
            return;
        }
        // Shows the Minutes and Seconds parts, so 4 min 7 s left reads "4:07", after any note from
        // GenerateAsync.
        ValidText.Text = _note + L.T("Gültig noch {0}:{1:00} Minuten – danach entsteht ein neuer Code.",
            left.Minutes, left.Seconds);
    }

    private async Task GenerateAsync()
    {
        var generation = ++_generation;
        _validTimer.Stop();
        _partsTimer.Stop();
        // Pairs accounts and checkboxes by index; the Count check covers the time before LoadAsync
        // has built the checkboxes.
        var selected = _accounts.Where((_, i) => _checks.Count > i && _checks[i].IsChecked == true).ToList();
        if (selected.Count == 0)
        {
            QrImage.Source = null;
            ClearParts();
            CodeText.Text = "––– –––";
            ValidText.Foreground = _validBrush;
            ValidText.Text = L.T("Bitte mindestens ein Konto anhaken.");
            return;
        }
        // Each run makes a fresh code, so every toggle, button press or expiry replaces the code
        // that was shown.
        var code = AccountTransfer.NewCode();
        // The checkbox and the field are read here on the UI thread, and only these locals are
        // used inside Task.Run.
        var withSignatures = SignaturesBox.IsChecked == true;
        var autoSignature = _autoSignature;
        // Aufbau und Codieren in den Hintergrund: Signaturen schrumpfen und
        // QR-Codes für mehrere Konten werden erzeugt – das soll die
        // Oberfläche nicht einfrieren.
        List<byte[]> pngs;
        List<string> omitted;
        try
        {
            (pngs, omitted) = await Task.Run(() =>
            {
                // Shrunk is passed as a method group, so any call to it runs on the background
                // thread.
                var (parts, omittedNames) = AccountTransfer.BuildParts(selected, _signatures, Shrunk, code, withSignatures, autoSignature, _tree);
                // More than 60 parts comes back as an empty list, which the display below reports
                // as too many accounts. This limit must match AccountTransfer.MaxParts (60), the limit BuildParts uses.
                return (parts.Count > 60
                    ? new List<byte[]>()   // Meldung unten
                    : parts.Select(QrPng).ToList(), omittedNames);
            });
        }
        catch (Exception ex)
        {
            // Errors from a run that has already been superseded are dropped without a dialog.
            if (generation == _generation)
            {
                await Dialogs.ErrorAsync(this, L.T("Konten übertragen"), ex);
            }
            return;
        }
        if (generation != _generation || !IsVisible)
        {
            // Ein neuerer Wurf ist unterwegs oder das Fenster zu, während die
            // QR-Codes noch erzeugt wurden – auf den nächsten warten (nach dem
            // Schließen läuft nichts mehr, die Timer sind gestoppt).
            return;
        }
        // The old bitmaps are removed only once a current result exists, so a stale run never
        // clears a valid display.
        QrImage.Source = null;
        ClearParts();
        if (pngs.Count == 0)
        {
            CodeText.Text = "––– –––";
            ValidText.Foreground = _validBrush;
            ValidText.Text = L.T("Zu viele Konten für die Übertragung – bitte weniger anhaken und nacheinander übertragen.");
            return;
        }
        foreach (var png in pngs)
        {
            // Each PNG is decoded into a bitmap, which is kept in _parts until ClearParts.
            _parts.Add(new Bitmap(new MemoryStream(png)));
        }
        _partIndex = 0;
        QrImage.Source = _parts[0];
        // At 700 ms per part, five parts repeat every 3.5 seconds; a single part needs no timer.
        if (_parts.Count > 1)
        {
            _partsTimer.Start();
        }
        // Splits the code after its third character for reading, so "abcdef" shows as "abc def".
        CodeText.Text = code[..3] + " " + code[3..];
        _validUntilUtc = DateTime.UtcNow + AccountTransfer.Validity;
        // A warning about omitted signatures takes precedence over the hint about alternating
        // codes; a single complete part gets no note.
        _note = omitted.Count > 0
            ? (omitted.Count == 1
                  ? L.T("Die Signatur „{0}“ ist zu groß für die Übertragung und wird nicht übertragen. ", omitted[0])
                  : L.T("Die Signaturen {0} sind zu groß für die Übertragung und werden nicht übertragen. ",
                      string.Join(", ", omitted.Select(n => "„" + n + "“"))))
            : _parts.Count > 1 ? L.T("{0} QR-Codes wechseln sich ab – das Handy einfach daraufhalten, bis alle gelesen sind. ", _parts.Count) : string.Empty;
        ValidText.Foreground = omitted.Count > 0 ? Danger : _validBrush;
        // Runs one tick at once so the countdown appears without waiting a second for the timer.
        await ValidTickAsync();
        _validTimer.Start();
    }

    /// <summary>
    /// Die Signaturen mit verkleinerten Bildern, nach Stufe zwischengespeichert.
    /// </summary>
    private List<SignatureItem> Shrunk(double scale)
    {
        lock (_shrunk)
        {
            // A scale is shrunk once, and later calls with the same scale return the cached list.
            if (!_shrunk.TryGetValue(scale, out var items))
            {
                // The copies carry Id, Name and HTML with shrunk images, and the original
                // _signatures stay unchanged.
                items = _signatures.Select(s => new SignatureItem
                {
                    Id = s.Id,
                    Name = s.Name,
                    Html = TransferImages.Shrink(s.Html, scale)
                }).ToList();
                _shrunk[scale] = items;
            }
            return items;
        }
    }

    /// <summary>
    /// Ein QR-Code als PNG: Schwarz auf Weiß, 8 Pixel je Modul, mit Ruhezone.
    /// </summary>
    private static byte[] QrPng(string text)
    {
        using var generator = new QRCodeGenerator();
        // Error correction level M lets a reader recover about 15 percent of damaged codewords.
        using var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
        return new PngByteQRCode(data).GetGraphic(8, drawQuietZones: true);
    }

    private void ClearParts()
    {
        // Callers set QrImage.Source to null first, so the image never shows a disposed bitmap.
        foreach (var bitmap in _parts)
        {
            bitmap.Dispose();
        }
        _parts.Clear();
    }
}
