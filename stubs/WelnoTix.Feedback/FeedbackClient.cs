// Stand-in for the vendor's feedback board client (WelnoTix.Feedback.Client.FeedbackClient), which no registry serves.
// A small working replacement: the board of each product lives on this machine, in a folder beside the identity
// (items and votes in <board>.json, attachments as files), instead of on the vendor's feedback server; the e-mail
// codes the server would mail go out through an SMTP server on this machine (see RequestEmailCodeAsync).
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.Json;

namespace WelnoTix.Feedback.Client;

public sealed class FeedbackClient
{
    const int MaxFiles = 5;
    const int MaxFileBytes = 4 * 1024 * 1024;
    const int MaxText = 20000;

    static readonly FeedbackStatus[] Columns =
    [
        new("new", "Neu", "#0F6CBD", false),
        new("planned", "Geplant", "#8764B8", false),
        new("progress", "In Arbeit", "#CA5010", false),
        new("done", "Erledigt", "#107C10", true),
        new("declined", "Abgelehnt", "#687072", true)
    ];

    static readonly SemaphoreSlim Gate = new(1, 1);

    public FeedbackClient(FeedbackClientOptions options)
    {
        Options = options;
        var root = options.Identity?.Folder
                   ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelnoTix");
        Folder = Path.Combine(root, "feedback", options.Product.Length > 0 ? options.Product : "app");
    }

    public FeedbackClientOptions Options { get; }
    public FeedbackIdentity? Identity => Options.Identity;
    /// <summary>Die Tafel liegt auf diesem Rechner und ist damit immer da.</summary>
    public bool IsConfigured => true;
    /// <summary>Der Ordner der Tafel.</summary>
    public string Folder { get; }

    string BoardFile => Path.Combine(Folder, Options.Board + ".json");
    string FilesFolder(string id) => Path.Combine(Folder, Options.Board.ToString(), id);

    public Task<FeedbackConfig> GetConfigAsync()
        => Task.FromResult(new FeedbackConfig(Voting: true, MaxFiles, MaxFileBytes, AcceptsFiles: true, MaxText, Updates: true));

    public Task<IReadOnlyList<FeedbackStatus>> GetColumnsAsync() => Task.FromResult<IReadOnlyList<FeedbackStatus>>(Columns);

    public Task<IReadOnlyList<FeedbackSummary>> ListAsync() => WithBoardAsync<IReadOnlyList<FeedbackSummary>>(items =>
    {
        var owner = OwnerKey(required: true);
        return (items.Where(i => i.Owner == owner)
            .OrderByDescending(i => i.ChangedUtc)
            .Select(i => new FeedbackSummary(i.Id, i.Text, Column(i.StatusId), i.CreatedUtc, i.ChangedUtc, i.Comments.Count,
                i.ChangedUtc > i.SeenUtc))
            .ToList(), false);
    });

    public Task<FeedbackDetail> GetAsync(string id) => WithBoardAsync(items =>
    {
        var item = Own(items, id);
        item.SeenUtc = DateTime.UtcNow;
        return (new FeedbackDetail(item.Id, item.Text, Column(item.StatusId), item.CreatedUtc, item.DoneUtc, item.Version,
            item.Comments.Select(c => new FeedbackComment(c.Author, c.FromTeam, c.CreatedUtc, c.Text,
                c.Files.Where(f => f.Info.IsImage).Select(f => f.Info).ToArray(),
                c.Files.Where(f => !f.Info.IsImage).Select(f => f.Info).ToArray())).ToArray(),
            item.Files.Select(f => f.Info).ToArray()), true);
    });

