/*
 * Imports data from another mail client into the current profile in two passes. ScanAsync reads
 * the foreign client, marks each account, signature, snippet, template, category, rule, contact
 * and appointment as already present or new against a snapshot of the profile, and returns entries
 * with new importable ones preselected. ImportAsync then writes the selected entries through
 * Session, creating signatures first so that accounts added later in the loop can get their
 * default signature ids. Folder paths for rules and favorites are resolved by FindFolder against
 * the mail folders of all accounts.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>Übernimmt Konten, Signaturen, Vorlagen, Kategorien, Regeln, Favoriten, Kontakte und Termine aus einem anderen Mail-Client.</summary>
public class ClientImporter
{
	/// <summary>Hinweise zum letzten Import.</summary>
	public List<string> Notes { get; } = [];

	public ClientImporter(ProfileSession session, ImportSource source)
	{
		Session = session;
		Source = source;
	}

	protected ProfileSession Session { get; }
	protected ImportSource Source { get; }

	/// <summary>Anzeigename des Clients.</summary>
	public static string SourceName(ImportSource source) => source switch
	{
		ImportSource.Thunderbird => "Thunderbird",
		ImportSource.EmClient => "eM Client",
		_ => "Outlook"
	};

	/// <summary>Kennzeichnung übernommener Termine in der UID, damit sie sich beim Wiederholen ersetzen lassen.</summary>
	protected string EventUidPrefix => Source switch
	{
		ImportSource.Thunderbird => "thunderbird:",
		ImportSource.EmClient => "emclient:",
		_ => "outlook:"
	};

	/// <summary>Bereits vorhandene Posten im Profil (Duplikat-Erkennung).</summary>
	protected sealed class ExistingItems
	{
		/// <summary>
		/// These empty defaults use the default comparer; LoadExistingAsync replaces the five
		/// init-only sets with sets whose comparers match each lookup, such as case-insensitive
		/// names and ordinal-ignore-case addresses.
		/// </summary>
		public HashSet<string> Signatures { get; init; } = [];
		/// <summary>
		/// Keys are the template kind plus the name lowercased with the invariant culture, so
		/// callers must lowercase before Contains, as ScanAsync does; a snippet and a message
		/// template with the same name never collide.
		/// </summary>
		public HashSet<(TemplateKind, string)> Templates { get; init; } = [];
		public HashSet<string> Categories { get; init; } = [];
		public HashSet<string> Rules { get; init; } = [];
		public HashSet<string> Accounts { get; init; } = [];
		/// <summary>
		/// Keyed by ContactKey; stays empty unless contacts are requested, in which case it is
		/// replaced after construction, which is why it has a setter.
		/// </summary>
		public HashSet<string> Contacts { get; set; } = new(StringComparer.CurrentCultureIgnoreCase);
		/// <summary>
		/// Holds only UIDs carrying this source's EventUidPrefix, compared ordinally, so events
		/// from other origins never count as duplicates.
		/// </summary>
		public HashSet<string> Events { get; set; } = new(StringComparer.Ordinal);
		/// <summary>Kontenliste und Ordnerliste – für die Auflösung der Favoriten; einmal geladen und dann mitgeführt.</summary>
		public List<MailAccount> MailAccounts { get; set; } = [];
		/// <summary>
		/// Filled only when favorites are requested; otherwise both lists stay empty.
		/// </summary>
		public List<FolderItem> MailFolders { get; set; } = [];
	}

	/// <summary>
	/// Builds the duplicate snapshot ScanAsync compares against; it is taken once, so items added
	/// to the profile after the scan are not reflected in the Exists flags.
	/// </summary>
	protected async Task<ExistingItems> LoadExistingAsync(OutlookImportOptions options)
	{
		var items = Session.Items;

		// Accounts with an empty address are dropped, so an imported account whose address is
		// empty is never flagged as existing.
		var existing = new ExistingItems
		{
			Signatures = (await items.GetSignaturesAsync()).Select(s => s.Name).ToHashSet(StringComparer.CurrentCultureIgnoreCase),
			Templates = (await items.GetTemplatesAsync()).Select(t => (t.Kind, t.Name.ToLowerInvariant())).ToHashSet(),
			Categories = (await items.GetCategoriesAsync()).Select(c => c.Name).ToHashSet(StringComparer.CurrentCultureIgnoreCase),
			Rules = (await items.GetRulesAsync()).Select(r => r.Name).ToHashSet(StringComparer.CurrentCultureIgnoreCase),
			Accounts = (await Session.Accounts.GetAllAsync()).Select(a => a.EmailAddress).Where(a => a.Length > 0).ToHashSet(StringComparer.OrdinalIgnoreCase)
		};

		if (options.Favorites)
		{
			(existing.MailAccounts, existing.MailFolders) = await LoadMailFoldersAsync();
		}

		// The local account is fetched unconditionally; contacts and appointments are compared
		// only within it.
		var local = await Session.Accounts.GetLocalAccountAsync();

		if (options.Contacts)
		{
			// For example, a contact with FileAs "Team" and no primary address yields the key
			// "Team|".
			existing.Contacts = (await Session.Store.QueryAsync<ContactItem>(Collections.Contacts, StoreQuery.By("AccountId", local.Id)))
				.Select(ContactKey).ToHashSet(StringComparer.CurrentCultureIgnoreCase);
		}

		if (options.Appointments)
		{
			// A UID like "thunderbird:abc" is kept on a Thunderbird import; an event whose UID
			// lacks the prefix is ignored, so only events from an earlier import of the same
			// client are matched.
			existing.Events = (await Session.Store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By("AccountId", local.Id)))
				.Select(e => e.ICalUid).Where(u => u.StartsWith(EventUidPrefix, StringComparison.Ordinal)).ToHashSet(StringComparer.Ordinal);
		}

		return existing;
	}

	/// <summary>Liest den jeweiligen Client.</summary>
	protected virtual ForeignClientData ReadClient(OutlookImportOptions options, IProgress<string> progress, CancellationToken ct) => Source switch
	{
		ImportSource.Thunderbird => ThunderbirdReader.Read(options, progress, ct, options.ThunderbirdProfile),
		ImportSource.EmClient => EmClientReader.Read(options, progress, ct),
		_ => throw new NotSupportedException(L.T("Der Import aus {0} ist auf diesem System nicht möglich.", SourceName(Source)))
	};

	/// <summary>
	/// Clears Notes, snapshots the profile, then reads the client and turns every read item into
	/// one entry whose Exists flag comes from the snapshot. Favorites are not produced here. Finish
	/// orders the result and sets the preselection.
	/// </summary>
	public virtual async Task<List<OutlookImportEntry>> ScanAsync(OutlookImportOptions options, IProgress<string> progress, CancellationToken ct)
	{
		Notes.Clear();
		var existing = await LoadExistingAsync(options);
		// The reader runs on the thread pool; the token both cancels a task that has not started
		// and is passed on to the reader itself.
		var data = await Task.Run(() => ReadClient(options, progress, ct), ct);
		// The client's display name serves as Source for categories, which carry no origin of
		// their own.
		var source = SourceName(Source);

		var entries = new List<OutlookImportEntry>();

		foreach (var account in data.Accounts)
		{
			// The address is the entry's name and the duplicate key; the account's own name is
			// shown as its source.
			entries.Add(new OutlookImportEntry
			{
				Kind = OutlookImportKind.Account,
				Name = account.EmailAddress,
				Source = account.Name,
				Detail = AccountDetail(account),
				Payload = account,
				Exists = existing.Accounts.Contains(account.EmailAddress)
			});
		}

		foreach (var signature in data.Signatures)
		{
			// DefaultFor is carried into SignatureFor so SignatureDefaults can later map the
			// address to this signature.
			var entry = FromTextItem(signature.Item, OutlookImportKind.Signature, existing.Signatures.Contains(signature.Item.Name), signature.DefaultFor);
			// The default-for text only fills an empty detail, so a signature with 2 images shows
			// "2 Bild(er)" instead.
			if (signature.DefaultFor.Length > 0 && entry.Detail.Length == 0) entry.Detail = L.T("Standard für {0}", signature.DefaultFor);
			entries.Add(entry);
		}

		foreach (var snippet in data.Snippets)
		{
			// The name is lowercased to match the key format of ExistingItems.Templates.
			entries.Add(FromTextItem(snippet, OutlookImportKind.Snippet, existing.Templates.Contains((TemplateKind.Snippet, snippet.Name.ToLowerInvariant()))));
		}

		foreach (var template in data.Templates)
		{
			entries.Add(FromTextItem(template, OutlookImportKind.Template, existing.Templates.Contains((TemplateKind.Message, template.Name.ToLowerInvariant()))));
		}

		foreach (var category in data.Categories)
		{
			entries.Add(new OutlookImportEntry
			{
				Kind = OutlookImportKind.Category,
				Name = category.Name,
				Source = source,
				Payload = category,
				Exists = existing.Categories.Contains(category.Name)
			});
		}

		foreach (var rule in data.Rules)
		{
			// Rules that failed to read get no detail text, only their error.
			entries.Add(new OutlookImportEntry
			{
				Kind = OutlookImportKind.Rule,
				Name = rule.Rule.Name,
				Source = rule.Mailbox,
				Detail = rule.Error == null ? RuleDetail(rule) : string.Empty,
				Payload = rule,
				Error = rule.Error,
				Exists = existing.Rules.Contains(rule.Rule.Name)
			});
		}

		// Each contact arrives paired with the name of the folder it came from.
		foreach (var (contact, folder) in data.Contacts)
		{
			entries.Add(new OutlookImportEntry
			{
				Kind = OutlookImportKind.Contact,
				Name = contact.FileAs,
				Source = folder,
				Detail = contact.IsGroup ? L.T("Gruppe, {0} Mitglieder", contact.Members.Count) : contact.PrimaryEmail,
				Payload = contact,
				Exists = existing.Contacts.Contains(ContactKey(contact))
			});
		}

		// Each event carries its folder and its own read error, if any.
		foreach (var (ev, folder, error) in data.Events)
		{
			entries.Add(new OutlookImportEntry
			{
				Kind = OutlookImportKind.Appointment,
				Name = ev.Subject,
				Source = folder,
				Detail = AppointmentDetail(ev),
				Payload = ev,
				Error = error,
				Exists = existing.Events.Contains(ev.ICalUid)
			});
		}

		// Ordering and preselection happen in Finish.
		return Finish(entries);
	}

	protected static List<OutlookImportEntry> Finish(List<OutlookImportEntry> entries)
	{
		// OrderBy on a bool puts false first, so accounts come first; the sort is stable, so all
		// other kinds keep their scan order.
		var result = entries.OrderBy(e => e.Kind != OutlookImportKind.Account).ToList();
		// Only new importable entries are preselected; existing ones must be chosen by hand and
		// are then replaced only with overwrite.
		foreach (var entry in result) entry.Selected = entry.IsImportable && !entry.Exists;
		return result;
	}

	protected static string AppointmentDetail(CalendarEvent ev)
	{
		// All-day events format StartUtc unconverted, so the calendar date is not shifted by the
		// time-zone offset; timed events are shown in local time.
		var date = ev.AllDay ? ev.StartUtc.ToString("dd.MM.yyyy") : ev.StartUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm");
		// Recurring events get the recurrence description appended after a comma.
		return ev.Recurrence == null
			? date
			: date + ", " + RecurrenceExpander.Describe(ev.Recurrence);
	}

	/// <summary>Favorit: der gemerkte Pfad wird gegen die angelegten Konten und deren Hauptordner aufgelöst.</summary>
	protected static OutlookImportEntry FavoriteEntry(OutlookFavorite favorite, List<MailAccount> accounts, List<FolderItem> folders)
	{
		// Passing Special lets a main folder such as the inbox be found by its kind rather than
		// its name.
		var target = FindFolder(accounts, folders, favorite.Path, favorite.Special);
		var account = target == null ? null : accounts.FirstOrDefault(a => a.Id == target.AccountId);

		// The name is the last path segment, for example "Alt" from "\Postfach\Projekte\Alt\". A
		// favorite counts as existing when its folder is already a favorite or is the inbox.
		var entry = new OutlookImportEntry
		{
			Kind = OutlookImportKind.Favorite,
			Name = favorite.Path.Trim('\\').Split('\\').Last(),
			Source = favorite.Path,
			Detail = target != null ? $"{favorite.Path} → {account?.DisplayName}: {target.Name}" : favorite.Path,
			Payload = favorite,
			Error = target == null ? L.T("Ordner gibt es in IxneVio (noch) nicht") : null,
			Exists = target != null && (target.IsFavorite || target.Special == SpecialFolder.Inbox)
		};

		return entry;
	}

	/// <summary>
	/// The separator is not escaped, so two contacts whose FileAs and address split differently
	/// around "|" produce the same key.
	/// </summary>
	protected static string ContactKey(ContactItem contact) => contact.FileAs + "|" + contact.PrimaryEmail;

	/// <summary>
	/// Image count becomes the detail; signatureFor stays empty for snippets and templates.
	/// </summary>
	protected static OutlookImportEntry FromTextItem(ForeignTextItem item, OutlookImportKind kind, bool exists, string signatureFor = "") => new()
	{
		Kind = kind,
		Name = item.Name,
		Source = item.SourceLabel,
		Detail = item.ImageCount > 0 ? $"{item.ImageCount} Bild(er)" : string.Empty,
		Payload = item,
		Error = item.Error,
		Exists = exists,
		SignatureFor = signatureFor
	};

	/// <summary>
	/// Any kind other than POP3 or Microsoft 365 is described as IMAP.
	/// </summary>
	protected static string AccountDetail(MailAccount a) => a.Kind switch
	{
		AccountKind.Pop3 => L.T("POP3 {0} – Kennwort beim ersten Abgleich", a.IncomingHost),
		AccountKind.Microsoft365 => L.T("Microsoft 365 / Exchange – Anmeldung beim ersten Abgleich"),
		_ => L.T("IMAP {0} – Kennwort beim ersten Abgleich", a.IncomingHost)
	};

	/// <summary>
	/// Produces "conditions → actions", e.g. a rule with FromContains "news" and MarkAsRead gives
	/// "von „news“ → als gelesen markieren". With both lists empty the text is just " → ". The
	/// disabled note mirrors ImportAsync, which switches off enabled rules flagged Broader.
	/// </summary>
	protected static string RuleDetail(OutlookRule source)
	{
		var r = source.Rule;
		var conditions = new List<string>();
		if (r.AllMessages) conditions.Add(L.T("alle Nachrichten"));
		if (r.FromContains.Length > 0) conditions.Add(L.T("von „{0}“", r.FromContains));
		if (r.ToContains.Length > 0) conditions.Add(L.T("an „{0}“", r.ToContains));
		if (r.SubjectContains.Length > 0) conditions.Add(L.T("Betreff „{0}“", r.SubjectContains));
		if (r.BodyContains.Length > 0) conditions.Add(L.T("Text „{0}“", r.BodyContains));
		if (r.OnlyWithAttachments) conditions.Add(L.T("mit Anlagen"));
		if (r.OnlyHighImportance) conditions.Add("hohe Wichtigkeit");
		if (source.AccountAddress.Length > 0) conditions.Add(L.T("Konto {0}", source.AccountAddress));

		var actions = new List<string>();
		// Only the last segment of the target path is shown.
		if (source.FolderPath.Length > 0) actions.Add(L.T("verschieben nach „{0}“", source.FolderPath.Trim('\\').Split('\\').Last()));
		if (r.MarkAsRead) actions.Add(L.T("als gelesen markieren"));
		if (r.Delete) actions.Add(L.T("löschen"));
		if (r.Flag) actions.Add("kennzeichnen");
		if (r.AssignCategory.Length > 0) actions.Add(L.T("Kategorie „{0}“", r.AssignCategory));
		if (r.ForwardTo.Length > 0) actions.Add("weiterleiten an " + r.ForwardTo);
		if (r.PlaySoundFile.Length > 0) actions.Add(L.T("Ton „{0}“ abspielen", Path.GetFileNameWithoutExtension(r.PlaySoundFile)));
		if (r.StopProcessing) actions.Add(L.T("keine weiteren Regeln"));

		var detail = string.Join(", ", conditions) + " → " + string.Join(", ", actions);
		// Omitted lists rule parts that could not be carried over.
		if (source.Omitted.Count > 0) detail += L.T(" · nicht übertragen: ") + string.Join(", ", source.Omitted);
		if (source.Broader && source.Enabled) detail += L.T(" · wird ausgeschaltet übernommen");

		return detail;
	}

	/// <summary>
	/// Works from lists read once up front; categories, rules and accounts added during the loop
	/// are appended to them, so later entries in the same run see earlier ones. Each entry runs in
	/// its own try, so one failure lands in Errors and the loop continues.
	/// </summary>
	public async Task<OutlookImportResult> ImportAsync(IReadOnlyList<OutlookImportEntry> entries, bool overwrite, IProgress<string> progress, CancellationToken ct)
	{
		var result = new OutlookImportResult();
		var items = Session.Items;

		var signatures = await items.GetSignaturesAsync();
		var templates = await items.GetTemplatesAsync();
		var categories = await items.GetCategoriesAsync();
		var rules = await items.GetRulesAsync();
		var accounts = await Session.Accounts.GetAllAsync();
		var local = await Session.Accounts.GetLocalAccountAsync();
		// Contacts and appointments go into the local account's first contacts and calendar
		// folders.
		var folders = await Session.Store.GetFoldersAsync(local.Id);
		var contactFolder = folders.FirstOrDefault(f => f.Kind == FolderKind.Contacts);
		// When either folder is missing, the matching case's guard fails and those entries are
		// neither counted, skipped nor reported.
		var calendarFolder = folders.FirstOrDefault(f => f.Kind == FolderKind.Calendar);

		// Signaturen zuerst anlegen: neue Konten bekommen ihre Standard-Signatur, bevor sie hinzukommen (der Abgleich,
		// den AddAsync startet, schreibt seine Kopie des Kontos), vorhandene Konten danach.
		var importedSignatures = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
		// Computed lazily once and shared by the account case and the pass after the loop.
		List<(string Address, string AsClient, string AsReply)>? signatureDefaults = null;

		// The stable sort moves signatures to the front and keeps the remaining order, so accounts
		// placed first by Finish are added before rules look them up.
		foreach (var entry in entries.Where(e => e.Selected && e.IsImportable).OrderBy(e => e.Kind != OutlookImportKind.Signature))
		{
			// Checked outside the try, so cancellation ends the whole import instead of being
			// recorded as an entry error.
			ct.ThrowIfCancellationRequested();
			progress.Report(entry.KindText + ": " + entry.Name);

			try
			{
				switch (entry.Kind)
				{
					case OutlookImportKind.Signature when entry.Payload is ForeignTextItem signature:
					{
						var found = signatures.FirstOrDefault(s => string.Equals(s.Name, signature.Name, StringComparison.CurrentCultureIgnoreCase));
						// A skipped signature is still recorded with its existing id so account
						// defaults can point to it.
						if (found != null && !overwrite) { result.Skipped++; importedSignatures[signature.Name] = found.Id; continue; }
						// Overwriting reuses the found item and therefore keeps its id.
						var item = found ?? new SignatureItem { Name = signature.Name };
						item.Html = Html(signature);
						await items.SaveSignatureAsync(item);
						importedSignatures[signature.Name] = item.Id;
						result.Count(entry.Kind);
						break;
					}

					case OutlookImportKind.Snippet or OutlookImportKind.Template when entry.Payload is ForeignTextItem text:
					{
						var kind = entry.Kind == OutlookImportKind.Snippet ? TemplateKind.Snippet : TemplateKind.Message;
						var found = templates.FirstOrDefault(t => t.Kind == kind && string.Equals(t.Name, text.Name, StringComparison.CurrentCultureIgnoreCase));
						if (found != null && !overwrite) { result.Skipped++; continue; }
						var item = found ?? new MailTemplateItem { Name = text.Name, Kind = kind };
						item.Html = Html(text);
						item.Subject = text.Subject;
						// Only the Outlook source gets a prefix; other readers' labels are stored
						// unchanged.
						item.Source = Source == ImportSource.Outlook ? "Outlook: " + text.SourceLabel : text.SourceLabel;
						// Missing content ids become empty and missing content types become
						// "application/octet-stream".
						item.Attachments = text.Attachments.Select(a => new TemplateAttachment
						{
							FileName = a.FileName, Content = a.Content, ContentId = a.ContentId ?? string.Empty,
							ContentType = a.ContentType ?? "application/octet-stream"
						}).ToList();
						await items.SaveTemplateAsync(item);
						result.Count(entry.Kind);
						break;
					}

					case OutlookImportKind.Category when entry.Payload is CategoryItem category:
					{
						var found = categories.FirstOrDefault(c => string.Equals(c.Name, category.Name, StringComparison.CurrentCultureIgnoreCase));
						if (found != null)
						{
							if (!overwrite) { result.Skipped++; continue; }
							// Overwriting an existing category changes only its color.
							found.Color = category.Color;
							await items.SaveCategoryAsync(found);
						}
						else
						{
							// New categories go to the end: with 5 existing, the next two new ones
							// get 5 and 6, because each is added to the list.
							category.SortOrder = categories.Count;
							await items.SaveCategoryAsync(category);
							categories.Add(category);
						}
						result.Count(entry.Kind);
						break;
					}

					case OutlookImportKind.Rule when entry.Payload is OutlookRule source:
					{
						var rule = source.Rule;
						var existing = rules.FirstOrDefault(r => string.Equals(r.Name, rule.Name, StringComparison.CurrentCultureIgnoreCase));
						if (existing != null && !overwrite) { result.Skipped++; continue; }
						// Taking over the id and sort order makes the save replace the existing
						// rule in place.
						if (existing != null) rule.Id = existing.Id;
						rule.SortOrder = existing?.SortOrder ?? rules.Count;

						// Was nicht übertragen wurde und deshalb eine zu breite Regel ergeben würde, steht ausgeschaltet über –
						// samt Hinweis, was zu tun ist, damit die Regel ihrem Ursprung entspricht statt ihn stillschweigend zu verfehlen.
						var problems = new List<string>();
						if (source.Broader) problems.Add(L.T("nicht übertragen: ") + string.Join(", ", source.Omitted));

						// The account binding stays empty unless the rule's address matches an
						// account, including one added earlier in this run.
						rule.AccountId = string.Empty;
						if (source.AccountAddress.Length > 0)
						{
							var account = accounts.FirstOrDefault(a => string.Equals(a.EmailAddress, source.AccountAddress, StringComparison.OrdinalIgnoreCase));
							if (account != null) rule.AccountId = account.Id;
							else problems.Add(L.T("Konto {0} gibt es in IxneVio (noch) nicht", source.AccountAddress));
						}

						// An empty path resolves to an empty id; a non-empty path that finds no
						// folder is recorded as a problem below.
						rule.MoveToFolderId = await ResolveFolderAsync(source.FolderPath);
						if (source.FolderPath.Length > 0 && rule.MoveToFolderId.Length == 0) problems.Add(L.T("Zielordner „{0}“ gibt es in IxneVio (noch) nicht", source.FolderPath));

						// Ohne die übertragene Tondatei kann die Regel den Ton nicht abspielen; der Pfad bleibt,
						// damit man ihn neu wählen kann – darauf weisen wir besonders hin.
						if (rule.PlaySoundFile.Length > 0 && !File.Exists(Environment.ExpandEnvironmentVariables(rule.PlaySoundFile)))
						{
							result.Notes.Add(L.T("Regel „{0}“: die Tondatei „{1}“ gibt es auf diesem Rechner nicht – bitte in der Regel eine andere wählen.", rule.Name, rule.PlaySoundFile));
						}

						// Any problem leaves the rule disabled; a rule disabled at its source
						// stays disabled without a note.
						rule.Enabled = source.Enabled && problems.Count == 0;
						if (source.Enabled && problems.Count > 0)
						{
							result.Notes.Add(L.T("Regel „{0}“ ausgeschaltet übernommen – {1}. Bitte unter Datei → Regeln prüfen und einschalten.", rule.Name, string.Join("; ", problems)));
						}

						await items.SaveRuleAsync(rule);
						// New rules join the list so the next new rule gets the following sort
						// order.
						if (existing == null) rules.Add(rule);
						result.Count(entry.Kind);
						break;
					}

					case OutlookImportKind.Favorite when entry.Payload is OutlookFavorite favorite:
					{
						// Folders are reloaded for every favorite rather than taken from the scan.
						var (acc, mailFolders) = await LoadMailFoldersAsync();
						var target = FindFolder(acc, mailFolders, favorite.Path, favorite.Special);
						if (target == null)
						{
							result.Errors.Add(L.T("Favorit „{0}“: Ordner gibt es in IxneVio (noch) nicht.", favorite.Path));
							// An unresolved folder is reported as an error, not counted as
							// skipped.
							break;
						}
						if (target.IsFavorite || target.Special == SpecialFolder.Inbox) { result.Skipped++; continue; }
						target.IsFavorite = true;
						await items.SaveFolderAsync(target);
						result.Count(entry.Kind);
						break;
					}

					case OutlookImportKind.Account when entry.Payload is MailAccount account:
					{
						// Accounts are never overwritten; a matching address always skips.
						if (accounts.Any(a => string.Equals(a.EmailAddress, account.EmailAddress, StringComparison.OrdinalIgnoreCase))) { result.Skipped++; continue; }
						// Defaults are set before AddAsync so the account is stored with them; the
						// note is added only when a default changed.
						if (importedSignatures.Count > 0 && SetDefaultSignatures(account, importedSignatures, signatureDefaults ??= SignatureDefaults(entries)))
							result.Notes.Add(L.T("Standardsignaturen für {0} übernommen.", account.DisplayName));
						await Session.Accounts.AddAsync(account);
						// Appending lets later duplicate entries be skipped and later rules
						// resolve this account.
						accounts.Add(account);
						result.Count(entry.Kind);
						break;
					}

					case OutlookImportKind.Contact when entry.Payload is ContactItem contact && contactFolder != null:
					{
						// Exists comes from the scan; the current contact with the same key is
						// looked up again so the save replaces it.
						if (entry.Exists)
						{
							if (!overwrite) { result.Skipped++; continue; }
							var found = (await Session.Store.QueryAsync<ContactItem>(Collections.Contacts, StoreQuery.By("AccountId", local.Id))).FirstOrDefault(x => ContactKey(x) == ContactKey(contact));
							// If the contact has since disappeared, it is saved as a new one.
							if (found != null) contact.Id = found.Id;
						}
						contact.AccountId = local.Id;
						contact.FolderId = contactFolder.Id;
						await items.SaveContactAsync(contact);
						result.Count(entry.Kind);
						break;
					}

					case OutlookImportKind.Appointment when entry.Payload is CalendarEvent ev && calendarFolder != null:
					{
						if (entry.Exists)
						{
							if (!overwrite) { result.Skipped++; continue; }
							// The UID lookup is not limited to the local account; the first match
							// supplies the id.
							var found = (await Session.Store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By("ICalUid", ev.ICalUid).Limit(1))).FirstOrDefault();
							if (found != null) ev.Id = found.Id;
						}
						ev.AccountId = local.Id;
						ev.FolderId = calendarFolder.Id;
						await items.SaveEventAsync(ev, false);
						result.Count(entry.Kind);
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are reported as kind, quoted name and exception message.
				result.Errors.Add($"{entry.KindText} „{entry.Name}“: {ex.Message}");
			}
		}

		// Signaturen an den importierten Konten, soweit die Standardwahl übernommen wurde.
		if (importedSignatures.Count > 0)
		{
			// Runs after the loop for the accounts that were there before; accounts added in this run
			// got their defaults before they were added.
			await ApplyDefaultSignaturesAsync(importedSignatures, signatureDefaults ?? SignatureDefaults(entries), result);
		}

		return result;
	}

	/// <summary>
	/// Welche importierte Signatur Standard für neue Nachrichten und Antworten eines Kontos ist – hier nach der
	/// Zuordnung, die der Client je Signatur geliefert hat.
	/// </summary>
	protected virtual List<(string Address, string AsClient, string AsReply)> SignatureDefaults(IReadOnlyList<OutlookImportEntry> entries) => entries
		.Where(e => e.Kind == OutlookImportKind.Signature && e.SignatureFor.Length > 0)
		.Select(e => (e.SignatureFor, e.Name, e.Name))
		.ToList();

	/// <summary>Standard-Signaturen der Konten setzen. Nicht vorhandene Signaturen (übersprungen) lassen den Standard unberührt.</summary>
	private async Task ApplyDefaultSignaturesAsync(Dictionary<string, string> signatureIds, IEnumerable<(string Address, string AsClient, string AsReply)> defaults, OutlookImportResult result)
	{
		// Accounts are reloaded from the store, so those added in this run are included;
		// SetDefaultSignatures returns false for them because their defaults are already set.
		var accounts = await Session.Accounts.GetAllAsync();

		foreach (var (address, asClient, asReply) in defaults)
		{
			var account = accounts.FirstOrDefault(a => string.Equals(a.EmailAddress, address, StringComparison.OrdinalIgnoreCase));
			// Defaults for addresses with no account are dropped silently.
			if (account == null) continue;

			// Accounts are written and noted only when a default actually changed; accounts added in this run
			// already have theirs.
			if (!SetDefaultSignatures(account, signatureIds, [(address, asClient, asReply)])) continue;

			// Only accounts whose defaults changed are written and noted.
			await Session.Store.UpsertAsync(Collections.Accounts, account);
			result.Notes.Add(L.T("Standardsignaturen für {0} übernommen.", account.DisplayName));
		}
	}

	/// <summary>Setzt die Standard-Signaturen, die für die Adresse des Kontos gelten; <c>true</c>, wenn sich eine geändert hat.</summary>
	private static bool SetDefaultSignatures(MailAccount account, Dictionary<string, string> signatureIds, IEnumerable<(string Address, string AsClient, string AsReply)> defaults)
	{
		// For example, a default naming "Firma" for both uses, with "Firma" mapped to an id, sets
		// both account fields when they differ and returns true; a name absent from signatureIds
		// leaves the field untouched.
		var changed = false;
		foreach (var (_, asClient, asReply) in defaults.Where(d => string.Equals(d.Address, account.EmailAddress, StringComparison.OrdinalIgnoreCase)))
		{
			if (asClient.Length > 0 && signatureIds.TryGetValue(asClient, out var clientId) && account.SignatureIdNew != clientId)
			{
				account.SignatureIdNew = clientId;
				changed = true;
			}

			if (asReply.Length > 0 && signatureIds.TryGetValue(asReply, out var replyId) && account.SignatureIdReply != replyId)
			{
				account.SignatureIdReply = replyId;
				changed = true;
			}
		}
		return changed;
	}

	/// <summary>
	/// Non-blank styles are kept by placing them in a style block before the body.
	/// </summary>
	private static string Html(ForeignTextItem item) => string.IsNullOrWhiteSpace(item.Styles) ? item.Body : "<style>" + item.Styles + "</style>" + item.Body;

	private async Task<string> ResolveFolderAsync(string outlookPath)
	{
		// An empty path means no target folder.
		if (outlookPath.Length == 0) return string.Empty;
		var (accounts, folders) = await LoadMailFoldersAsync();
		return FindFolder(accounts, folders, outlookPath)?.Id ?? string.Empty;
	}

	protected async Task<(List<MailAccount> Accounts, List<FolderItem> Folders)> LoadMailFoldersAsync()
	{
		// Only folders of kind Mail from every account are collected.
		var accounts = await Session.Accounts.GetAllAsync();
		var folders = new List<FolderItem>();

		foreach (var account in accounts)
		{
			folders.AddRange((await Session.Store.GetFoldersAsync(account.Id)).Where(f => f.Kind == FolderKind.Mail));
		}

		return (accounts, folders);
	}

	/// <summary>
	/// Löst einen Outlook-Pfad (Postfach-Adresse\Ordnername[\Unterordner]) gegen die angelegten Konten und Ordner auf.
	/// Erster Treffer: gleiche Postfach-Adresse und gleicher Ordnername; danach nur der Ordnername.
	/// </summary>
	protected static FolderItem? FindFolder(List<MailAccount> accounts, List<FolderItem> folders, string outlookPath, SpecialFolder special = SpecialFolder.None)
	{
		// "\Konto\Posteingang\Projekte" splits into Konto, Posteingang and Projekte; empty
		// segments are dropped.
		var parts = outlookPath.Trim('\\').Split('\\', StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0) return null;

		var store = parts[0];
		// The first segment is matched to an account by address, then by account name.
		var account = accounts.FirstOrDefault(a => string.Equals(a.EmailAddress, store, StringComparison.OrdinalIgnoreCase))
			?? accounts.FirstOrDefault(a => string.Equals(a.Name, store, StringComparison.CurrentCultureIgnoreCase));

		// When no account matches, all folders are searched.
		var scope = account == null ? folders : folders.Where(f => f.AccountId == account.Id).ToList();

		// Hauptordner (Posteingang, Gesendet …) wird über die Sonderordner-Kennung identifiziert –
		// der angelegte Posteingang heißt nach dem Konto, nicht „Inbox“.
		if (special != SpecialFolder.None && account != null)
		{
			// A special-folder hit wins over name matching, but only once the account is known.
			var hit = scope.FirstOrDefault(f => f.Special == special);
			if (hit != null) return hit;
		}

		var name = parts[^1];
		var matches = scope.Where(f => string.Equals(f.Name, name, StringComparison.CurrentCultureIgnoreCase)).ToList();
		// Zero or one name match needs no disambiguation.
		if (matches.Count <= 1) return matches.FirstOrDefault();

		// Several matches are narrowed by the parent's name; a single-segment path compares
		// against an empty name, and if nothing matches the first match is returned.
		var parentName = parts.Length > 1 ? parts[^2] : string.Empty;
		return matches.FirstOrDefault(c =>
		{
			var parent = folders.FirstOrDefault(f => f.Id == c.ParentId);
			return parent != null && string.Equals(parent.Name, parentName, StringComparison.CurrentCultureIgnoreCase);
		}) ?? matches[0];
	}
}
