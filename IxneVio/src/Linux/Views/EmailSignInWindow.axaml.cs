/*
 * Window that confirms an email address in two steps: the user requests a code for an address,
 * then types the six-character code, and the window closes with true on success or false on
 * cancel. Both server calls go through RunAsync, which shows a wait cursor, disables both buttons
 * and shows FeedbackException messages in the status text. _codeSentTo links the two steps.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class EmailSignInWindow : Window, IFeedbackWindow
{
    private readonly FeedbackUi _ui;
    /// <summary>
    /// Stays empty until a code request succeeds, and then holds the lowercased address the code
    /// went to.
    /// </summary>
    private string _codeSentTo = string.Empty;

    /// <summary>
    /// With this constructor _ui stays null, so RunAsync returns at once and no request is made.
    /// </summary>
    public EmailSignInWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// <paramref name="info"/> ersetzt den Erklaertext. Ohne ihn steht hier das
    /// Standardwording des Feedback-Wizards.
    /// </summary>
    public EmailSignInWindow(FeedbackUi ui, string? info = null) : this()
    {
        _ui = ui;
        UiText.Apply(this);
        InfoText.Text = info ?? L.T(
            "Damit nur Sie Ihre {0} sehen, bestätigen Sie bitte einmal Ihre E-Mail-Adresse. "
            + "Sie erhalten dazu einen Code per E-Mail.",
            ui.Texts.Many);
        // A non-empty email from the signed-in identity wins over the configured default.
        EmailBox.Text = ui.Client.Identity?.Email is { Length: > 0 } eingeloggt
            ? eingeloggt
            : ui.Options.DefaultEmail;
        SendCodeButton.IsEnabled = EmailText.Length > 0;
        EmailBox.TextChanged += (_, _) => SendCodeButton.IsEnabled = EmailText.Length > 0;
        // Counts trimmed characters, so " 123456 " enables Confirm.
        CodeBox.TextChanged += (_, _) => ConfirmButton.IsEnabled = CodeText.Length == 6;
        EmailBox.KeyDown += async (_, e) =>
        {
            if (e.Key == Key.Enter && SendCodeButton.IsEnabled) await SendCodeAsync();
        };
        CodeBox.KeyDown += async (_, e) =>
        {
            if (e.Key == Key.Enter && ConfirmButton.IsEnabled) await ConfirmAsync();
        };
        SendCodeButton.Click += async (_, _) => await SendCodeAsync();
        ConfirmButton.Click += async (_, _) => await ConfirmAsync();
        CancelButton.Click += (_, _) => Close(false);
        Opened += (_, _) => EmailBox.Focus();
    }

    private string EmailText => (EmailBox.Text ?? string.Empty).Trim();
    private string CodeText => (CodeBox.Text ?? string.Empty).Trim();

    private async Task SendCodeAsync()
    {
        // The address is lowercased before validation, so the request and _codeSentTo use the same
        // form.
        var email = EmailText.ToLowerInvariant();
        if (!MailAddress.TryCreate(email, out _))
        {
            StatusText.Text = L.T("Bitte eine gültige E-Mail-Adresse eingeben.");
            return;
        }
        await RunAsync(async () =>
        {
            await _ui.Client.RequestEmailCodeAsync(email);
            _codeSentTo = email;
            CodeBox.Focus();
            StatusText.Text = L.T(
                "Der Code ist an {0} unterwegs. Er gilt 15 Minuten – bitte auch im Spam-Ordner nachsehen.",
                email);
        });
    }

    private async Task ConfirmAsync()
    {
        // Confirms against the address the code was sent to, even if the box was edited later;
        // before any request it falls back to the current text.
        var email = _codeSentTo.Length > 0 ? _codeSentTo : EmailText.ToLowerInvariant();
        if (email.Length == 0) return;
        await RunAsync(async () =>
        {
            await _ui.Client.ConfirmEmailAsync(email, CodeText);
            Close(true);
        });
    }

    private async Task RunAsync(Func<Task> action)
    {
        if (_ui == null) return;
        Cursor = new Cursor(StandardCursorType.Wait);
        // The Enter handlers also check IsEnabled, so keyboard input cannot start a second call
        // while one runs.
        SendCodeButton.IsEnabled = ConfirmButton.IsEnabled = false;
        // Only FeedbackException is shown; any other exception propagates after finally has run.
        try
        {
            await action();
        }
        catch (FeedbackException ex)
        {
            StatusText.Text = ex.Message;
        }
        finally
        {
            Cursor = Cursor.Default;
            // Button states are derived again from the current text, not restored to what they
            // were before.
            SendCodeButton.IsEnabled = EmailText.Length > 0;
            ConfirmButton.IsEnabled = CodeText.Length == 6;
        }
    }
}
