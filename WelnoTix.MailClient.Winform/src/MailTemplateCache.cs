/*
 * Lazily loads mail templates and per-user signatures, snippets, settings and recipients from the
 * mail database and keeps each result cached. Each public getter finds or creates a CachedList for
 * its key under a dictionary lock, then calls Get with the current MaxAge outside that lock. Get
 * returns the cached task, starts a background reload once the data is older than MaxAge, and
 * swaps the new result in on a later call. The Invalidate methods drop an entry so the next getter
 * call loads fresh data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient
{
    public sealed class MailTemplateCache
    {
        private readonly MailDbContext _mailDb;
        /// <summary>
        /// A single list shared by all callers; the user that filters it comes from the process
        /// environment, not from a parameter.
        /// </summary>
        private readonly CachedList<MailTemplateInfo> _templates;
        /// <summary>
        /// Keys ignore case, so "USER" and "user" share one cached list.
        /// </summary>
        private readonly Dictionary<string, CachedList<UserMailSignature>> _signatures = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, CachedList<UserMailSnippet>> _snippets = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, CachedList<UserMailSetting>> _settings = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, CachedList<UserMailRecipient>> _recipients = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// This is read on every Get, so a change applies from the next call; an expired list is
        /// still returned while its reload runs.
        /// </summary>
        public TimeSpan MaxAge { get; set; } = TimeSpan.FromMinutes(10);
        public MailTemplateCache(MailDbContext mailDb)
        {
            _mailDb = mailDb;

            // The loader runs on a pool thread at the first GetTemplatesAsync call, not here.
            _templates = new CachedList<MailTemplateInfo>(LoadTemplates);
        }

        public Task<List<MailTemplateInfo>> GetTemplatesAsync() => _templates.Get(this.MaxAge);

        public Task<List<UserMailSignature>> GetSignaturesAsync(string userName)
        {
            CachedList<UserMailSignature> list;
            // The lock guards only the dictionary; loading happens in CachedList.Get, which has
            // its own lock, so a slow load never blocks other users' lookups.
            lock (_signatures)
            {
                if (!_signatures.TryGetValue(userName, out list))
                    _signatures[userName] = list = new CachedList<UserMailSignature>(() => LoadSignatures(userName));
            }
            return list.Get(this.MaxAge);
        }

        public Task<List<UserMailSnippet>> GetSnippetsAsync(string userName)
        {
            CachedList<UserMailSnippet> list;
            lock (_snippets)
            {
                if (!_snippets.TryGetValue(userName, out list))
                    _snippets[userName] = list = new CachedList<UserMailSnippet>(() => LoadSnippets(userName));
            }
            return list.Get(this.MaxAge);
        }

        public void InvalidateSnippets(string userName)
        {
            // Removing the whole entry means the next call builds a new CachedList and loads
            // immediately, instead of returning stale data while refreshing.
            lock (_snippets) _snippets.Remove(userName);
        }

        public async Task<UserMailSetting?> GetUserSettingAsync(string userName)
        {
            CachedList<UserMailSetting> list;

            lock (_settings)
            {
                if (!_settings.TryGetValue(userName, out list))
                    _settings[userName] = list =
                        new CachedList<UserMailSetting>(() => LoadUserSetting(userName));
            }

            var settings = await list.Get(this.MaxAge).ConfigureAwait(false);
            // Returns null when no setting document matches the user.
            return settings.FirstOrDefault();
        }

        public void InvalidateUserSetting(string userName)
        {
            lock (_settings)
                _settings.Remove(userName);
        }

        public Task<List<UserMailRecipient>> GetRecipientsAsync(string userName)
        {
            CachedList<UserMailRecipient> list;
            lock (_recipients)
            {
                if (!_recipients.TryGetValue(userName, out list))
                    _recipients[userName] = list = new CachedList<UserMailRecipient>(() => LoadRecipients(userName));
            }
            return list.Get(this.MaxAge);
        }

        public void InvalidateRecipients(string userName)
        {
            lock (_recipients) _recipients.Remove(userName);
        }

        /// <summary>
        /// Clears the tasks in place rather than replacing the list, because the template list is
        /// held in a readonly field.
        /// </summary>
        public void InvalidateTemplates() => _templates.Invalidate();
        public void InvalidateSignatures(string userName)
        {
            lock (_signatures) _signatures.Remove(userName);
        }

        private List<MailTemplateInfo> LoadTemplates()
        {
            // With no database the empty list is cached like any real result until it expires or
            // is invalidated.
            if (_mailDb == null) return new();

            // Visibility depends on the OS account running the process.
            var userName = Environment.UserName;
            var domain = Environment.UserDomainName;

            // The query filters only on ManualSending; ToList materialises the results so the
            // IsVisibleFor filter runs in memory. Templates with a blank description show and sort
            // by their Id.
            return _mailDb.MailTemplates
                .Find(t => t.ManualSending, true)
                .ToList()
                .Where(t => t.IsVisibleFor(userName, domain))
                .Select(t => new MailTemplateInfo(t.Id, string.IsNullOrWhiteSpace(t.Description) ? t.Id : t.Description, t.FromContact))
                .OrderBy(t => t.Description, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        private List<UserMailSignature> LoadSignatures(string userName)
        {
            if (_mailDb == null) return new List<UserMailSignature>();

            return _mailDb.UserMailSignatures
                .Find(x => x.UserName == userName, true)
                .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        private List<UserMailSnippet> LoadSnippets(string userName)
        {
            if (_mailDb == null) return new List<UserMailSnippet>();

            return _mailDb.UserMailSnippets
                .Find(x => x.UserName == userName, true)
                .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        private List<UserMailRecipient> LoadRecipients(string userName)
        {
            if (_mailDb == null) return new List<UserMailRecipient>();

            return _mailDb.UserMailRecipients
                .Find(x => x.UserName == userName, true)
                .OrderByDescending(x => x.UseCount)
                .ThenByDescending(x => x.LastUsed)
                .ToList();
        }

        private List<UserMailSetting> LoadUserSetting(string userName)
        {
            if (_mailDb == null) return new();

            return _mailDb.UserMailSettings
                .Find(x => x.Id == userName, true)
                .ToList();
        }

        /// <summary>
        /// Eine Liste, die - einmal geladen - so lange gecacht wird, bis
        /// MaxAge abgelaufen ist oder ein manueller Invalidate passiert.
        /// Während eines Refreshs wird weiterhin der alte Inhalt geliefert.
        /// </summary>
        private sealed class CachedList<T>
        {
            private readonly Func<List<T>> _load;
            private readonly object _sync = new();

            /// <summary>
            /// The task handed to callers; it may still be running on the first load.
            /// </summary>
            private Task<List<T>> _current;
            /// <summary>
            /// A background reload that is not visible to callers until it completes successfully.
            /// </summary>
            private Task<List<T>> _refresh;
            /// <summary>
            /// Set when a load starts or a refresh is swapped in, not when a load finishes.
            /// </summary>
            private DateTime _loadedAt;

            public CachedList(Func<List<T>> load)
            {
                _load = load;
            }

            public Task<List<T>> Get(TimeSpan maxAge)
            {
                lock (_sync)
                {
                    var refresh = _refresh;
                    // Promotes a finished refresh on the first Get after it completes; a faulted
                    // or cancelled refresh is dropped and the old data stays in place.
                    if (refresh != null && refresh.IsCompleted)
                    {
                        if (_refresh.IsCompletedSuccessfully)
                        {
                            _current = _refresh;
                            _loadedAt = DateTime.UtcNow;
                        }
                        _refresh = null;
                    }

                    // On a first load or after a failed load there is nothing to fall back on, so
                    // callers await the new load directly.
                    if (_current == null || _current.IsFaulted || _current.IsCanceled)
                    {
                        _loadedAt = DateTime.UtcNow;
                        return _current = refresh = Task.Run(_load);
                    }

                    // Example with maxAge 10 min: data loaded at t=0 and read at t=11 min starts a
                    // refresh but still returns the t=0 list; a call after that refresh has
                    // completed gets the new list and restarts the age from that call.
                    if (_current.IsCompletedSuccessfully &&
                        _refresh == null &&
                        DateTime.UtcNow - _loadedAt > maxAge)
                    {
                        _refresh = Task.Run(_load);
                    }

                    return _current;
                }
            }

            public void Invalidate()
            {
                lock (_sync)
                {
                    // A refresh still running is forgotten, so its result is never promoted; the
                    // next Get starts a new load.
                    _current = null;
                    _refresh = null;
                }
            }
        }

    }
}
