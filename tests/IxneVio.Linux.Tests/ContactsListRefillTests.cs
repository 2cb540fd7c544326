/*
 * Checks the contacts module's table view, switched on by ListButton, after it is filled again
 * twice. The first refill comes from selecting a second contact folder. The second comes from
 * saving a new contact into that folder. Rows shown must match the folder each time, and a row
 * selected between the two refills must remain the only selection.
 */
using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Linux.ViewModels;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>The contacts table filled again (folder change, then a refresh) keeps its rows and selection.</summary>
public sealed class ContactsListRefillTests
{
    [Fact]
    public Task Refilled_list_keeps_rows_and_selection() => RunAsync("Contacts", async (window, session) =>
    {
        var view = window.FindControl<ContactsView>("ContactsModule")!;
        var rows = view.FindControl<ListBox>("ContactList")!;
        var folders = view.FindControl<TreeView>("FolderList")!;
        // The table recycles its rows when it is filled again.
        Click(view.FindControl<Button>("ListButton")!);
        var home = (await session.Items.GetDefaultFolderAsync(FolderKind.Contacts))!;
        var club = new FolderItem { AccountId = home.AccountId, Kind = FolderKind.Contacts, Name = "Verein" };
        await session.Items.SaveFolderAsync(club);
        foreach (var (folder, name) in new[] { (home, "Alpha"), (home, "Beta"), (club, "Gamma"), (club, "Delta"), (club, "Epsilon") })
            await session.Items.SaveContactAsync(new ContactItem { AccountId = folder.AccountId, FolderId = folder.Id, FileAs = name, GivenName = name });

        // Shown lists the FileAs of realized ListBoxItems, sorted. An item whose presenter has no
        // child yields an empty string, so a recycled container that kept stale content without
        // building its visual breaks the sequence match.
        string[] Shown() => rows.GetRealizedContainers().OfType<ListBoxItem>()
            .Select(item => item.Content is ContactEntry entry && item.Presenter?.Child is not null ? entry.FileAs : "").Order().ToArray();
        await Until(() => Shown().SequenceEqual(["Alpha", "Beta"]));

        // The folder change refills the filled list.
        folders.SelectedItem = folders.Items.OfType<PimFolderEntry>().SelectMany(f => f.SelfAndDescendants()).First(f => f.Key == club.Id);
        await Until(() => Shown().SequenceEqual(["Delta", "Epsilon", "Gamma"]));
        rows.SelectedItems!.Add(rows.Items.OfType<ContactEntry>().First(e => e.FileAs == "Delta"));

        // A change in the folder refills it again, keeping the selection.
        await session.Items.SaveContactAsync(new ContactItem { AccountId = club.AccountId, FolderId = club.Id, FileAs = "Zeta", GivenName = "Zeta" });
        await Until(() => Shown().SequenceEqual(["Delta", "Epsilon", "Gamma", "Zeta"]));
        // Assert.Single also fails if the refill added a second selected entry instead of keeping
        // just the original one.
        Assert.Equal("Delta", Assert.Single(rows.SelectedItems!.OfType<ContactEntry>()).FileAs);
    });
}
