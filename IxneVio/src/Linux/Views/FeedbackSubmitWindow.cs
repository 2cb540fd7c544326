using System.Net.Mail;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using WelnoTix.Feedback.Client;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Das Fenster zum Senden eines Vorschlags oder einer Fehlermeldung an die Entwickler.
/// </summary>
public partial class FeedbackSubmitWindow : Window, IFeedbackWindow
{
    private readonly FeedbackUi? _ui;
    private Bitmap? _screenshot;
    private string _context = string.Empty;
    private int _maxImages = 5;

    /// <summary>Nur für den Designer; ohne Bindung tut es nichts.</summary>
    public FeedbackSubmitWindow() => InitializeComponent();

    /// <param name="ui">Die Rückmeldung dieses Programms.</param>
    public FeedbackSubmitWindow(FeedbackUi ui) : this()
    {
        _ui = ui;
        UiText.Apply(this);

        FeedbackUiOptions options = ui.Options;
        FeedbackTexts texts = ui.Texts;
        Title = texts.SubmitTitle;
        TextLabel.Text = texts.TextLabel;
        KindPanel.IsVisible = ui.Client.Options.Board == FeedbackBoard.DevToDev;
        EmailHintText.Text = texts.EmailHint;
        MineLink.Content = texts.MineLink;

        // Mit Name des Programms und Herausgeber für den Menschen auch hier, vor dem Senden.
        if (options.AppName.Length > 0)
        {
            InfoText.Text = string.Format(texts.SubmitInfoFormat, options.AppName, options.Vendor);
        }

        NameBox.Text = options.DefaultName;
        EmailBox.Text = options.DefaultEmail;

        // Die eigene Identität sitzt fest: Name und E-Mail aus der Bindung, nicht tippen.
        if (ui.Client.Identity is { Email.Length: > 0 } identity)
        {
            EmailBox.Text = identity.Email;
            EmailBox.IsReadOnly = true;
            EmailHintText.Text = identity.Kind == FeedbackIdentityKind.PublisherContact
                ? Localization.L.T("Adresse Ihrer Lizenz – dort erhalten Sie auch Antworten.")
                : Localization.L.T("Ihre bestätigte Adresse – dort erhalten Sie auch Antworten.");
        }
        MineLink.IsVisible = ui.CanShowMine;

        // Whitespace-only input leaves Send disabled, matching the empty check in SendAsync.
        SuggestionInput.TextChanged += (_, _) => SendButton.IsEnabled = InputText.Length > 0;

        // Registered as tunnel so it runs before the text box's own key handling; with text in the
        // clipboard the normal paste goes ahead.
        SuggestionInput.AddHandler(KeyDownEvent, async (_, e) =>
        {
            // Strg+V ohne Text in der Zwischenablage fügt den Inhalt der Zwischenablage als Anhang ein.
            if (e.Key == Key.V && e.KeyModifiers.HasFlag(PlatformKeys.Command) && !await Attachments.ClipboardHasTextAsync())
            {
                await Attachments.PasteFromClipboardAsync();
            }
        }, RoutingStrategies.Tunnel);

        ScreenshotCheck.IsCheckedChanged += (_, _) =>
        {
            ScreenshotLink.IsEnabled = ScreenshotCheck.IsChecked == true;
            // Ticking or unticking the screenshot takes or frees one image slot for attachments.
            UpdateImageLimit();
        };
        ScreenshotLink.Click += async (_, _) => await ShowScreenshotAsync();
        MineLink.Click += async (_, _) => await ui.ShowMineAsync(this);
        SendButton.Click += async (_, _) => await SendAsync();
        CancelButton.Click += (_, _) => Close(false);
        Opened += async (_, _) => await OnOpenedAsync();
        Closed += (_, _) =>
        {
            // The bitmap belongs to this window; nulling it makes SendScreenshot false after
            // closing.
            _screenshot?.Dispose();
            _screenshot = null;
        };
    }

    /// <summary>Blendet den Link zu den eigenen Vorschlägen aus.</summary>
    internal void HideMineLink() => MineLink.IsVisible = false;

    /// <summary>Der Text ohne umliegende Leerzeichen; leerer Text wird nicht gesendet.</summary>
    private string InputText => (SuggestionInput.Text ?? string.Empty).Trim();

