/*
 * Immutable data shapes for a rich-text editor view: formatting flags and a font name, file
 * payloads as name, content type and bytes, and image details.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using WelnoTix.Localization;
using SkiaSharp;
using System.Text.Json;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Properties are init-only, so each instance is a fixed snapshot that cannot change after
/// creation.
/// </summary>
public sealed class EditorState
{
    public bool Bold { get; init; }
    public bool Italic { get; init; }
    public bool Underline { get; init; }
    public bool Strikethrough { get; init; }
    public bool BulletList { get; init; }
    public bool NumberList { get; init; }
    public bool AlignLeft { get; init; }
    public bool AlignCenter { get; init; }
    public bool AlignRight { get; init; }
    public bool AlignJustify { get; init; }
    /// <summary>
    /// Defaults to empty rather than null when it is not set.
    /// </summary>
    public string FontName { get; init; } = string.Empty;
}

public sealed record EditorFile(string FileName, string ContentType, byte[] Content);

public sealed record EditorImage(string Href, string Alt, int Width, int NaturalWidth);