    public Task SubmitAsync(FeedbackSubmission submission) => WithBoardAsync(items =>
    {
        if (string.IsNullOrWhiteSpace(submission.Text))
            throw new FeedbackException("Der Text fehlt.", HttpStatusCode.BadRequest);
        CheckFiles(submission.Images);
        var now = DateTime.UtcNow;
        var item = new StoredItem
        {
            Id = Guid.NewGuid().ToString("N")[..12],
            Owner = OwnerKey(required: false),
            Name = submission.Name,
            Email = submission.Email,
            Text = (submission.IsBug ? "[Fehler] " : string.Empty) + submission.Text,
            Context = submission.Context,
            Version = Options.AppVersion,
            CreatedUtc = now,
            ChangedUtc = now,
            SeenUtc = now,
            StatusId = Columns[0].Id
        };
        item.Files.AddRange(Store(item.Id, submission.Images));
        items.Add(item);
        if (submission.SubscribeUpdates && Identity?.Email is { Length: > 0 } email)
        {
            SetSubscription(email, submission.Name);
            submission.UpdatesSubscribed = true;
        }
        return (0, true);
    });

    public Task CommentAsync(string id, string author, string text, IReadOnlyList<FeedbackAttachment> attachments) => WithBoardAsync(items =>
    {
        var item = Own(items, id);
        CheckFiles(attachments);
        var now = DateTime.UtcNow;
        var comment = new StoredComment { Author = author, CreatedUtc = now, Text = text };
        comment.Files.AddRange(Store(item.Id, attachments));
        item.Comments.Add(comment);
        item.ChangedUtc = item.SeenUtc = now;
        return (0, true);
    });

    public Task MoveAsync(string id, string columnId) => WithBoardAsync(items =>
    {
        var item = Own(items, id);
        var column = Columns.FirstOrDefault(c => c.Id == columnId)
                     ?? throw new FeedbackException("Diese Spalte gibt es nicht.", HttpStatusCode.NotFound);
        item.StatusId = column.Id;
        item.DoneUtc = column.Done ? DateTime.UtcNow : null;
        item.ChangedUtc = item.SeenUtc = DateTime.UtcNow;
        return (0, true);
    });

    public Task<byte[]> GetImageAsync(string id, string fileId) => WithBoardAsync(items =>
        (File.ReadAllBytes(FindFile(Own(items, id), fileId)), false));

    public Task DownloadAsync(string id, string fileId, Stream target) => WithBoardAsync(items =>
    {
        using (var source = File.OpenRead(FindFile(Own(items, id), fileId)))
            source.CopyTo(target);
        return (0, false);
    });

    public Task<IReadOnlyList<FeedbackVote>> GetVotesAsync(bool openOnly) => WithBoardAsync<IReadOnlyList<FeedbackVote>>(items =>
    {
        var owner = OwnerKey(required: true);
        return (items.Select(i => ToVote(i, owner)).Where(v => !openOnly || v.Open).ToList(), false);
    });

    public Task<FeedbackVote> VoteAsync(string id, bool? yes) => WithBoardAsync(items =>
    {
        var owner = OwnerKey(required: true);
        var item = items.FirstOrDefault(i => i.Id == id) ?? throw new FeedbackException("Der Vorschlag wurde nicht gefunden.", HttpStatusCode.NotFound);
        if (Column(item.StatusId).Done)
            throw new FeedbackException("Die Abstimmung zu diesem Vorschlag ist beendet.", HttpStatusCode.Conflict);
        if (yes is { } value) item.Votes[owner] = value;
        else item.Votes.Remove(owner);
        return (ToVote(item, owner), true);
    });