    /// <summary>Sobald das Fenster erscheint: Cursor ins Eingabefeld, Programmfenster erfassen, dann die Grenzen des Servers holen.</summary>
    private async Task OnOpenedAsync()
    {
        SuggestionInput.Focus();

        // The designer constructor leaves _ui null, and CaptureContext relies on it being set.
        if (_ui == null)
        {
            return;
        }

        CaptureContext();

        try
        {
            FeedbackConfig config = await _ui.Client.GetConfigAsync();

            // These server limits replace the defaults, including the 5 images; if the request
            // fails, the defaults stay.
            _maxImages = config.FilesPerPost;
            UpdateImageLimit();
            Attachments.MaxBytes = config.FileBytes;
            Attachments.AcceptFiles = config.AcceptsFiles;
            SuggestionInput.MaxLength = config.MaxTextLength;

            // Nur nachfragen, wo man erfragt werden kann: ohne Kundenkontakt keine Adresse.
            UpdatesCheck.IsVisible = _ui.Options.OfferUpdates && config.Updates
                && _ui.Client.Identity?.Email is { Length: > 0 };
        }
        catch (FeedbackException)
        {
            // Kein Server: es bleibt bei den Voreinstellungen.
        }
    }

    /// <summary>Erfasst das Programmfenster, aus dem das Feedback kommt: Bildschirmfoto und Beschreibung.</summary>
    private void CaptureContext()
    {
        // Owner may be missing or not a Window; ContextWindow then gets null.
        Window? parent = FeedbackUi.ContextWindow(Owner as Window);
        Attachments.CaptureWindow = parent;
        _context = FeedbackUi.DescribeContext(parent);

        try
        {
            _screenshot = FeedbackImages.Capture(parent);
        }
        catch (Exception ex)
        {
            // _ui is set here, because this runs only after the null check in OnOpenedAsync.
            _ui!.LogError(_ui.Texts.Caption + ": Bildschirmfoto fehlgeschlagen", ex);
        }

        // Ohne Bildschirmfoto gibt es nichts anzusehen oder abzuwählen.
        ScreenshotCheck.IsVisible = ScreenshotLink.IsVisible = _screenshot != null;
        // The slot count depends on whether a screenshot exists, so it is recomputed once capture
        // has finished.
        UpdateImageLimit();
    }

    /// <summary>Das Bildschirmfoto wird mitgeschickt; ohne Bildschirmfoto gibt es nichts auszuschließen.</summary>
    private bool SendScreenshot => _screenshot != null && ScreenshotCheck.IsChecked == true;

    /// <summary>Wie viele Bilder noch dazukommen dürfen; das Bildschirmfoto belegt einen Platz.</summary>
    private void UpdateImageLimit() => Attachments.MaxImages = Math.Max(0, _maxImages - (SendScreenshot ? 1 : 0));

    /// <summary>Das Bildschirmfoto im Dateiformat — wird bei jedem Aufruf frisch aufgebaut.</summary>
    private FeedbackAttachment ScreenshotAttachment() => FeedbackImages.FromBitmap(
        _screenshot!, $"programmfenster-{DateTime.Now:yyyyMMdd-HHmmss}", Attachments.MaxBytes);

    /// <summary>Zeigt das Bildschirmfoto, wie es geschickt wird.</summary>
    private async Task ShowScreenshotAsync()
    {
        if (_screenshot == null)
        {
            return;
        }

        FeedbackAttachment shot = ScreenshotAttachment();
        await ImageViewerWindow.ShowAsync(this, shot.FileName, shot.Data);
    }

    /// <summary>Der Titel dieses Fensters, für die Meldungen unten.</summary>
    private string Caption => Title ?? string.Empty;

