namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>Formatting at the caret of the <see cref="HtmlBodyEditor"/>, sent whenever it changes.</summary>
public sealed class EditorSelectionState : EventArgs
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

    /// <summary>The CSS font family list at the caret, or null.</summary>
    public string? FontName { get; init; }
}

/// <summary>A file dropped onto the editor.</summary>
public sealed class EditorFileEventArgs : EventArgs
{
    public EditorFileEventArgs(string fileName, string contentType, byte[] content)
    {
        FileName = fileName;
        ContentType = contentType;
        Content = content;
    }

    public string FileName { get; }
    public string ContentType { get; }
    public byte[] Content { get; }
}

/// <summary>The user asked for a quick part (F3) with this text before the caret.</summary>
public sealed class QuickPartRequestEventArgs : EventArgs
{
    public QuickPartRequestEventArgs(string textBeforeCaret)
    {
        TextBeforeCaret = textBeforeCaret;
    }

    public string TextBeforeCaret { get; }
}

/// <summary>Word and character counts of the selection, or of the whole text.</summary>
public sealed class EditorTextStatistics
{
    /// <summary>Whether the counts are of the selection only.</summary>
    public bool SelectionOnly { get; init; }
    public int Words { get; init; }
    public int Characters { get; init; }
    public int CharactersNoSpaces { get; init; }
    public int Paragraphs { get; init; }
}
