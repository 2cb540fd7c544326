// Stand-in for the feedback windows of the vendor's WinForms app-services library (WelnoTix.AppServices.WinForms), which
// no registry serves: submit, own entries with replies, votes and e-mail confirmation, over the local feedback board of
// the WelnoTix.Feedback stand-in.
using WelnoTix.Feedback.Client;

namespace WelnoTix.AppServices.WinForms;

/// <summary>Die Oberfläche einer Tafel: Vorschläge bzw. Supportanfragen einreichen, ansehen, abstimmen.</summary>
public sealed class FeedbackUi
{
    internal FeedbackUi(WelnoTixServices services, FeedbackClient client, FeedbackTexts texts)
    {
        Services = services;
        Client = client;
        Texts = texts;
    }

    internal WelnoTixServices Services { get; }
    public FeedbackClient Client { get; }
    public FeedbackTexts Texts { get; }
    public string DefaultName { get; init; } = string.Empty;
    public string DefaultEmail { get; init; } = string.Empty;
    /// <summary>Gesetzt, wenn die Tafel in dieser Installation nicht zugänglich ist; die Fenster erklären das.</summary>
    public string? UnavailableMessage { get; init; }

    /// <summary>Ob die eigenen Einträge gezeigt werden können.</summary>
    public bool CanShowMine => UnavailableMessage is null && Client.Identity is not null;

    /// <summary>Ob abgestimmt werden kann: mit Lizenz oder bestätigter E-Mail-Adresse.</summary>
    public bool CanVote => UnavailableMessage is null
                           && Client.Identity is { Kind: FeedbackIdentityKind.LicenseId or FeedbackIdentityKind.VerifiedEmail };

    /// <summary>Das Fenster für einen neuen Eintrag, noch nicht angezeigt.</summary>
    public Form CreateSubmitForm() => new FeedbackSubmitForm(this);

    public bool ShowSubmit(IWin32Window? owner)
    {
        if (!CheckAvailable(owner) || !EnsureSignedIn(owner)) return false;
        using var form = CreateSubmitForm();
        return form.ShowDialog(owner) == DialogResult.OK;
    }

    public void ShowMine(IWin32Window? owner)
    {
        if (!CheckAvailable(owner)) return;
        if (Client.Identity is null)
        {
            Info(owner, L.T("Ihre bisherigen {0} können hier nicht angezeigt werden.", Texts.Many));
            return;
        }
        if (!EnsureSignedIn(owner)) return;
        using var form = new FeedbackListForm(this);
        form.ShowDialog(owner);
    }

    public void ShowVotes(IWin32Window? owner)
    {
        if (!CheckAvailable(owner)) return;
        if (!CanVote)
        {
            Info(owner, L.T("Abstimmen können Sie mit einer Lizenz oder mit einer bestätigten E-Mail-Adresse."), L.T("Abstimmungen"));
            return;
        }
        if (!EnsureSignedIn(owner, L.T("Damit Sie abstimmen können, bestätigen Sie bitte einmal Ihre E-Mail-Adresse. Sie erhalten dazu einen Code per E-Mail."))) return;
        using var form = new FeedbackVotesForm(this);
        form.ShowDialog(owner);
    }

    /// <summary>Ob die Tafel Abstimmungen anbietet.</summary>
    public async Task<bool> IsVotingOfferedAsync()
    {
        try
        {
            return UnavailableMessage is null && Client.IsConfigured && (await Client.GetConfigAsync()).Voting;
        }
        catch (FeedbackException)
        {
            return false;
        }
    }

