/*
 * Runs the contact list's commands on the current selection: planning a meeting, moving or copying
 * to another contact folder, setting categories, importing and exporting vCard files, copying to
 * the clipboard, showing a QR code and choosing which fields the search covers. Most commands read
 * Selected, do their work through the session's item store or ContactCommands, then call
 * LoadContactsAsync to refresh the list and report a status line when the owner is a MainWindow.
 * Errors from store or file work are caught in each command and shown in an error dialog instead
 * of being passed to the caller.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using FluentIcons.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ContactsView : UserControl, IModuleView
{
    /// <summary>„Besprechung planen" für die markierten Kontakte in diesem Modul.</summary>
    private async Task MeetingSelectedAsync()
    {
        // A null result ends the command silently, before any calendar lookup.
        var recipients = await RecipientsOfSelectionAsync();
        if (recipients == null)
            return;
        try
        {
            var calendar = await Session.Items.GetDefaultFolderAsync(FolderKind.Calendar);
            if (calendar == null)
            {
                await Dialogs.InfoAsync(Owner, L.T("Kalender"),
                    L.T("Es ist noch kein Kalender vorhanden. Bitte zuerst einen Kalender anlegen."));
                return;
            }
            var day = DateTime.Now;
            // The start is the current time cut to the full hour plus one hour, so 14:37 becomes
            // 15:00 and 14:00 also becomes 15:00.
            var start = new DateTime(day.Year, day.Month, day.Day, day.Hour, 0, 0).AddHours(1);
            // The end uses the configured default length with a floor of 5 minutes: a setting of 0
            // or 3 gives 15:05, a setting of 30 gives 15:30.
            var evt = CalendarEditing.NewEvent(calendar, start, start.AddMinutes(Math.Max(5, _options.DefaultAppointmentMinutes)),
                false, _options);
            // Every recipient is invited as a required attendee, with name and address copied from
            // the recipient.
            evt.Attendees = recipients.Select(a => new Attendee { Name = a.Name, Address = a.Address, Required = true }).ToList();
            var editor = new AppointmentWindow(Session, _options, evt,
                AppointmentEditMode.Single, null, null, true, true);
            // Show is not modal, so the method returns while the editor is still open and saving
            // is left to that window.
            editor.Show(Owner);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Besprechung"), ex);
        }
    }

    /// <summary>Ziel-Ordner-Menü für Verschieben/Kopieren: alle Kontaktordner.</summary>
    private MenuFlyout FolderTargetMenu(bool copy)
    {
        var menu = new MenuFlyout();
        // With no current folder this is null, so no move target is disabled for being the current
        // folder unless a folder's Id is null too.
        var currentId = CurrentFolder?.Id;
        foreach (var account in _accounts)
        {
            // Within each account the default folder comes first, then the rest sorted by name,
            // ignoring case in the current culture.
            var folders = _contactFolders
                .Where(f => f.AccountId == account.Id)
                .OrderBy(f => IsDefault(f) ? 0 : 1).ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            if (folders.Count == 0)
                continue;
            // The separator only goes between account groups, never before the first one.
            if (menu.Items.Count > 0)
                menu.Items.Add(new Separator());
            // The disabled account entry works as a group heading and cannot be clicked.
            menu.Items.Add(new MenuItem { Header = account.DisplayName, IsEnabled = false, FontWeight = Avalonia.Media.FontWeight.SemiBold });
            foreach (var folder in folders)
            {
                var target = folder;
                // Moving into the folder already shown is disabled, while copying is allowed into
                // any folder, including the current one.
                var item = new MenuItem
                {
                    Header = folder.Name,
                    Icon = new FluentIcons.Avalonia.SymbolIcon { Symbol = Symbol.Folder, FontSize = 16 },
                    IsEnabled = copy || folder.Id != currentId
                };
                // Selected is read when the item is clicked, not when the menu is built.
                item.Click += async (_, _) => await MoveOrCopyAsync(Selected, target, copy);
                menu.Items.Add(item);
            }
        }
        // The placeholder appears only when no account has a contact folder.
        if (menu.Items.Count == 0)
            menu.Items.Add(new MenuItem { Header = L.T("(keine Ordner)"), IsEnabled = false });
        return menu;
    }

    private async Task MoveOrCopyAsync(List<ContactItem> contacts, FolderItem target, bool copy)
    {
        // An empty selection or a missing session does nothing and shows no message.
        if (_session == null || contacts.Count == 0)
            return;
        try
        {
            await ContactCommands.MoveOrCopyAsync(Session, contacts, target, copy);
            await LoadContactsAsync(copy);
            // The status line is only set when the owner is the main window; other owners get no
            // feedback on success.
            if (_owner is MainWindow window)
                window.SetStatus(ContactCommands.MoveOrCopyStatus(copy, contacts.Count, target.Name));
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner,
                copy ? L.T("Kontakte kopieren") : L.T("Kontakte verschieben"), ex);
        }
    }

    // --- Kategorisieren ---

    private async Task<MenuFlyout> CategoryFlyoutAsync()
    {
        var selected = Selected;
        // Only categories carried by every selected contact count as set, compared without case:
        // with A = {Work, Family} and B = {work}, the result is {Work}. An empty selection gives
        // an empty list.
        var current = selected
            .SelectMany(c => c.Categories).Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(c => selected.All(contact => contact.Categories.Contains(c, StringComparer.OrdinalIgnoreCase)))
            .ToList();
        // The callback toggles: null clears all categories, a name not shared by all contacts is
        // added to every contact, and a shared name is removed from every contact.
        var menu = await CategoryMenu.BuildAsync(Session, current, async name =>
        {
            var add = name != null && !current.Contains(name, StringComparer.OrdinalIgnoreCase);
            // The selection captured when the flyout was built is used, not the selection at click
            // time.
            await SetCategoryAsync(selected, name, add);
        });
        menu.Items.Add(new Separator());
        var manage = new MenuItem
        {
            Header = L.T("Kategorien verwalten …"),
            Icon = new FluentIcons.Avalonia.SymbolIcon { Symbol = Symbol.Settings, FontSize = 16 }
        };
        manage.Click += async (_, _) =>
        {
            // The list reloads only after the modal categories dialog has closed, so renamed or
            // deleted categories show up.
            await new CategoriesWindow(Session).ShowDialog(Owner);
            await LoadContactsAsync(true);
        };
        menu.Items.Add(manage);
        return menu;
    }

    /// <summary>Setzt den gleichen Kategorienstatus bei allen Kontakten: Name = hinzufügen oder
    /// entfernen, null = alle entfernen.</summary>
    private async Task SetCategoryAsync(List<ContactItem> contacts, string? name, bool add)
    {
        try
        {
            foreach (var original in contacts)
            {
                // The change is made on the object returned by ContactCommands.Clone, and that
                // object is what gets saved.
                var copy = ContactCommands.Clone(original);
                if (name == null)
                    copy.Categories.Clear();
                else if (add)
                {
                    // A contact that already has the category in any letter case is skipped and
                    // not saved again.
                    if (copy.Categories.Contains(name, StringComparer.OrdinalIgnoreCase))
                        continue;
                    copy.Categories.Add(name);
                }
                else
                    copy.Categories.RemoveAll(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
                // Contacts are saved one at a time; if one save fails, the earlier ones stay
                // changed, the rest are untouched and the reload is skipped.
                await Session.Items.SaveContactAsync(copy);
            }
            await LoadContactsAsync(true);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Kategorisieren"), ex);
        }
    }

    /// <summary>Import-Menü (Ribbon „Importieren“): vCard-Datei (.vcf) oder CSV.</summary>
    private void ShowImportMenu()
    {
        var menu = new MenuFlyout();
        var vcard = new MenuItem
        {
            Header = L.T("vCard-Datei (.vcf) …"),
            Icon = new FluentIcons.Avalonia.SymbolIcon { Symbol = Symbol.PersonAdd, FontSize = 16 }
        };
        vcard.Click += async (_, _) => await ImportVCardAsync();
        var csv = new MenuItem
        {
            Header = L.T("CSV-Datei (.csv) …"),
            Icon = new FluentIcons.Avalonia.SymbolIcon { Symbol = Symbol.TableSimple, FontSize = 16 }
        };
        // The CSV entry is wired to a click handler, while the vCard entry calls its import
        // directly.
        csv.Click += OnImportCsvClick;
        menu.Items.Add(vcard);
        menu.Items.Add(csv);
        // The flyout is anchored at the ribbon's import button.
        menu.ShowAt(ImportButton);
    }

    /// <summary>Liest die gewählte Kontaktdatei und dekodiert ihren Text.</summary>
    private static async Task<string> ReadTextAsync(IStorageFile file)
    {
        await using var stream = await file.OpenReadAsync();
        // The whole file is buffered in memory, and DecodeText receives the raw bytes rather than
        // a stream.
        using var memory = new System.IO.MemoryStream();
        await stream.CopyToAsync(memory);
        return VCardConverter.DecodeText(memory.ToArray());
    }

    /// <summary>„Importieren → vCard-Datei“: wählt eine oder mehrere .vcf-Dateien und legt die
    /// enthaltenen Kontakte im gewählten Kontaktordner an.</summary>
    private async Task ImportVCardAsync()
    {
        if (_session == null)
            return;
        // The cast expects Owner to be set and to be a TopLevel.
        var provider = ((TopLevel)Owner!).StorageProvider;
        var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("vCard-Dateien importieren"),
            AllowMultiple = true,
            FileTypeFilter = new[]
            {
                new FilePickerFileType(L.T("vCard-Dateien (*.vcf;*.vcard)"))
                {
                    Patterns = new[] { "*.vcf", "*.vcard", "*.VCF" }
                },
                new FilePickerFileType(L.T("Alle Dateien (*.*)")) { Patterns = new[] { "*" } }
            }
        });
        // A cancelled picker returns an empty list, which ends the import with no message.
        if (files.Count == 0)
            return;
        try
        {
            var list = new List<ContactItem>();
            // Contacts from all chosen files are collected first, so a read or parse error in any
            // file stops the import before anything is stored.
            foreach (var file in files)
                list.AddRange(VCardConverter.ImportVCard(await ReadTextAsync(file)));
            await ImportAsync(list, "vCard");
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("vCard importieren"), ex);
        }
    }

    /// <summary>Fragt nach dem Zielordner, bestätigt den Import und legt die Kontakte dort an;
    /// bereits vorhandene Kontakte werden übersprungen.</summary>
    private async Task ImportAsync(List<ContactItem> list, string source)
    {
        string title = L.T("{0} importieren", source);
        // An empty list gets an info dialog instead of the folder prompt.
        if (list.Count == 0)
        {
            await Dialogs.InfoAsync(Owner, title, L.T("Die Datei enthält keine Kontakte."));
            return;
        }
        // Null means the folder choice was cancelled.
        var folder = await TargetFolderAsync();
        if (folder == null)
            return;
        string message = (list.Count == 1
                ? L.T("1 Kontakt in den Ordner „{0}“ importieren?\n\n", folder.Name)
                : L.T("{0} Kontakte in den Ordner „{1}“ importieren?\n\n", list.Count, folder.Name))
            + L.T("Bereits vorhandene Kontakte (gleicher Name und gleiche E-Mail-Adresse) werden übersprungen.");
        if (!await Dialogs.ConfirmAsync(Owner, title, message, L.T("OK"), L.T("Abbrechen")))
            return;
        // Duplicate detection and storage happen in ContactCommands, which returns how many
        // contacts were created and how many were skipped.
        var (imported, skipped) = await ContactCommands.ImportAsync(Session, list, folder);
        await LoadContactsAsync(false);
        // For 3 imported and 2 skipped, the text reads "3 Kontakte importiert, 2 übersprungen.";
        // with nothing skipped, the second part is left out.
        string status = (imported == 1 ? L.T("1 Kontakt importiert") : L.T("{0} Kontakte importiert", imported))
            + (skipped > 0 ? L.T(", {0} übersprungen", skipped) : "") + ".";
        if (_owner is MainWindow window)
            window.SetStatus(status);
        // The same text goes to the status line and to a closing info dialog.
        await Dialogs.InfoAsync(Owner, title, status);
    }

    // --- Kontakt per QR-Code ---

    private async Task ShowQrAsync()
    {
        // The pattern matches only when exactly one contact is selected and it is not a group.
        if (Selected is [{ IsGroup: false } contact])
            await ContactQrWindow.ShowFor(Owner, contact);
    }

    private async Task ExportAsync()
    {
        if (_session == null)
            return;
        var list = Selected;
        // With nothing selected, every contact currently listed is exported.
        if (list.Count == 0)
            list = _entries.Select(e => e.Contact).ToList();
        if (list.Count == 0)
            return;
        // One contact suggests a file name built from its FileAs value; several contacts suggest a
        // generic name.
        string suggested = list.Count == 1 ? ContactCommands.SafeFileName(list[0].FileAs) : L.T("Kontakte");
        var file = await ((TopLevel)Owner!).StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = list.Count == 1 ? L.T("Kontakt als vCard speichern") : L.T("{0} Kontakte als vCard speichern", list.Count),
            SuggestedFileName = suggested + ".vcf",
            DefaultExtension = "vcf",
            ShowOverwritePrompt = true,
            FileTypeChoices = new[]
            {
                new FilePickerFileType(L.T("vCard-Datei (*.vcf)")) { Patterns = new[] { "*.vcf" } }
            }
        });
        if (file == null)
            return;
        try
        {
            await using (var stream = await file.OpenWriteAsync())
            {
                // Truncating first keeps the tail of a longer, overwritten file from remaining
                // after the new data.
                stream.SetLength(0);
                // The vCard text is written as UTF-8 without a byte-order mark.
                byte[] data = new UTF8Encoding(false).GetBytes(VCardConverter.ExportVCard(list));
                await stream.WriteAsync(data);
            }
            if (_owner is MainWindow window)
                window.SetStatus(list.Count == 1 ? L.T("1 Kontakt exportiert.") : L.T("{0} Kontakte exportiert.", list.Count));
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Kontakte exportieren"), ex);
        }
    }

    private async Task CopySelectedAsync()
    {
        var selected = Selected;
        if (selected.Count == 0)
            return;
        try
        {
            // The clipboard receives the contacts both as files and as plain text.
            await ClipboardCommands.CopyAsync(TopLevel.GetTopLevel(this),
                ItemClipboard.ContactFiles(selected), ItemClipboard.ContactsAsText(selected));
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Kopieren"), ex);
        }
    }

    // --- Datenfelder, in denen gesucht wird (Menü neben dem Suchfeld) ---

    /// <summary>Aktuelle Einstellung: welche Datenfelder die Kontaktsuche einbezieht.</summary>
    public int SearchFields => _options.ContactsSearchFields;

    /// <summary>Übernimmt die im Menü „Kontaktdatenfelder, in denen gesucht wird“ gewählten
    /// Felder und durchsucht den Ordner bei aktiver Suche neu.</summary>
    public void SetSearchFields(int fields)
    {
        // An unchanged value or a missing session does nothing, so no save or reload happens.
        if (_session == null || fields == _options.ContactsSearchFields)
            return;
        // The new value takes effect in memory at once, before the save has finished.
        _options.ContactsSearchFields = fields;
        // The save runs without being awaited, so this method returns immediately.
        _ = SaveSearchFieldsAsync(fields);
    }

    private async Task SaveSearchFieldsAsync(int fields)
    {
        try
        {
            await _options.SaveAsync(Session.Store);
        }
        catch (Exception ex)
        {
            // A failed save is only logged; the reload below still runs.
            Log.Error("Suchfelder speichern", ex);
        }
        // A reload is needed only while a search text is active, because the fields change only
        // what a search finds.
        if (_search.Length > 0)
            await LoadContactsAsync(true);
    }
}