    /// <summary>Merkt sich die Antwort auf die Frage nach offenen Abstimmungen.</summary>
    public Task AnswerVotePromptAsync(bool yes) => WithBoardAsync(_ =>
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, "vote-prompt.txt"), $"{DateTime.UtcNow:O} {(yes ? "yes" : "no")}");
        return (0, false);
    });

    public Task<UpdateStatus> GetUpdatesAsync() => WithBoardAsync(_ =>
    {
        var email = Identity?.Email is { Length: > 0 } e ? e : throw new FeedbackException("Keine bestätigte Adresse.", HttpStatusCode.Unauthorized);
        return (new UpdateStatus(ReadJson<Dictionary<string, string>>(UpdatesFile).ContainsKey(email.ToLowerInvariant()), email), false);
    });

    public Task SubscribeUpdatesAsync(string name) => WithBoardAsync(_ =>
    {
        SetSubscription(Identity?.Email is { Length: > 0 } e ? e : throw new FeedbackException("Keine bestätigte Adresse.", HttpStatusCode.Unauthorized), name);
        return (0, false);
    });

    public Task UnsubscribeUpdatesAsync() => WithBoardAsync(_ =>
    {
        var list = ReadJson<Dictionary<string, string>>(UpdatesFile);
        if (Identity?.Email is { Length: > 0 } email && list.Remove(email.ToLowerInvariant()))
            WriteJson(UpdatesFile, list);
        return (0, false);
    });

    /// <summary>
    /// Erzeugt einen Bestätigungscode (15 Minuten gültig) und schickt ihn an die Adresse, wie es der Server der Tafel
    /// täte: über den Mailserver dieses Rechners, den <see cref="FeedbackClientOptions.ServerUrl"/> nennt
    /// (appsettings <c>Feedback:ServerUrl</c>, z. B. <c>smtp://127.0.0.1:25</c>); ohne <c>smtp://</c>-Adresse über
    /// Port 25 dieses Rechners.
    /// </summary>
    public async Task RequestEmailCodeAsync(string email)
    {
        var code = await WithBoardAsync(_ =>
        {
            if (Identity is not VerifiedEmailIdentity)
                throw new FeedbackException("Diese Installation bestätigt keine E-Mail-Adressen.", HttpStatusCode.Forbidden);
            var created = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
            var codes = ReadJson<Dictionary<string, PendingCode>>(CodesFile);
            codes[email.ToLowerInvariant()] = new PendingCode(created, DateTime.UtcNow.AddMinutes(15));
            WriteJson(CodesFile, codes);
            return (created, false);
        }).ConfigureAwait(false);
        var server = Uri.TryCreate(Options.ServerUrl, UriKind.Absolute, out var uri) && uri.Scheme == "smtp" ? uri : new Uri("smtp://127.0.0.1");
        try
        {
            using var smtp = new SmtpClient(server.Host, server.Port > 0 ? server.Port : 25);
            using var mail = new MailMessage("noreply@localhost", email,
                $"Ihr Bestätigungscode: {code}",
                $"Ihr Code zur Bestätigung dieser E-Mail-Adresse für die Rückmeldungen zu {Options.Product}: {code}{Environment.NewLine}" +
                "Er gilt 15 Minuten.");
            await smtp.SendMailAsync(mail).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is SmtpException or InvalidOperationException or FormatException)
        {
            throw new FeedbackException("Der Code ließ sich nicht verschicken: " + ex.Message, null, ex);
        }
    }

    public Task ConfirmEmailAsync(string email, string code) => WithBoardAsync(_ =>
    {
        if (Identity is not VerifiedEmailIdentity identity)
            throw new FeedbackException("Diese Installation bestätigt keine E-Mail-Adressen.", HttpStatusCode.Forbidden);
        var codes = ReadJson<Dictionary<string, PendingCode>>(CodesFile);
        var key = email.ToLowerInvariant();
        if (!codes.TryGetValue(key, out var pending) || pending.ExpiresUtc < DateTime.UtcNow || pending.Code != code.Trim())
            throw new FeedbackException("Der Code stimmt nicht oder ist abgelaufen.", HttpStatusCode.Unauthorized);
        codes.Remove(key);
        WriteJson(CodesFile, codes);
        identity.Confirm(key);
        return (0, false);
    });

    string UpdatesFile => Path.Combine(Folder, "updates.json");
    string CodesFile => Path.Combine(Folder, "email-codes.json");

    void SetSubscription(string email, string name)
    {
        var list = ReadJson<Dictionary<string, string>>(UpdatesFile);
        list[email.ToLowerInvariant()] = name;
        WriteJson(UpdatesFile, list);
    }

    static FeedbackStatus Column(string id) => Columns.FirstOrDefault(c => c.Id == id) ?? Columns[0];

    static FeedbackVote ToVote(StoredItem item, string owner)
        => new(item.Id, item.Text, Column(item.StatusId).Name, !Column(item.StatusId).Done,
            item.Votes.Values.Count(v => v), item.Votes.Values.Count(v => !v),
            item.Votes.TryGetValue(owner, out var mine) ? (mine ? "yes" : "no") : string.Empty);

    string OwnerKey(bool required)
    {
        var key = Identity?.Key ?? string.Empty;
        if (required && key.Length == 0)
            throw new FeedbackException("Bitte bestätigen Sie zuerst Ihre E-Mail-Adresse.", HttpStatusCode.Unauthorized);
        return key;
    }

    StoredItem Own(List<StoredItem> items, string id)
    {
        var owner = OwnerKey(required: true);
        return items.FirstOrDefault(i => i.Id == id && i.Owner == owner)
               ?? throw new FeedbackException("Die Meldung wurde nicht gefunden.", HttpStatusCode.NotFound);
    }

    string FindFile(StoredItem item, string fileId)
    {
        var file = item.Files.Concat(item.Comments.SelectMany(c => c.Files)).FirstOrDefault(f => f.Info.Id == fileId)
                   ?? throw new FeedbackException("Die Datei wurde nicht gefunden.", HttpStatusCode.NotFound);
        return Path.Combine(FilesFolder(item.Id), file.Info.Id);
    }

    static void CheckFiles(IReadOnlyCollection<FeedbackAttachment> files)
    {
        if (files.Count > MaxFiles)
            throw new FeedbackException($"Höchstens {MaxFiles} Anhänge.", HttpStatusCode.BadRequest);
        if (files.FirstOrDefault(f => f.Data.Length > MaxFileBytes) is { } large)
            throw new FeedbackException($"„{large.FileName}“ ist zu groß.", HttpStatusCode.RequestEntityTooLarge);
    }

    List<StoredFile> Store(string itemId, IEnumerable<FeedbackAttachment> attachments)
    {
        var list = new List<StoredFile>();
        foreach (var attachment in attachments)
        {
            var info = new FeedbackImageInfo(Guid.NewGuid().ToString("N")[..12], Path.GetFileName(attachment.FileName), attachment.Data.Length);
            Directory.CreateDirectory(FilesFolder(itemId));
            File.WriteAllBytes(Path.Combine(FilesFolder(itemId), info.Id), attachment.Data);
            list.Add(new StoredFile { Info = info });
        }
        return list;
    }

    async Task<T> WithBoardAsync<T>(Func<List<StoredItem>, (T Result, bool Save)> action)
    {
        await Gate.WaitAsync().ConfigureAwait(false);
        try
        {
            var items = ReadJson<List<StoredItem>>(BoardFile);
            var (result, save) = action(items);
            if (save) WriteJson(BoardFile, items);
            return result;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            throw new FeedbackException("Die Tafel ist nicht lesbar: " + ex.Message, HttpStatusCode.InternalServerError, ex);
        }
        finally
        {
            Gate.Release();
        }
    }

    Task WithBoardAsync(Func<List<StoredItem>, (int, bool)> action) => WithBoardAsync<int>(action);

    static T ReadJson<T>(string file) where T : new()
        => File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file)) ?? new T() : new T();

    static void WriteJson<T>(string file, T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        var temp = file + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(value));
        File.Move(temp, file, overwrite: true);
    }

    sealed record PendingCode(string Code, DateTime ExpiresUtc);

    sealed class StoredFile
    {
        public FeedbackImageInfo Info { get; set; } = new(string.Empty, string.Empty, 0);
    }

    sealed class StoredComment
    {
        public string Author { get; set; } = string.Empty;
        public bool FromTeam { get; set; }
        public DateTime CreatedUtc { get; set; }
        public string Text { get; set; } = string.Empty;
        public List<StoredFile> Files { get; set; } = [];
    }

    sealed class StoredItem
    {
        public string Id { get; set; } = string.Empty;
        public string Owner { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public string Context { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public DateTime CreatedUtc { get; set; }
        public DateTime ChangedUtc { get; set; }
        public DateTime SeenUtc { get; set; }
        public DateTime? DoneUtc { get; set; }
        public string StatusId { get; set; } = string.Empty;
        public List<StoredFile> Files { get; set; } = [];
        public List<StoredComment> Comments { get; set; } = [];
        public Dictionary<string, bool> Votes { get; set; } = [];
    }
}