    /// <summary>Fragt einmal, ob zu offenen Abstimmungen abgestimmt werden soll, und merkt sich die Antwort.</summary>
    public async Task PromptOpenVotesAsync(IWin32Window? owner)
    {
        try
        {
            if (!CanVote || Client.Identity is VerifiedEmailIdentity { IsReady: false }) return;
            if (!await IsVotingOfferedAsync()) return;
            if (!(await Client.GetVotesAsync(true)).Any(v => v.Open && string.IsNullOrEmpty(v.Mine))) return;
            var yes = MessageBox.Show(owner, L.T("Es gibt offene Abstimmungen. Jetzt abstimmen?"), L.T("Abstimmungen"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
            await Client.AnswerVotePromptAsync(yes);
            if (yes) ShowVotes(owner);
        }
        catch (FeedbackException ex)
        {
            Services.Log(L.T("Abstimmungen: Server nicht erreichbar"), ex);
        }
    }

    /// <summary>Bestätigt bei Bedarf zuerst die E-Mail-Adresse; <c>true</c>, wenn es weitergehen kann.</summary>
    internal bool EnsureSignedIn(IWin32Window? owner, string? info = null)
    {
        if (Client.Identity is not VerifiedEmailIdentity { IsReady: false }) return true;
        using var form = new EmailSignInForm(this, info);
        return form.ShowDialog(owner) == DialogResult.OK;
    }

    internal string IdentityText => Client.Identity switch
    {
        { Kind: FeedbackIdentityKind.LicenseId } license => L.T("Ihre {0} zur Lizenz {1}", Texts.Many, license.Email),
        { Kind: FeedbackIdentityKind.VerifiedEmail } email => L.T("Ihre {0} zur Adresse {1}", Texts.Many, email.Email),
        { Kind: FeedbackIdentityKind.Device } => L.T("Die {0}, die von diesem Gerät aus eingereicht wurden", Texts.Many),
        _ => string.Empty
    };

    internal void Info(IWin32Window? owner, string text, string? caption = null)
        => MessageBox.Show(owner, text, caption ?? Texts.Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);

    private bool CheckAvailable(IWin32Window? owner)
    {
        if (UnavailableMessage is null) return true;
        Info(owner, UnavailableMessage);
        return false;
    }
}

/// <summary>Die Texte einer Tafel: Vorschläge oder Supportanfragen.</summary>
public sealed class FeedbackTexts
{
    public bool IsSupport { get; private init; }
    public string Caption { get; private init; } = string.Empty;
    public string SubmitTitle { get; private init; } = string.Empty;
    public string EmailHint { get; private init; } = string.Empty;
    public string MineTitle { get; private init; } = string.Empty;
    public string Many { get; private init; } = string.Empty;
    public string Thanks { get; private init; } = string.Empty;
    public string SentByMail { get; private init; } = string.Empty;
    public string Rejected { get; private init; } = string.Empty;
    public string LoadFailed { get; private init; } = string.Empty;
    public string ListEmpty { get; private init; } = string.Empty;
    public string SubmitInfoFormat { get; private init; } = string.Empty;
    public string NotSentFormat { get; private init; } = string.Empty;

    public static FeedbackTexts For(FeedbackBoard board) => board == FeedbackBoard.Support
        ? new FeedbackTexts
        {
            IsSupport = true,
            Caption = L.T("Supportanfragen"),
            SubmitTitle = L.T("Supportanfrage stellen"),
            EmailHint = L.T("Empfohlen – an diese Adresse schicken wir auch unsere Antwort."),
            MineTitle = L.T("Meine Supportanfragen"),
            Many = L.T("Anfragen"),
            Thanks = L.T("Vielen Dank – Ihre Anfrage ist eingegangen. Wir melden uns so bald wie möglich."),
            SentByMail = L.T("Vielen Dank – Ihre Anfrage wurde per E-Mail gesendet."),
            Rejected = L.T("Die Anfrage wurde abgelehnt: "),
            LoadFailed = L.T("Die Anfrage konnte nicht geladen werden: "),
            ListEmpty = L.T("Noch keine Anfragen."),
            SubmitInfoFormat = L.T("Beschreiben Sie Ihr Problem mit {0} möglichst genau: Was haben Sie getan, was ist passiert? Bildschirmfotos helfen. Die Anfrage geht direkt an {1}."),
            NotSentFormat = L.T("Die Anfrage konnte nicht gesendet werden. Sie wurde in die Zwischenablage kopiert – bitte senden Sie sie an {0}.")
        }
        : new FeedbackTexts
        {
            Caption = L.T("Verbesserungsvorschläge"),
            SubmitTitle = L.T("Vorschlag senden / Fehler melden"),
            EmailHint = L.T("Freiwillig – nur wenn Sie eine Antwort per E-Mail möchten."),
            MineTitle = L.T("Meine Vorschläge"),
            Many = L.T("Vorschläge"),
            Thanks = L.T("Vielen Dank für Ihren Vorschlag!"),
            SentByMail = L.T("Vielen Dank für Ihren Vorschlag! Er wurde per E-Mail gesendet."),
            Rejected = L.T("Der Vorschlag wurde abgelehnt: "),
            LoadFailed = L.T("Der Vorschlag konnte nicht geladen werden: "),
            ListEmpty = L.T("Noch keine Vorschläge."),
            SubmitInfoFormat = L.T("Was fehlt Ihnen in {0}, was stört Sie, was könnte besser sein? Ihr Vorschlag geht direkt an {1}."),
            NotSentFormat = L.T("Der Vorschlag konnte nicht gesendet werden. Er wurde in die Zwischenablage kopiert – bitte senden Sie ihn an {0}.")
        };
}
