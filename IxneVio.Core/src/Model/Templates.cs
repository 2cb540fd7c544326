using System;
using System.Collections.Generic;

namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>Kategorie mit Farbe.</summary>
public class CategoryItem : StoreItem
{
    public string Name { get; set; } = string.Empty;

    /// <summary>Farbe (ARGB).</summary>
    public int Color { get; set; }

    public int SortOrder { get; set; }

    public override string ToString() => Name;
}

/// <summary>E‑Mail-Signatur.</summary>
public class SignatureItem : StoreItem
{
    public string Name { get; set; } = string.Empty;

    public string Html { get; set; } = string.Empty;

    public override string ToString() => Name;
}

/// <summary>Textbaustein oder Nachrichtenvorlage.</summary>
public class MailTemplateItem : StoreItem
{
    public TemplateKind Kind { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Subject { get; set; } = string.Empty;

    public string Html { get; set; } = string.Empty;

    /// <summary>Fragen, die der Baustein beantwortet, eine je Zeile.</summary>
    public string Questions { get; set; } = string.Empty;

    /// <summary>Herkunft (z. B. Import aus einem anderen Programm).</summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>Gestaltung, in die die Vorlage eingesetzt wird; leer = keine.</summary>
    public string LayoutId { get; set; } = string.Empty;

    /// <summary>Anlagen und eingebettete Bilder (mit <see cref="TemplateAttachment.ContentId"/>).</summary>
    public List<TemplateAttachment> Attachments { get; set; } = new();

    public override string ToString() => Name;
}

/// <summary>Anlage einer Vorlage.</summary>
public class TemplateAttachment
{
    public string FileName { get; set; } = string.Empty;

    public string ContentType { get; set; } = "application/octet-stream";

    /// <summary>Content-ID eines eingebetteten Bilds; leer bei einer gewöhnlichen Anlage.</summary>
    public string ContentId { get; set; } = string.Empty;

    public byte[] Content { get; set; } = Array.Empty<byte>();
}

/// <summary>Gelernte Antwort auf eine zitierte Frage.</summary>
public class CitationAnswer : StoreItem
{
    public string Question { get; set; } = string.Empty;

    public string Answer { get; set; } = string.Empty;

    /// <summary>Wie oft die Antwort gegeben wurde.</summary>
    public int Count { get; set; } = 1;

    public DateTime LastUsedUtc { get; set; } = DateTime.UtcNow;
}
