/*
 * Puts files and optional text on the window's clipboard as one data transfer. Each path is first
 * resolved through the storage provider.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Datei-Transfers über die Zwischenablage: Dateien (und optional Text)
/// in die Zwischenablage kopieren.
/// </summary>
internal static class ClipboardCommands
{
    public static async Task CopyAsync(TopLevel? top, IReadOnlyCollection<string> files, string? text)
    {
        var clipboard = top?.Clipboard;
        // Without a top level or clipboard, nothing is copied.
        if (clipboard == null) return;
        var data = new DataTransfer();
        foreach (var file in files)
        {
            // new Uri needs an absolute path or URI, and a relative one throws.
            var item = await top!.StorageProvider.TryGetFileFromPathAsync(new Uri(file));
            // Paths that don't resolve are skipped, so the clipboard may hold fewer files than
            // were passed.
            if (item != null) data.Add(DataTransferItem.CreateFile(item));
        }
        if (!string.IsNullOrEmpty(text))
            data.Add(DataTransferItem.Create(DataFormat.Text, text));
        await clipboard.SetDataAsync(data);
    }
}
