/*
 * Turns an exception into one short localized line for the user. Cancellation becomes a timeout
 * text. A TLS handshake failure anywhere in the inner-exception chain becomes a fixed TLS text
 * plus its bullet-point reasons. Anything else falls back to Text on the innermost exception.
 */
using System.Net.Security;
using MailKit.Security;

namespace WelnoTix.MailClient.IxneVio.Services;

public static class ErrorText
{
    public static string Describe(Exception ex)
    {
        if (ex is OperationCanceledException) return Localization.L.T("keine Antwort (Zeitüberschreitung)");

        var tls = Chain(ex).FirstOrDefault(e => e is SslHandshakeException);
        if (tls is not null)
        {
            // Keeps only bullet lines of the handshake message, so "• name mismatch\n• expired"
            // gives "name mismatch; expired"; when there are no bullet lines, the innermost
            // exception's text is used instead.
            var reasons = tls.Message.Split('\n')
                .Select(l => l.Trim())
                .Where(l => l.StartsWith('•'))
                .Select(l => l.TrimStart('•', ' '));
            var detail = string.Join("; ", reasons);
            if (detail.Length == 0) detail = Text(ex.GetBaseException());
            return Localization.L.T("TLS-Verbindung fehlgeschlagen (Zertifikat oder Verschlüsselung passen nicht zu Server und Port)")
                + (detail.Length > 0 ? ": " + detail : string.Empty);
        }

        return Text(ex.GetBaseException());
    }

    private static IEnumerable<Exception> Chain(Exception ex)
    {
        for (Exception? e = ex; e is not null; e = e.InnerException) yield return e;
    }

    // Besteht die Meldung nur aus einem Diagnose-Code ohne Leerzeichen (STARTTLS_REQUIRED),
    // den Klassennamen voranstellen.
    private static string Text(Exception ex)
    {
        var m = ex.Message.Trim();
        // An empty message yields just the type name, and a message with a space or without an
        // underscore is returned unchanged.
        if (m.Length > 0 && (m.Contains(' ') || !m.Contains('_'))) return m;
        return ex.GetType().Name + (m.Length > 0 ? " (" + m + ")" : string.Empty);
    }
}