    /// <summary>Sendet; bei Ablehnung bleibt das Fenster offen, bei Netzwerkfehler kommt der Ausweichweg.</summary>
    private async Task SendAsync()
    {
        if (_ui == null)
        {
            return;
        }

        string name = (NameBox.Text ?? string.Empty).Trim();
        string email = (EmailBox.Text ?? string.Empty).Trim();
        string text = InputText;

        if (text.Length == 0)
        {
            return;
        }

        // Eine eingetragene, aber kaputte Adresse würde die Antwort stillschweigend verlieren; das Feld leeren bedeutet: keine Antwort.
        if (email.Length > 0 && !EmailBox.IsReadOnly && !MailAddress.TryCreate(email, out _))
        {
            await Dialogs.InfoAsync(this, Caption, Localization.L.T("Die E-Mail-Adresse ist ungültig. Lassen Sie das Feld leer, wenn Sie keine Antwort möchten."));
            EmailBox.Focus();
            return;
        }

        // Ist das Senden gesperrt, erfährt man hier den Grund.
        if (_ui.Options.SendingDisabledMessage is { } disabled)
        {
            await Dialogs.InfoAsync(this, Caption, disabled);
            return;
        }

        FeedbackSubmission submission = new()
        {
            Name = name,
            Email = email,
            Text = text,
            Context = _context,

            // Nur dort angegeben, wo Update-Infos gelten und eine Adresse da ist; sonst bleibt der Haken aus.
            SubscribeUpdates = UpdatesCheck.IsVisible && UpdatesCheck.IsChecked == true,

            // Nur wo die Art wählbar ist, zählt die Wahl „Fehler“.
            IsBug = KindPanel.IsVisible && BugRadio.IsChecked == true
        };

        // Das Bildschirmfoto kommt zuerst, aber nur, wenn neben den Anhängen noch Platz ist.
        if (SendScreenshot && Attachments.Attachments.Count < _maxImages)
        {
            try
            {
                // A failed conversion only costs the screenshot; the text and attachments are
                // still sent.
                submission.Images.Add(ScreenshotAttachment());
            }
            catch (Exception ex)
            {
                _ui.LogError(_ui.Texts.Caption + ": Bildschirmfoto fehlgeschlagen", ex);
            }
        }

        submission.Images.AddRange(Attachments.Attachments);

        // Disabled while sending so a second click cannot submit twice.
        SendButton.IsEnabled = false;
        Cursor = new Cursor(StandardCursorType.Wait);

        try
        {
            await _ui.Client.SubmitAsync(submission);

            string mine = _ui.CanShowMine ? Localization.L.T(" Antworten und den Stand sehen Sie unter „{0}“.", _ui.Texts.MineTitle) : string.Empty;

            // Und wohin die Meldungen kommen, die er sich angemeldet hat — nicht nur, dass es so ist.
            if (submission.UpdatesSubscribed)
            {
                // Prefers the bound identity's address over the typed one.
                mine += Localization.L.T(" Update-Infos erhalten Sie an {0}.", _ui.Client.Identity?.Email ?? email);
            }

            // Reset before the dialog, because finally only runs after the dialog closes.
            Cursor = Cursor.Default;
            await Dialogs.InfoAsync(this, Caption, _ui.Texts.Thanks + mine);
            Close(true);
        }
        catch (FeedbackException ex) when (!ex.IsUnreachable)
        {
            // Abgelehnt: kein Ausweichweg — sonst ginge die Ablehnung unter und man meint, es sei raus.
            Cursor = Cursor.Default;
            // The window stays open, so the user can change the text and send again.
            await Dialogs.InfoAsync(this, Caption, _ui.Texts.Rejected + ex.Message);
        }
        catch (FeedbackException ex)
        {
            _ui.LogError(_ui.Texts.Caption + Localization.L.T(": Server nicht erreichbar"), ex);

            // The kind travels as a prefix in the text, since the fallback gets no separate bug
            // flag.
            await FallbackAsync(new FeedbackFallback(
                name, email, submission.IsBug ? $"[{Localization.L.T("Fehler")}] {text}" : text,
                submission.Images, _context));
        }
        finally
        {
            Cursor = Cursor.Default;
            // Also runs after Close; otherwise it restores Send to match the current text.
            SendButton.IsEnabled = InputText.Length > 0;
        }
    }

    /// <summary>Ohne Server raus: mit einem Weg des Anwenders (Mail, Datei), sonst in die Zwischenablage — nie stiller Verlust.</summary>
    private async Task FallbackAsync(FeedbackFallback fallback)
    {
        // If the user's channel returns false or throws, the clipboard is used instead.
        if (_ui!.Options.SubmitFallback is { } submitFallback)
        {
            try
            {
                if (await submitFallback(this, fallback))
                {
                    Cursor = Cursor.Default;
                    await Dialogs.InfoAsync(this, Caption, _ui.Texts.SentByMail);
                    Close(true);
                    return;
                }
            }
            catch (Exception ex)
            {
                _ui.LogError(_ui.Texts.Caption + ": Ausweichweg fehlgeschlagen", ex);
            }
        }

        // Only text goes to the clipboard; attachments are not included. Without a clipboard, only
        // the notice below appears.
        if (Clipboard is { } clipboard)
        {
            await clipboard.SetTextAsync(string.Join(Environment.NewLine, new[]
            {
                "Name: " + fallback.Name,
                "E-Mail: " + fallback.Email,
                Localization.L.T("Version: ") + _ui.Client.Options.AppVersion,
                "Programmfenster: " + fallback.Context,
                string.Empty,
                fallback.Text
            }));
        }

        Cursor = Cursor.Default;
        await Dialogs.InfoAsync(this, Caption, string.Format(_ui.Texts.NotSentFormat, _ui.Options.Vendor));
    }
}
