using System.Linq;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Welche Auswahlpunkte „Ort“ in Termin und Einladung anbieten: die fest eingestellten Orte

/// und die Ortsangaben der eingeladenen Kontakte, ohne doppelt besetzte Einträge.</summary>

public static class LocationChoices

{

    /// <summary>Einen Link aus dem Ort fischen, falls einer darin steht.</summary>

    public static string FindLink(string location)

    {

        // Splits on any whitespace, so each word of the place is tried separately; a null place
        // yields no candidates and returns null.
        foreach (string raw in (location ?? string.Empty).Split())

        {

            string candidate = raw.Trim('<', '>', '"', '|', '(', ')', '[', ']', '{', '}', '\'', ',', ';', '.', '!', '?');

            // Shorter tokens are skipped before parsing; "a.de" has four characters and is never
            // taken as a link.
            if (candidate.Length < 8) continue;

            string full = candidate.StartsWith("www.", System.StringComparison.OrdinalIgnoreCase) ? "https://" + candidate : candidate;

            // Only absolute http or https links whose host contains a dot count, so "mailto:" and
            // single-label hosts are passed over.
            if (System.Uri.TryCreate(full, System.UriKind.Absolute, out var uri)

                && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps)

                && uri.Host.Contains('.'))

                return full;

        }

        return null;

    }



    /// <summary>Die Kartensuche zu einem Ort, für den „Auf der Karte anzeigen“.</summary>

    public static string MapsUrl(string location)

        => "https://www.google.com/maps/search/?api=1&query=" + System.Uri.EscapeDataString(location.Trim());



    /// <summary>

    /// Die Auswahlpunkte, in der Reihenfolge: fest eingestellte Orte, dann die Ortsangaben der

    /// eingeladenen Kontakte.

    /// </summary>

    public static async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> BuildAsync(

        ProfileSession session, System.Collections.Generic.IEnumerable<string> standardLocations,

        System.Collections.Generic.IEnumerable<string> attendeeAddresses)

    {

        // Configured places come first, trimmed, with blank entries dropped; duplicates among them
        // are kept as given.
        var result = standardLocations.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l.Trim()).ToList();



        // Each invitee address is searched once, regardless of case, with at most five contact
        // hits each.
        foreach (string address in attendeeAddresses.Distinct(System.StringComparer.OrdinalIgnoreCase))

            foreach (ContactItem contact in await session.Items.SearchContactsAsync(address, 5, 0).ConfigureAwait(false))

            {

                // Groups and contacts that only matched the search loosely are skipped; the
                // address itself must be among the contact's emails.
                if (contact.IsGroup || !contact.Emails.Contains(address, System.StringComparer.OrdinalIgnoreCase)) continue;

                foreach (PostalAddress postal in new[] { contact.BusinessAddress, contact.HomeAddress })

                {

                    if (postal.IsEmpty) continue;

                    // The multi-line postal address becomes one line, prefixed with the contact's
                    // FileAs name.
                    string line = contact.FileAs + ", " + postal.ToString().Replace(System.Environment.NewLine, ", ");

                    // An entry already present, ignoring case, is not added again, so several
                    // invitees at one address show up once.
                    if (!result.Contains(line, System.StringComparer.CurrentCultureIgnoreCase))

                        result.Add(line);

                }

            }



        return result;

    }

}
