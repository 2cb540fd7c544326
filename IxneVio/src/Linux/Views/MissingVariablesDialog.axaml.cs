/*
 * Bundles two collections: values keyed by placeholder with exact, case-sensitive ordinal
 * matching, and the selected template blocks.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Both properties are get-only, so callers fill the collections in place instead of replacing
/// them.
/// </summary>
public sealed class MissingVariablesResult
{
    /// <summary>Ausgefüllte Werte je Platzhalter-Key.</summary>
    public Dictionary<string, string> Values { get; } = new(StringComparer.Ordinal);

    /// <summary>Die vom Nutzer ausgewählten Blöcke.</summary>
    public List<TemplateBlock> Blocks { get; } = new();
}
