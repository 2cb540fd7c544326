/*
 * Lets the user pick one CSV or text file, reads its text, turns the rows into contact records by
 * their column headers and passes them on to the shared import path.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FluentIcons.Common;
using WelnoTix.Localization;


namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Kontakte: Ordner linksoben, Filterzeile (Icon-Leiste) oberhalb der Kontaktkacheln.
/// Datenbindung erfolgt ueber das MainWindowViewModel (IModuleView).
/// </summary>
public partial class ContactsView : UserControl, IModuleView
{
    /// <summary>
    /// CSV-Datei auswaehlen, einlesen, per Spaltennamen erkennen und die
    /// Kontakte importieren. Das Speichern (Dialog je E-Mail-Adresse) erfolgt
    /// ueber den gemeinsamen Import-Pfad <see cref="IModuleView.ImportAsync"/>.
    /// </summary>
    private async void OnImportCsvClick(object? sender, RoutedEventArgs e)
    {
        // Without an open session nothing can be stored, so the file picker does not open at all.
        if (_session == null)
        {
            return;
        }
        var files = await Owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("CSV-Datei importieren"),
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType(L.T("CSV-Dateien (*.csv;*.txt)"))
                {
                    // The upper-case pattern also matches files with a capitalised extension where
                    // pattern matching is case-sensitive.
                    Patterns = new[] { "*.csv", "*.txt", "*.CSV" }
                },
                new FilePickerFileType(L.T("Alle Dateien (*.*)")) { Patterns = new[] { "*" } }
            }
        });
        // A cancelled picker returns an empty list.
        if (files.Count == 0)
        {
            return;
        }

        try
        {
            var text = await ReadTextAsync(files[0]);
            // The out argument overwrites this value, so the placeholder is never read.
            List<string> headers = null!;
            var records = VCardConverter.ImportCsv(text, out headers);
            // Headers without records means none of the columns was recognised. A file with no
            // header row skips this message and goes on with an empty list.
            if (records.Count == 0 && headers.Count > 0)
            {
                await Dialogs.InfoAsync(Owner, L.T("CSV importieren"),
                    L.T("In der Datei wurden keine bekannten Spalten gefunden (z. B. „Vorname“, „Nachname“, „E-Mail-Adresse“ bzw. „First Name“, „Last Name“, „E-mail Address“)."));
                return;
            }

            await ImportAsync(records, "CSV");
        }
        catch (Exception ex)
        {
            // Without this catch, read or parse errors would escape the async void handler.
            await Dialogs.ErrorAsync(Owner, L.T("CSV importieren"), ex);
        }
    }
}
