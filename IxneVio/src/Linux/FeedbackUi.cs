using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Stellt die Benutzeroberfläche dar, um Verbesserungsvorschläge oder eine Supportanfrage einzureichen – einmal über <see cref="FeedbackBoard.Suggestions"/> und einmal über <see cref="FeedbackBoard.Support"/>.</summary>
public sealed class FeedbackUi(FeedbackClient client, FeedbackUiOptions options) {


#region * Eigenschaften

	/// <summary>Enthält die Kommunikation mit dem Server.</summary>
	public FeedbackClient Client { get; } = client;

	/// <summary>Die Parameter für diese Benutzeroberfläche.</summary>
	public FeedbackUiOptions Options { get; } = options;

	/// <summary>Enthält die Texte, abhängig davon, ob es Vorschläge oder Supportanfragen sind.</summary>
	public FeedbackTexts Texts => FeedbackTexts.For(Client.Options.Board);

	/// <summary>Wahr, wenn die bisherigen Vorschläge bzw. Supportanfragen angezeigt werden können – sie werden zu der Adresse geführt, unter der eingereicht wird.</summary>
	public bool CanShowMine => Options.UnavailableMessage == null && Client.Identity != null;

#endregion


#region * Anzeige

	/// <summary>Öffnet das Fenster, um einenVerbesserungsvorschlag bzw. eine Supportanfragen einzureichen.</summary>
	/// <param name="owner">Das übergeordnete Fenster.</param>
	/// <returns>Liefert wahr, wenn eingereicht oder versandt wurde.</returns>
	public async Task<bool> ShowSubmitAsync(Window owner) {
		if (!await CheckAvailableAsync(owner)) return false;
		if (!await EnsureSignedInAsync(owner)) return false;
		return await new FeedbackSubmitWindow(this).ShowDialog<bool>(owner);
	}

	/// <summary>Öffnet das Fenster mit den bisher eingereichten Vorschlägen bzw. Supportanfragen zu der Adresse, unter der eingereicht wird.</summary>
	/// <param name="owner">Das übergeordnete Fenster.</param>
	public async Task ShowMineAsync(Window owner) {
		if (!await CheckAvailableAsync(owner)) return;

		if (Client.Identity == null) {
			await MessageAsync(owner, L.T("Ihre bisherigen {0} können hier nicht angezeigt werden.", Texts.Many));
			return;
		}
		if (!await EnsureSignedInAsync(owner)) return;
		await new FeedbackListWindow(this).ShowDialog(owner);
	}

	/// <summary>Wahr, wenn abgestimmt werden kann – mit einer Lizenz bzw. einer bestätigten E-Mail.</summary>
	public bool CanVote => Options.UnavailableMessage == null && Client.Identity is { Kind: FeedbackIdentityKind.LicenseId or FeedbackIdentityKind.VerifiedEmail };

	/// <summary>Öffnet das Fenster zum Abstimmen, nach einer Bestätigung der E-Mail, wenn die noch nicht bestätigt ist.</summary>
	/// <param name="owner">Das übergeordnete Fenster.</param>
	public async Task ShowVotesAsync(Window owner) {
		if (!await CheckAvailableAsync(owner)) return;

		if (!CanVote) {
			await Views.Dialogs.InfoAsync(owner, L.T("Abstimmungen"), L.T("Abstimmen können Sie mit einer Lizenz oder mit einer bestätigten E-Mail-Adresse."));
			return;
		}
		if (!await EnsureSignedInAsync(owner, L.T("Damit Sie abstimmen können, bestätigen Sie bitte einmal Ihre E-Mail-Adresse. Sie erhalten dazu einen Code per E-Mail."))) return;
		await new FeedbackVotesWindow(this).ShowDialog(owner);
	}

	/// <summary>Wahr, wenn der Server eine Abstimmung angeboten hat.</summary>
	public async Task<bool> IsVotingOfferedAsync() {
		try {
			return Client.IsConfigured && (await Client.GetConfigAsync()).Voting;
		}
		catch (FeedbackException) {
			return false;
		}
	}

	/// <summary>Fragt, ob es eine offene Abstimmung gibt und merkt sich die Entscheidung – wenn die Voraussetzungen stimmen.</summary>
	/// <param name="owner">Das übergeordnete Fenster.</param>
	public async Task PromptOpenVotesAsync(Window owner) {
		try {
			if (!CanVote || Client.Identity is VerifiedEmailIdentity { IsReady: false }) return;
			if (!await IsVotingOfferedAsync()) return;
			if (!(await Client.GetVotesAsync(true)).Any(v => v.Open && string.IsNullOrEmpty(v.Mine))) return;

			bool yes = await Views.Dialogs.ConfirmAsync(owner, L.T("Abstimmungen"), L.T("Es gibt offene Abstimmungen. Jetzt abstimmen?"));
			await Client.AnswerVotePromptAsync(yes);

			if (yes) await ShowVotesAsync(owner);
		}
		catch (FeedbackException e) {
			LogError(L.T("Abstimmungen: Server nicht erreichbar"), e);
		}
	}

