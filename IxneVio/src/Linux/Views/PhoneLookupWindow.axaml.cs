/*
 * Wraps a PhoneSource as a display row: name, kind, details and tooltip are computed once when the
 * row is built, while Enabled reads and writes the source directly.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using static WelnoTix.Localization.L;
using Avalonia.Threading;
using Avalonia.Controls.Primitives;
using FluentIcons.Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Layout;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Zeilenansicht einer Nummernquelle: Name plus Art und Inhalt.</summary>
public sealed class PhoneSourceRow(PhoneSource source)
{
    public PhoneSource Source { get; } = source;
    public string Name { get; } = PhoneLookup.SourceName(source);
    public string Kind { get; } = PhoneSourceReaders.KindName(source.Kind);
    public string Details { get; } = PhoneSourceReaders.Describe(source);
    /// <summary>
    /// The newline goes in as argument {1}, so number fields and name format show on separate
    /// tooltip lines.
    /// </summary>
    public string Tip { get; } = T("Nummern: {0}{1}Name: {2}", source.NumberFields, "\n", source.DisplayFormat);

    /// <summary>
    /// Not cached like the text properties: toggling the row changes the shared PhoneSource itself.
    /// </summary>
    public bool Enabled { get => Source.Enabled; set => Source.Enabled = value; }
}
