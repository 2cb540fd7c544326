/*
 * Drives the contact window from the contacts module in the shared headless app. One test types a
 * given name and surname into a new contact, saves it, and checks that the list entry and a drawn
 * card carry the file-as text the window showed. The other stores a contact with a leap-day
 * birthday through the session, opens it for editing, changes only the notes and saves. It then
 * checks the stored birthday still falls on the leap day.
 */
using Avalonia.Controls;
using Avalonia.VisualTree;
using WelnoTix.MailClient.IxneVio.Linux.ViewModels;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>A contact saved in the contact window is listed under its "Speichern unter" name.</summary>
public sealed class ContactWindowFileAsTests
{
    [Fact]
    public Task Saved_contact_shows_its_file_as_name() => RunAsync("Contacts", async (window, session) =>
    {
        var view = window.FindControl<ContactsView>("ContactsModule")!;
        var cards = view.FindControl<ListBox>("CardList")!;
        view.NewItem();
        // NewItem does not return the window, so the test finds it among the main window's owned
        // windows once it appears.
        await Until(() => window.OwnedWindows.OfType<ContactWindow>().Any());
        var contact = window.OwnedWindows.OfType<ContactWindow>().Single();
        await Pump();
        contact.FindControl<TextBox>("GivenNameBox")!.Text = "Anna";
        contact.FindControl<TextBox>("SurnameBox")!.Text = "Muster";
        await Pump();
        // The file-as text is read from the window instead of being fixed in the test, so only a
        // non-empty value is required, whatever way it is composed.
        var fileAs = contact.FindControl<TextBox>("FileAsBox")!.Text;
        Assert.False(string.IsNullOrEmpty(fileAs));
        Click(contact.FindControl<Button>("SaveButton")!);

        await Until(() => cards.Items.OfType<ContactEntry>().Any());
        Assert.Equal(fileAs, Assert.Single(cards.Items.OfType<ContactEntry>()).FileAs);
        // An entry in Items alone does not prove the card was drawn, so this waits for a visual
        // TextBlock showing the same text.
        await Until(() => cards.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == fileAs));
    });

    // Fails without the mend only in a non-leap year, where the picker shows 28 February.
    [Fact]
    public Task Yearless_29_February_birthday_survives_saving_another_field() => RunAsync("Contacts", async (window, session) =>
    {
        var folder = (await session.Items.GetDefaultFolderAsync(FolderKind.Contacts))!;
        var item = new ContactItem { FolderId = folder.Id, AccountId = folder.AccountId, GivenName = "Anna", Surname = "Muster",
            Birthday = new DateTime(1604, 2, 29, 0, 0, 0, DateTimeKind.Utc) };
        await session.Items.SaveContactAsync(item);
        var contact = new ContactWindow(session, item, isNew: false);
        contact.Show(window);
        await Pump();
        contact.FindControl<TextBox>("NotesBox")!.Text = "Notiz";
        Click(contact.FindControl<Button>("SaveButton")!);

        await Until(async () => (await session.Items.GetContactsAsync(folder.Id)).Single().Notes == "Notiz");
        // Only the date part is compared, so a shifted time or DateTimeKind after the save round
        // trip passes, while a leap day moved to another day fails.
        Assert.Equal(new DateTime(1604, 2, 29), (await session.Items.GetContactsAsync(folder.Id)).Single().Birthday!.Value.Date);
    });
}
