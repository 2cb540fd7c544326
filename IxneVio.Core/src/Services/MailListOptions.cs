/*
 * Holds the display options for one mail list: layout, preview and group switches, the visible
 * columns in display order with their widths, and the sort key with its direction. A new instance
 * starts with the column set from DefaultColumns, and DefaultColumns takes each column's width
 * from DefaultWidth. Sorting starts as "Date", descending. Each call to DefaultColumns builds a
 * new list, so separate option instances never share one column list.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Ein sichtbarer Kolumnenabschnitt mit konfigurierter Breite.</summary>
public sealed class MailListColumnSetting
{
    /// <summary>
    /// Which column this entry shows; its position within MailListOptions.Columns decides where it
    /// appears.
    /// </summary>
    public MailListColumn Column { get; set; }
    /// <summary>
    /// Width in pixels; nothing here limits it, so zero or negative values are kept as given.
    /// </summary>
    public int Width { get; set; }
}

/// <summary>Maillist-Anzeigeoptionen, die je Konto/Ordner (als JSON) gespeichert werden.</summary>
public sealed class MailListOptions
{
    /// <summary>
    /// Has no initializer, so it starts at the enum's default (zero) value.
    /// </summary>
    public MailListLayout Layout { get; set; }
    /// <summary>Vorschaubereich anzeigen (rechts bzw. unten).</summary>
    public bool ShowPreview { get; set; } = true;
    /// <summary>Gruppen/Threads der gewählten Sortierung anzeigen.</summary>
    public bool ShowGroups { get; set; } = true;
    /// <summary>Sichtbare Spalten in Anzeigereihenfolge mit Breite.</summary>
    public List<MailListColumnSetting> Columns { get; set; } = DefaultColumns();
    /// <summary>
    /// The sort key is a plain string and is not checked against any column here.
    /// </summary>
    public string Sort { get; set; } = "Date";
    public bool Descending { get; set; } = true;

    /// <summary>Vorgeschlagene Kolumnenbreite in Pixeln.</summary>
    public static int DefaultWidth(MailListColumn column) => column switch
    {
        MailListColumn.Importance or MailListColumn.Icon or MailListColumn.Attachment
            or MailListColumn.Flag => 24,
        MailListColumn.From or MailListColumn.To or MailListColumn.Cc
            or MailListColumn.Alias => 180,
        MailListColumn.Subject => 260,
        MailListColumn.Received or MailListColumn.Sent => 130,
        MailListColumn.Size => 70,
        MailListColumn.Categories => 120,
        MailListColumn.Folder => 140,
        _ => 100,
    };

    /// <summary>Standardspalten mit Standardbreiten.</summary>
    public static List<MailListColumnSetting> DefaultColumns() =>
        new[] { MailListColumn.Importance, MailListColumn.Icon, MailListColumn.Attachment,
                MailListColumn.From, MailListColumn.Subject, MailListColumn.Received, MailListColumn.Size,
                MailListColumn.Categories, MailListColumn.Flag }
            .Select(c => new MailListColumnSetting { Column = c, Width = DefaultWidth(c) })
            .ToList();
}
