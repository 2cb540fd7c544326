namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>Teilnehmer einer Besprechung.</summary>
public class Attendee
{
    public string Name { get; set; } = string.Empty;

    public string Address { get; set; } = string.Empty;

    /// <summary>Erforderlich; sonst optional.</summary>
    public bool Required { get; set; } = true;

    public AttendeeResponse Response { get; set; }

    public override string ToString() => string.IsNullOrWhiteSpace(Name) ? Address : $"{Name} <{Address}>";
}

/// <summary>Anlage einer Mail, wie sie in der Liste steht; der Inhalt liegt in der MIME-Nachricht.</summary>
public class AttachmentInfo
{
    public string FileName { get; set; } = string.Empty;

    public string ContentType { get; set; } = "application/octet-stream";

    public long Size { get; set; }
}

/// <summary>Grundschrift beim Verfassen (je Konto).</summary>
public class ComposeFont
{
    public string Family { get; set; } = string.Empty;

    /// <summary>Größe in Punkt; 0 = Standard.</summary>
    public double Size { get; set; }

    /// <summary>Farbe als CSS-Wert (z. B. <c>#1b1b1b</c>); leer = Standard.</summary>
    public string Color { get; set; } = string.Empty;

    public bool Bold { get; set; }

    public bool Italic { get; set; }

    public bool Underline { get; set; }

    /// <summary>Zeilenabstand; 0 = ohne Angabe.</summary>
    public double LineHeight { get; set; }
}
