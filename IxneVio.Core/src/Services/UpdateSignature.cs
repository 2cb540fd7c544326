// Stand-in for the maker's update signature check (signed release data, checked against the
// maker's public key). That key is not part of this code, so no signature can be verified here:
// Verify always refuses, and no update passes the check.
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Die signierten Angaben eines Update-Pakets.</summary>
public sealed class SignedRelease
{
    public string Version { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
}

/// <summary>Prüft die Signatur eines Update-Pakets.</summary>
public static class UpdateSignature
{
    /// <summary>Prüft die signierten Daten; ohne Prüfschlüssel wird jede Signatur abgelehnt.</summary>
    public static SignedRelease Verify(byte[] signed, string? publicKey, string? keyId, DateTime? nowUtc)
        => throw new InvalidDataException(L.T("Die Signatur des Updates lässt sich nicht prüfen. Aus Sicherheitsgründen wird es nicht installiert."));

    /// <summary>Die signierten Angaben müssen zu Release und Plattform passen.</summary>
    public static void EnsureMatches(SignedRelease signature, ReleaseInfo release, string platform)
    {
        if (signature.Version != release.Version || !signature.Platform.Equals(platform, StringComparison.OrdinalIgnoreCase)
            || !signature.Sha256.Equals(release.Sha256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException(L.T("Die Signatur passt nicht zu diesem Update."));
    }
}
