using System.Text.Json;
using System.Text.RegularExpressions;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.Localization;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Describes a read mail the same way for all views.</summary>
/// <param name="Subject">Subject line; never empty.</param>
/// <param name="From">Display part and address of the sender.</param>
/// <param name="Recipients">To line including the displayed addresses.</param>
/// <param name="Date">Sent date in local time.</param>
/// <param name="AvatarName">Name the avatar initials and colour are picked from.</param>
/// <param name="Cc">Cc line; empty when there are none.</param>
/// <param name="Bcc">Bcc line; empty when there are none.</param>
/// <remarks>Each People list mirrors the corresponding line and keeps the addresses for the people menu.
/// Sender is null for messages without a usable From address.</remarks>
public sealed record MessageHeader(string Subject, string From, string Recipients, string Date, string AvatarName,
	string Cc = "", string Bcc = "")
{
	/// <summary>
	/// Null when the sender has no usable address, so the people menu offers no sender entry.
	/// </summary>
	public AddressInfo? Sender { get; init; }
	public IReadOnlyList<AddressInfo> ToPeople { get; init; } = Array.Empty<AddressInfo>();
	public IReadOnlyList<AddressInfo> CcPeople { get; init; } = Array.Empty<AddressInfo>();
	public IReadOnlyList<AddressInfo> BccPeople { get; init; } = Array.Empty<AddressInfo>();
}

/// <summary>
/// Shared rules for showing a mail in the web control: scripts of the mail must never run. The control blocks them
/// through <see cref="ContentPolicy"/> in the document and through <see cref="Decide"/> for every resource request.
/// </summary>
/// <remarks>
/// Links that point to a server rendered view stay in the control; mailto links open a new mail, all other links go
/// to the operating system.
/// </remarks>
public static partial class MessageView
{
	/// <summary>Host of the addresses under which server rendered views are delivered.</summary>
	public const string Host = "ixnevio.local";

	/// <summary>
	/// Headers of document responses: HTML and a policy that allows no script, as defence in depth next to the policy
	/// inside the document.
	/// </summary>
	public const string ResponseHeaders = "Content-Type: text/html; charset=utf-8\r\nContent-Security-Policy: script-src 'none'";

	/// <summary>Address of the server rendered view of mail <paramref name="navigation"/> points at.</summary>
	public static string MessageUri(int navigation) => $"https://{Host}/message/{navigation}";

