/*
 * Holds one calendar search hit for display: the event, its preformatted time and calendar texts,
 * and a color swatch brush.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using FluentIcons.Common;
using FluentIcons.Avalonia;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Ein gefundener Termin in der Ergebnisliste der Kalendersuche</summary>
public sealed class EventSearchEntry
{
    public required CalendarEvent Event { get; init; }
    /// <summary>
    /// The subject is recomputed from the event each time it is read, not stored.
    /// </summary>
    public string Subject => CalendarEditing.SubjectOf(Event);
    public required string When { get; init; }
    public required string Calendar { get; init; }
    public required IBrush Swatch { get; init; }
}
