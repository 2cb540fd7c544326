/*
 * A modal dialog shows mail folders as a tree and returns the chosen folder when it closes. The
 * constructor drops the "fav" node and wraps each remaining root. It can expand and preselect a
 * starting folder. OK, Cancel and double-tap all close the window through the Selected property,
 * which gives null for a shared root or when nothing is selected. The static helpers create the
 * dialog and await ShowDialog on the owner; one of them also reads the option checkbox afterwards.
 */
using System.Collections.Concurrent;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Avalonia;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Ordner-Auswahl über alle Postfächer mit ihren Unterordnern.
/// Liefert den gewählten <see cref="FolderItem"/>; Shared-Wurzeln nicht wählbar.
/// </summary>
public partial class FolderPickerWindow : Window
{
    public FolderPickerWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Private, so callers go through PickAsync or PickWithOptionAsync. It chains to the
    /// parameterless constructor, so InitializeComponent runs before Tree, OptionBox and the
    /// buttons are touched.
    /// </summary>
    private FolderPickerWindow(MailFolderTree tree, string title, string? optionText = null, string? initialFolderId = null) : this()
    {
        UiText.Apply(this);
        Title = title;
        // "fav" ist kein echter Ordner und wird aus der Picker-Auswahl entfernt.
        var roots = tree.Build(new MailFolderTreeOptions())
            .Where(n => n.Key != "fav")
            .Select(n => new FolderEntry(n))
            .ToList();

        FolderEntry? preselect = null;
        if (initialFolderId is not null)
        {
            foreach (var root in roots)
            {
                // ??= skips the search in later roots once a match is found, so only the first
                // root that contains the id gets expanded.
                preselect ??= Expand(root, initialFolderId);
            }
        }

        Tree.ItemsSource = roots;
        if (preselect is not null)
        {
            Tree.SelectedItem = preselect;
        }

        OptionBox.Content = optionText;
        // The checkbox stays hidden when optionText is null or empty, as it always is from
        // PickAsync.
        OptionBox.IsVisible = !string.IsNullOrEmpty(optionText);

        OkButton.Click += (_, _) =>
        {
            Close(Selected);
        };

        CancelButton.Click += (_, _) =>
        {
            Close(null);
        };
        Tree.DoubleTapped += (_, _) =>
        {
            // Double-tapping a shared root or empty space leaves the dialog open, whereas OK
            // closes it with null.
            if (Selected is not null)
            {
                Close(Selected);
            }
        };
    }

    private FolderItem? Selected
    {
        get
        {
            var folder = (Tree.SelectedItem as FolderEntry)?.Node.Folder;
            // Returning null here makes OK on a shared root act like Cancel.
            return folder is null || MailFolderTree.IsSharedRoot(folder) ? null : folder;
        }
    }

    /// <summary>Klappt alle Elternknoten des Ordners <paramref name="folderId"/> auf und liefert dessen Eintrag.</summary>
    private static FolderEntry? Expand(FolderEntry entry, string folderId)
    {
        // Depth-first search: a parent is expanded only on the way back up from a match, so
        // unrelated branches stay collapsed.
        if (entry.FolderId == folderId)
        {
            return entry;
        }

        foreach (var child in entry.Children)
        {
            var found = Expand(child, folderId);
            if (found is not null)
            {
                entry.IsExpanded = true;
                return found;
            }
        }

        return null;
    }

    /// <summary>Mit Optionshaken.</summary>
    /// <returns>(Ziel-Ordner, Optionshaken); der Ordner ist null bei Abbruch.</returns>
    public static async Task<(FolderItem Folder, bool Option)> PickWithOptionAsync(Window owner, MailFolderTree tree, string title, string optionText, string? initialFolderId)
    {
        var picker = new FolderPickerWindow(tree, title, optionText, initialFolderId);
        var folder = await picker.ShowDialog<FolderItem?>(owner);
        // Folder is null on cancel despite the non-nullable tuple type. The option is read after
        // the window closes and is false when unchecked or when IsChecked is null.
        return (folder!, picker.OptionBox.IsChecked == true);
    }

    /// <summary>Liefert den gewählten Ordner oder null bei Abbruch.</summary>
    public static Task<FolderItem?> PickAsync(Window owner, MailFolderTree tree, string title)
    {
        return new FolderPickerWindow(tree, title).ShowDialog<FolderItem?>(owner);
    }
}