	private static bool IsMessage(string uri)
		=> uri.StartsWith("https://" + Host + "/", StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// Network schemes a document may load resources from when the user has admitted external media.
	/// data: and cid: are allowed additionally and listed in <see cref="ContentPolicy"/>.
	/// </summary>
	private const string Network = " https: http:";

	/// <summary>Content policy for the document itself, without the attribute quoting.</summary>
	public static string ContentPolicy(bool allowExternal)
	{
		// Without external media only inline and data sources remain; with it, http and https are
		// appended to style, image and font sources.
		var network = allowExternal ? Network : string.Empty;
		return "default-src 'none'; script-src 'none'; object-src 'none'; frame-src 'none'; child-src 'none'; form-action 'none'; "
		       + $"base-uri 'none'; style-src 'unsafe-inline'{network}; img-src data: cid:{network}; font-src data:{network}; media-src 'none'";
	}

	/// <summary>
	/// Matches quoted and unquoted refresh values in any letter case, so an author refresh cannot
	/// navigate the shown document.
	/// </summary>
	[GeneratedRegex(@"<meta\b[^>]*http-equiv\s*=\s*[""']?refresh[^>]*>", RegexOptions.IgnoreCase)]
	private static partial Regex MetaRefresh();

	[GeneratedRegex(@"<head\b[^>]*>", RegexOptions.IgnoreCase)]
	private static partial Regex HeadTag();

	/// <summary>
	/// Puts the content policy and a no-referrer rule into a document directly after its opening head tag, so the
	/// control enforces them for the document itself. Refresh meta elements of the author are removed: a refresh must
	/// not navigate the document. A missing head is created.
	/// </summary>
	public static string WithContentPolicy(string html, bool allowExternal)
	{
		// Refresh elements go first so that none can stay in front of the inserted policy.
		html = MetaRefresh().Replace(html, string.Empty);
		var policy = "<meta http-equiv=\"Content-Security-Policy\" content=\""
		             + ContentPolicy(allowExternal) + "\"><meta name=\"referrer\" content=\"no-referrer\">";
		// Only the first head tag is used; the policy lands right after it so that it comes before
		// any content of the author.
		var head = HeadTag().Match(html);
		return head.Success
			? html.Insert(head.Index + head.Length, policy)
			: "<head>" + policy + "</head>" + html;
	}

	/// <summary>Tells what the web control shall do with a subresource request.</summary>
	/// <param name="uri">Address the subresource is requested from.</param>
	/// <param name="kind">Destination of the request.</param>
	/// <param name="allowExternal">Whether the user admitted external content in this window.</param>
	public static WebResourceDecision Decide(string uri, WebResourceKind kind, bool allowExternal)
	{
		// Message views are served by the client itself and are checked before any other rule.
		if (IsMessage(uri))
		{
			return WebResourceDecision.ServeMessage;
		}
		// data: URIs carry no network access.
		if (uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
		{
			return WebResourceDecision.Allow;
		}
		// Scripts, objects, frames and workers stay blocked even when external content is
		// admitted; everything else is blocked only without admission.
		var blocked = !allowExternal
		              || kind is WebResourceKind.Script or WebResourceKind.Object or WebResourceKind.Frame or WebResourceKind.Worker;

		return blocked ? WebResourceDecision.Block : WebResourceDecision.Allow;
	}

	/// <summary>Classifies a clicked link of a displayed message.</summary>
	public static LinkAction LinkActionOf(string uri)
	{
		if (IsMessage(uri))
		{
			return LinkAction.Stay;
		}
		return uri.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? LinkAction.Compose : LinkAction.OpenExternal;
	}

	/// <summary>Anchor a navigation targets within the same document, or null for a link to another document or none.</summary>
	/// <remarks>Only fragments of a message view, of about:blank, of about:srcdoc or without a document part count as
	/// anchors.</remarks>
	public static string? AnchorOf(string uri)
	{
		// Null and empty both mean no anchor.
		if (string.IsNullOrEmpty(uri))
		{
			return null;
		}
		var hash = uri.IndexOf('#');
		// A lone trailing "#" names no anchor, so it is treated like a link without a fragment.
		if (hash < 0 || hash == uri.Length - 1)
		{
			return null;
		}
		// A fragment of any other document is a link to that document.
		var document = uri[..hash];
		// An empty document part, as in "#top", is a fragment of the current document.
		if (document.Length > 0 && !IsMessage(document)
		                        && !document.Equals("about:blank", StringComparison.OrdinalIgnoreCase)
		                        && !document.Equals("about:srcdoc", StringComparison.OrdinalIgnoreCase))
		{
			return null;
		}
		try
		{
			// An escaped anchor such as "a%20b" becomes "a b", matching the id in the document.
			return Uri.UnescapeDataString(uri[(hash + 1)..]);
		}
		catch (UriFormatException)
		{
			// A fragment that cannot be unescaped is used as written rather than dropped.
			return uri[(hash + 1)..];
		}
	}

	/// <summary>Script bringing the element named by <paramref name="anchor"/> to the top of the view.</summary>
	/// <remarks>
	/// The element is looked up by id first and by name second; the script returns whether it was found.
	/// </remarks>
	public static string ScrollToAnchorScript(string anchor)
		=> "(function(n){var e=document.getElementById(n)||document.getElementsByName(n)[0];if(e){e.scrollIntoView({block:'start'});return true;}return false;})("
		   + JsonSerializer.Serialize(anchor) + ")";

	/// <summary>Raw text of the <c>text/calendar</c> part of an invitation message, or null when there is none.</summary>
	public static string? InvitationIcs(MimeMessage message)
	{
		// A calendar body part wins; an attachment ending in .ics is only the fallback.
		var part = message.BodyParts.OfType<TextPart>().FirstOrDefault(p => p.ContentType.IsMimeType("text", "calendar"))
		           ?? (MimeEntity?) message.Attachments.OfType<MimePart>()
			           .FirstOrDefault(p => p.FileName?.EndsWith(".ics", StringComparison.OrdinalIgnoreCase) == true);
		return part is null ? null : ReadText(part);
	}

	/// <summary>
	/// Text parts use their declared charset; other parts are decoded and read as UTF-8.
	/// </summary>
	private static string ReadText(MimeEntity entity)
	{
		if (entity is TextPart text)
		{
			return text.Text;
		}
		// A part without content, or an entity that is no MIME part, yields empty text rather than
		// null.
		if (entity is not MimePart { Content: not null } part)
		{
			return string.Empty;
		}
		using var buffer = new MemoryStream();
		part.Content.DecodeTo(buffer);
		return System.Text.Encoding.UTF8.GetString(buffer.ToArray());
	}

	/// <summary>Builds the header of a mail from the parsed message, falling back to the stored fields.</summary>
	/// <remarks>Sender, recipients and date come from the parsed message when it has them; the stored fields fill in
	/// otherwise. The subject always comes from the stored item.</remarks>
	public static MessageHeader Header(MailItem item, MimeMessage? message, IReadOnlySet<string>? ownAddresses = null)
	{
		// Only the first From mailbox is used when a mail lists several.
		var from = message?.From.Mailboxes.FirstOrDefault();
		var name = from?.Name ?? item.FromName;
		var address = from?.Address ?? item.FromAddress;
		// Parsed recipients are preferred; stored entries are used only when the parsed list has
		// no mailboxes.
		var to = ResolveAddresses(message?.To, item.To);
		var cc = ResolveAddresses(message?.Cc, item.Cc);
		// Blind copy recipients are only shown when the mail was sent from one of the own addresses.
		var bcc = ownAddresses != null && !string.IsNullOrEmpty(address) && ownAddresses.Contains(address.Trim().ToLowerInvariant())
			? ResolveAddresses(message?.Bcc, item.Bcc)
			: new List<AddressInfo>();

		// An empty list gives an empty line, which leaves Cc and Bcc blank in the header.
		var toLine = JoinDisplayNames(to);
		var ccLine = JoinDisplayNames(cc);
		var bccLine = JoinDisplayNames(bcc);
		// The subject falls back to a localized placeholder, keeping it non-empty.
		var header = new MessageHeader(
			string.IsNullOrWhiteSpace(item.Subject) ? L.T("(kein Betreff)") : item.Subject,
			string.IsNullOrWhiteSpace(name) ? address : $"{name} <{address}>",
			L.T("An: {0}", toLine),
			(message?.Date.LocalDateTime ?? item.SentUtc.ToLocalTime()).ToString("ddd dd.MM.yyyy HH:mm"),
			string.IsNullOrWhiteSpace(name) ? address : name,
			ccLine.Length > 0 ? L.T("Cc: {0}", ccLine) : string.Empty,
			bccLine.Length > 0 ? L.T("Bcc: {0}", bccLine) : string.Empty)
		{
			// The name may be null when both sources lack it; it is stored as empty text.
			Sender = string.IsNullOrWhiteSpace(address) ? null : new AddressInfo(name ?? string.Empty, address),
			ToPeople = to, CcPeople = cc, BccPeople = bcc
		};

		return header;
	}

	/// <summary>Builds a line of people from the MimeKit recipients, falling back to the stored address entries.</summary>
	/// <remarks>The MimeKit list is preferred whenever it holds mailboxes; it decodes encoded words in display names.
	/// </remarks>
	internal static List<AddressInfo> ResolveAddresses(InternetAddressList? mime, List<AddressInfo> synced)
		=> mime != null && mime.Mailboxes.Any()
			? mime.Mailboxes.Select(m => new AddressInfo(m.Name ?? string.Empty, m.Address)).ToList()
			: synced.ToList();

	/// <summary>Display names joined for a To, Cc or Bcc line.</summary>
	internal static string JoinDisplayNames(List<AddressInfo> people)
		=> string.Join("; ", people.Select(a => a.Display));

	/// <summary>Initials of a display name, as shown by an avatar when no picture is there.</summary>
	public static string Initials(string? name)
	{
		// Splitting at space, dot, at sign and hyphen takes initials from names as well as
		// addresses; "anna.berg@x" gives "AB".
		var initials = string.Concat((name ?? string.Empty).Split(new[] { ' ', '.', '@', '-' }, StringSplitOptions.RemoveEmptyEntries)
			.Take(2).Select(p => char.ToUpper(p[0])));
		// A name without letters or separators gives "?" so the avatar is never empty.
		return initials.Length == 0 ? "?" : initials;
	}

	/// <summary>Stable index for picking the avatar colour of a name, independent of runtime string hashing.</summary>
	public static int AvatarIndex(string? name, int count)
	{
		// Unchecked overflow keeps the hash deterministic across runs; the cast to uint maps
		// negative values into 0..count-1.
		var hash = 17;
		foreach (var ch in name ?? string.Empty)
		{
			hash = unchecked((hash * 31) + ch);
		}
		// A count of zero throws a division by zero.
		return (int) ((uint) hash % (uint) count);
	}

	/// <summary>Line saying the mail was answered and/or forwarded, or null when neither is marked.</summary>
	/// <remarks>Derived from the answered and forwarded flags. When both are set and both times are known, the line
	/// names them in order. Forwarded is true when forwarding was the only or the last action.
	/// </remarks>
	public static (string Text, bool Forwarded)? RepliedText(MailItem item, DateTime? answeredUtc, DateTime? forwardedUtc)
	{
		// Neither flag set means no line at all; times alone never produce one.
		if (!item.IsAnswered && !item.IsForwarded)
		{
			return null;
		}
		// Times are turned into local time only for display; the ordering below compares the UTC
		// values.
		DateTime? answered = answeredUtc?.ToLocalTime(), forwarded = forwardedUtc?.ToLocalTime();

		// Dated wording is used only when the needed times are known; otherwise the undated line
		// for the same flags is used.
		var text = (item.IsAnswered, item.IsForwarded) switch
		{
			(true, true) when answered is { } a && forwarded is { } f =>
				f > a ? L.T("Sie haben diese Nachricht am {0:d} um {0:t} Uhr weitergeleitet und am {1:d} um {1:t} Uhr beantwortet.", f, a)
				      : L.T("Sie haben diese Nachricht am {0:d} um {0:t} Uhr beantwortet und am {1:d} um {1:t} Uhr weitergeleitet.", a, f),
			(true, true) => L.T("Sie haben diese Nachricht beantwortet und weitergeleitet."),
			(_, true) when forwarded is { } f => L.T("Sie haben diese Nachricht am {0:d} um {0:t} Uhr weitergeleitet.", f),
			(_, true) => L.T("Sie haben diese Nachricht weitergeleitet."),
			_ when answered is { } a => L.T("Sie haben am {0:d} um {0:t} Uhr auf diese Nachricht geantwortet.", a),
			_ => L.T("Sie haben auf diese Nachricht geantwortet.")
		};
		// A missing time counts as earliest, so a forward without a time never counts as last.
		var forwardedLast = item.IsForwarded && item.IsAnswered && (forwardedUtc ?? DateTime.MinValue) > (answeredUtc ?? DateTime.MinValue);
		return (text, item.IsForwarded && (!item.IsAnswered || forwardedLast));
	}
}