	/// <summary>Zeigt die Dauerbitte um eine E-Mail-Adresse für Update-Infos – siehe <see cref="FeedbackClient"/>.</summary>
	/// <param name="owner">Das übergeordnete Fenster.</param>
	public async Task ShowUpdatesAsync(Window owner) {
		string caption = L.T("Update-Infos per E-Mail");

		if (!await CheckAvailableAsync(owner)) return;

		if (Options.SendingDisabledMessage is { } disabled) {
			await Views.Dialogs.InfoAsync(owner, caption, disabled);
			return;
		}
		if (Client.Identity is not { Kind: FeedbackIdentityKind.LicenseId or FeedbackIdentityKind.VerifiedEmail }) {
			await Views.Dialogs.InfoAsync(owner, caption, L.T("Update-Infos per E-Mail sind in dieser Installation nicht möglich."));
			return;
		}

		string app = Options.AppName.Length > 0 ? Options.AppName : L.T("das Programm");

		if (!await EnsureSignedInAsync(owner, L.T("Damit wir Ihnen Update-Infos zu {0} schicken können, bestätigen Sie bitte einmal Ihre E-Mail-Adresse. Sie erhalten dazu einen Code per E-Mail.", app))) return;
		try {
			UpdateStatus status = await Client.GetUpdatesAsync();

			if (status.Subscribed) {
				int choice = await new DialogWindow(
					caption,
					L.T("Sie erhalten Update-Infos zu {0} an {1}.", app, status.Email!) + "\n\n" + L.T("Abbestellen?"),
					[L.T("Nein"), L.T("Ja")]
				).ShowDialog<int>(owner);

				if (choice != 1) return;
				await Client.UnsubscribeUpdatesAsync();
				await Views.Dialogs.InfoAsync(owner, caption, L.T("Abbestellt – Sie erhalten keine Update-Infos zu {0} mehr.", app));
			}
			else {
				if (!await Views.Dialogs.ConfirmAsync(owner, caption, L.T("Möchten Sie eine E-Mail an {0} erhalten, wenn es eine neue Version von {1} gibt? Abbestellen können Sie jederzeit – hier oder über den Link in jeder Mail.", status.Email!, app))) return;
				await Client.SubscribeUpdatesAsync(Options.DefaultName);
				await Views.Dialogs.InfoAsync(owner, caption, L.T("Danke – Sie erhalten künftig Update-Infos zu {0} an {1}.", app, status.Email!));
			}
		}
		catch (FeedbackException e) {
			if (e.IsUnreachable) {
				LogError(caption + L.T(": Server nicht erreichbar"), e);
			}
			await Views.Dialogs.InfoAsync(owner, caption, e.Message);
		}
	}

	internal async Task<bool> EnsureSignedInAsync(Window owner, string? info = null) {
		if (Client.Identity is not VerifiedEmailIdentity { IsReady: false }) {
			return true; // z.B. eine Lizenz
		}
		return await new EmailSignInWindow(this, info).ShowDialog<bool>(owner);
	}

	internal void LogError(string text, Exception ex) {
		Options.Log?.Invoke(text, ex);
	}

	internal Task MessageAsync(Window owner, string text) {
		return Views.Dialogs.InfoAsync(owner, Texts.Caption, text);
	}

	internal string IdentityText =>
		Client.Identity switch {
			{ Kind: FeedbackIdentityKind.LicenseId } license => L.T("Ihre {0} zur Lizenz {1}", Texts.Many, license.Email),
			{ Kind: FeedbackIdentityKind.VerifiedEmail } email => L.T("Ihre {0} zur Adresse {1}", Texts.Many, email.Email),
			{ Kind: FeedbackIdentityKind.Device } => L.T("Die {0}, die von diesem Gerät aus eingereicht wurden", Texts.Many),
			_ => string.Empty
		};

	private async Task<bool> CheckAvailableAsync(Window owner) {
		if (Options.UnavailableMessage is { } message) {
			await MessageAsync(owner, message);
			return false;
		}
		return true;
	}

	#endregion


#region * statische Methoden

	internal static Window? ContextWindow(Window? window) {
		while (window is IFeedbackWindow) window = window.Owner as Window;
		return window;
	}

	internal static string DescribeContext(Window? window) {
		if (window == null) return string.Empty;

		List<string> parts = [window.GetType().Name + " (Linux)"];
		if (window is IFeedbackContext context && context.FeedbackContext is { Length: > 0 } own) {
			parts.Add(own);
		}
		if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime) {
			List<string> others = lifetime.Windows
				.Where(w => !ReferenceEquals(w, window) && w.IsVisible && w is not IFeedbackWindow)
				.Select(w => w.GetType().Name)
				.ToList();
			if (others.Count > 0) parts.Add("weitere Fenster: " + string.Join(", ", others));
		}

		string text = string.Join("; ", parts);
		return text.Length > 1000 ? text[..1000] : text;
	}
	#endregion
}
