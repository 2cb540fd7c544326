using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Threading;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>The account wizard and the accounts window.</summary>
public sealed class AccountWindowsTests : IDisposable
{
    static HeadlessUnitTestSession Session => TestAppBuilder.Session;
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    static void Click(Window window, string button) =>
        window.FindControl<Button>(button)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>
    /// A domain no name server knows (or, where /etc/resolv.conf names none, no name server at all): the search
    /// finds nothing, the wizard shows the account types to choose from, and "Manuell einrichten…" hands over an
    /// IMAP account for the address.
    /// </summary>
    [Fact]
    public async Task Wizard_on_a_domain_without_name_server_reaches_its_manual_page()
    {
        var address = "alice@h10-" + Guid.NewGuid().ToString("N") + ".invalid";
        var result = await Session.Dispatch(async () =>
        {
            var wizard = new AccountWizardWindow();
            wizard.Show();
            try
            {
                wizard.FindControl<TextBox>("EmailBox")!.Text = address;
                Click(wizard, "NextButton");
                var choicePage = wizard.FindControl<Control>("ChoicePage")!;
                await Until(() => choicePage.IsVisible, 60);
                Assert.True(choicePage.IsVisible);
                Assert.StartsWith("Keine Server gefunden", wizard.FindControl<TextBlock>("ChoiceIntro")!.Text);
                Click(wizard, "ManualButton");
                return wizard.Result;
            }
            finally
            {
                wizard.Close();
            }
        }, CancellationToken.None);

        Assert.NotNull(result);
        Assert.Equal((AccountKind.Imap, address), (result.Account.Kind, result.Account.EmailAddress));
    }

    /// <summary>
    /// The IMAP sign-in for one address fails; back on the address page the address is changed and "Manuell
    /// einrichten…" chosen: the account handed over is for the new address, not the failed attempt's.
    /// </summary>
    [Fact]
    public async Task Wizard_manual_setup_after_a_failed_sign_in_takes_the_changed_address()
    {
        var first = "alice@h10-" + Guid.NewGuid().ToString("N") + ".invalid";
        var second = "bob@h10-" + Guid.NewGuid().ToString("N") + ".invalid";
        UseFolder(_folder);
        var result = await Session.Dispatch(async () =>
        {
            var wizard = new AccountWizardWindow();
            wizard.Show();
            try
            {
                wizard.FindControl<TextBox>("EmailBox")!.Text = first;
                Click(wizard, "NextButton");
                await Until(() => wizard.FindControl<Control>("ChoicePage")!.IsVisible, 60);
                var choices = wizard.FindControl<ListBox>("ChoiceList")!;
                choices.SelectedItem = choices.ItemsSource!.Cast<SetupChoiceRow>().First(r => r.Choice.Kind == SetupChoiceKind.Imap);
                Click(wizard, "NextButton");
                wizard.FindControl<TextBox>("PasswordBox")!.Text = "pw1";
                Click(wizard, "NextButton");
                var status = wizard.FindControl<TextBlock>("StatusText")!;
                await Until(() => wizard.FindControl<Button>("NextButton")!.IsEnabled && (status.Text ?? "").Contains("Manuell einrichten"), 120);
                Click(wizard, "BackButton");
                Click(wizard, "BackButton");
                wizard.FindControl<TextBox>("EmailBox")!.Text = second;
                Click(wizard, "ManualButton");
                return wizard.Result;
            }
            finally
            {
                wizard.Close();
            }
        }, CancellationToken.None);

        Assert.NotNull(result);
        Assert.Equal((AccountKind.Imap, second), (result.Account.Kind, result.Account.EmailAddress));
    }

    /// <summary>
    /// A CalDAV companion placed first is no sending account: the IMAP account below it is the default, and
    /// "Als Standard" stays off for the CalDAV account.
    /// </summary>
    [Fact]
    public async Task Accounts_window_never_makes_a_CalDAV_account_the_sending_default()
    {
        UseFolder(_folder);
        await Session.Dispatch(async () =>
        {
            var session = await LinuxHost.OpenAsync(null, DefaultProfile());
            var window = new AccountsWindow(session);
            try
            {
                // nothing listens on port 1: both accounts stay enabled, their sync only records an error
                var imap = new MailAccount { Kind = AccountKind.Imap, Name = "Post", EmailAddress = "alice@ixnevio.test", IncomingHost = "127.0.0.1", IncomingPort = 1 };
                var dav = AccountService.CreateDavCompanion(imap, "http://127.0.0.1:1/");
                await session.Accounts.AddAsync(dav);
                await session.Accounts.AddAsync(imap);
                window.Show();
                var accounts = window.FindControl<ListBox>("AccountList")!;
                await Until(() => accounts.ItemsSource is IEnumerable<AccountRow> rows && rows.Count() >= 2, 60);
                var rowList = ((IEnumerable<AccountRow>)accounts.ItemsSource!).ToList();
                Assert.EndsWith("(Standard)", rowList.Single(r => r.Account.Id == imap.Id).Name);
                Assert.DoesNotContain("(Standard)", rowList.Single(r => r.Account.Id == dav.Id).Name);
                accounts.SelectedItem = rowList.Single(r => r.Account.Id == dav.Id);
                Dispatcher.UIThread.RunJobs();
                Assert.False(window.FindControl<Button>("DefaultButton")!.IsEnabled);
            }
            finally
            {
                window.Close();
                await LinuxHost.CloseAsync();
            }
            return true;
        }, CancellationToken.None);
    }
}
