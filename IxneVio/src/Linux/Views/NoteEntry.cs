using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// One entry of the Notes tab's list.
/// </summary>
public sealed class NoteEntry
{
    public NoteEntry(NoteItem note, IReadOnlyList<CategoryItem> categories)
    {
        Note = note;
        // ToList fixes the dot colours when the entry is built, so later changes to the note's
        // categories or to the category list appear only in a new entry.
        Dots = CategoryMenu.Dots(note.Categories, categories).ToList();
    }

    /// <summary>
    /// The other properties read this note on every access, so they follow its current values,
    /// unlike Dots.
    /// </summary>
    public NoteItem Note { get; }

    /// <summary>Title shown on the card head.</summary>
    public string Title => Note.Title;

    /// <summary>Preview text of the note behind the card title.</summary>
    public string Preview => NoteRules.Preview(Note);

    /// <summary>Local date and time the note was last modified.</summary>
    public string Date => Note.ModifiedUtc.ToLocalTime()
                              .ToString("g", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>Local date and hour for the detailed list, for example 06.11.2026 18:14.</summary>
    public string ListDate => Note.ModifiedUtc.ToLocalTime()
                                  .ToString("dd.MM.yyyy HH:mm",
                                      System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>Category names joined for the list-view column.</summary>
    public string CategoriesText => string.Join(", ", Note.Categories);

    /// <summary>Card body colour.</summary>
    public IBrush Back => Colors2.Brush(NoteRules.Back(Note.Color));

    /// <summary>Card header colour.</summary>
    public IBrush Header => Colors2.Brush(NoteRules.Header(Note.Color));

    /// <summary>Colours of the note's categories, for the coloured dots.</summary>
    public List<IBrush> Dots { get; }
}
