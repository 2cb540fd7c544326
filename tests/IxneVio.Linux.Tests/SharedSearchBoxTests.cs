/*
 * Opens the program on the Contacts module and saves "Alpha" and "Beta" into the default contacts
 * folder. It waits until both are listed, then types "Beta" into the main window's SearchBox and
 * waits until only that contact remains.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using WelnoTix.MailClient.IxneVio.Linux.ViewModels;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>The main window's search box is shown with the contacts too, and what is typed there filters them.</summary>
public sealed class SharedSearchBoxTests
{
    [Fact]
    public Task Search_box_filters_contacts() => RunAsync("Contacts", async (window, session) =>
    {
        var view = window.FindControl<ContactsView>("ContactsModule")!;
        var rows = view.FindControl<ListBox>("ContactList")!;
        // ListButton is clicked before the contacts are saved, and ContactList is read afterwards.
        Click(view.FindControl<Button>("ListButton")!);
        var home = (await session.Items.GetDefaultFolderAsync(FolderKind.Contacts))!;
        foreach (var name in new[] { "Alpha", "Beta" })
            await session.Items.SaveContactAsync(new ContactItem { AccountId = home.AccountId, FolderId = home.Id, FileAs = name, GivenName = name });
        // The names are sorted, so the comparison does not depend on row order.
        string[] Shown() => rows.Items.OfType<ContactEntry>().Select(e => e.FileAs).Order().ToArray();
        await Until(() => Shown().SequenceEqual(["Alpha", "Beta"]));

        var box = window.FindControl<AutoCompleteBox>("SearchBox")!;
        Assert.True(box.IsEffectivelyVisible);
        // The box needs focus so that KeyTextInput reaches it.
        box.Focus();
        window.KeyTextInput("Beta");
        await Until(() => Shown().SequenceEqual(["Beta"]));
    });
}
