/*
 * Dialog that turns a question, answer lines and a reply address into a poll link via Polls.Build;
 * OK closes with that link as the result, Cancel closes with null.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class PollWindow : Window
{
	/// <summary>Für den Designer; im Betrieb immer mit Antwortadresse öffnen.</summary>
	public PollWindow()
	{
		InitializeComponent();
	}

	/// <param name="replyAddress">Adresse, an der die Antworten eingehen.</param>
	public PollWindow(string replyAddress)
	{
		InitializeComponent();
		UiText.Apply(this);

		OptionsBox.Text = Polls.DefaultOptions();
		ReplyBox.Text = replyAddress;

		OkButton.Click += async (_, _) =>
		{
			// Each line of the options box is one answer, and null texts become empty strings.
			string link = Polls.Build(
				QuestionBox.Text ?? string.Empty,
				(OptionsBox.Text ?? string.Empty).Split('\n'),
				ReplyBox.Text ?? string.Empty);

			// An empty link means the input is incomplete, so the dialog stays open.
			if (link.Length == 0)
				await Dialogs.InfoAsync(this, L.T("Abstimmung"),
					L.T("Bitte Frage, mindestens eine Antwort und die Adresse für die Antworten angeben."));
			else
				Close(link);
		};
		CancelButton.Click += (_, _) => Close(null);
		Opened += (_, _) => QuestionBox.Focus();
	}
}
