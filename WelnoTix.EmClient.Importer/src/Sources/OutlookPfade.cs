using System.IO;

namespace WelnoTix.EmClient.Importer.Sources;

/// <summary>
/// Outlooks Ablageorte für Signaturen und die NormalEmail-Vorlage mit den Schnellbausteinen.
/// </summary>
public static class OutlookPfade
{
    /// <summary>Das Roaming-Verzeichnis von Outlook/Office.</summary>
    private static string RoamingOffice =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft");

    /// <summary>Der Ordner mit Outlooks Signaturen.</summary>
    public static string Signaturordner => Path.Combine(RoamingOffice, "Signatures");

    /// <summary>Die NormalEmail-Vorlage mit den Schnellbausteinen.</summary>
    public static string NormalEmailTemplate => Path.Combine(RoamingOffice, "Templates", "NormalEmail.dotm");

    /// <summary>Der Vorlagenordner von Office.</summary>
    public static string Vorlagenordner => Path.Combine(RoamingOffice, "Templates");
}
