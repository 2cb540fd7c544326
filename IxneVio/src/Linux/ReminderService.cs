/*
 * Runs due-reminder checks for one ProfileSession on the UI thread, and only while the session's
 * coordinator reports IsSyncOwner. Start subscribes to role, startup-sync and change events and
 * lets ApplyRole start a 20-second polling timer. Data changes restart a one-second one-shot
 * timer, and the end of startup sync posts an immediate check. Every trigger goes through
 * CheckAsync, which keeps runs from overlapping. CheckOnceAsync then shows or refreshes a single
 * ReminderWindow, with sound and desktop notification only when that window newly opens.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Prüft im Lese-Prozess die fälligen Erinnerungen des Profils, auch ohne angezeigtes Modul.</summary>
public static class ReminderService
{
    /// <summary>
    /// Polling timer, created once and reused across sessions; it runs only while this process is
    /// sync owner.
    /// </summary>
    private static DispatcherTimer? _timer;
    /// <summary>
    /// Debounce timer: its tick stops the timer before checking, so it fires once per restart.
    /// </summary>
    private static DispatcherTimer? _changeTimer;
    private static ProfileSession? _session;
    private static ReminderWindow? _window;
    /// <summary>
    /// _checking marks a running check; _again records requests that arrive meanwhile, so they
    /// cause one more pass instead of a parallel run.
    /// </summary>
    private static bool _checking;
    private static bool _again;
    /// <summary>
    /// Set to now plus ItemService.ReminderMaxStartDelay when ownership is applied, then passed to
    /// ItemService.RemindersReady; checks do nothing while that call returns false.
    /// </summary>
    private static DateTime _fromUtc;

    public static void Start(ProfileSession session)
    {
        Dispatcher.UIThread.VerifyAccess();
        // Starting again with the same session does nothing, which avoids duplicate event
        // subscriptions; a different session first goes through Stop.
        if (ReferenceEquals(_session, session))
            return;
        Stop();
        _session = session;
        // ??= keeps the timers left over from an earlier Stop, so each tick handler is attached
        // only once.
        _timer ??= CreateTimer(TimeSpan.FromSeconds(20), () => _ = CheckAsync());
        _changeTimer ??= CreateTimer(TimeSpan.FromSeconds(1), () => { _changeTimer!.Stop(); _ = CheckAsync(); });
        session.Coordinator.RoleChanged += OnRoleChanged;
        session.Coordinator.StartupPimSyncCompleted += OnStartupPimSynced;
        session.Changes.Changed += OnChanges;
        ApplyRole();
    }

    public static void Stop()
    {
        // Can be called from any thread: off the UI thread it posts itself and returns without
        // waiting for the teardown.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post((Action)Stop);
            return;
        }
        var session = _session;
        if (session != null)
        {
            session.Coordinator.RoleChanged -= OnRoleChanged;
            session.Coordinator.StartupPimSyncCompleted -= OnStartupPimSynced;
            session.Changes.Changed -= OnChanges;
        }
        _session = null;
        _timer?.Stop();
        _changeTimer?.Stop();
        CloseWindow();
    }

    /// <summary>Prüft sofort auf fällige Erinnerungen.</summary>
    public static Task CheckNowAsync() => CheckAsync();

    private static DispatcherTimer CreateTimer(TimeSpan interval, Action tick)
    {
        var timer = new DispatcherTimer { Interval = interval };
        timer.Tick += (_, _) => tick();
        return timer;
    }

    private static void OnRoleChanged(object? sender, EventArgs e)
    {
        // Role events may arrive off the UI thread, so the change is applied through Post.
        Dispatcher.UIThread.Post(ApplyRole);
    }

    /// <summary>Synchronisationsstart des Lesers ist beendet daher sind die Erinnerungen jetzt vollständig.</summary>
    private static void OnStartupPimSynced(object? sender, EventArgs e)
    {
        Dispatcher.UIThread.Post(() => _ = CheckAsync());
    }

    /// <summary>Erinnerungen prüft ausschließlich der Lese-Prozess.</summary>
    private static void ApplyRole()
    {
        var session = _session;
        if (session == null)
            return;
        if (session.Coordinator.IsSyncOwner)
        {
            _fromUtc = DateTime.UtcNow.Add(ItemService.ReminderMaxStartDelay);
            _timer?.Start();
            return;
        }
        // Losing ownership stops both timers and closes any open reminder window.
        _timer?.Stop();
        _changeTimer?.Stop();
        CloseWindow();
    }

    /// <summary>Änderungen von Terminen, Aufgaben oder Erinnerungseinstellungen: Prüfung beschleunigen.</summary>
    private static void OnChanges(object? sender, IReadOnlyList<ChangeEntry> changes)
    {
        // Only the sync owner reacts, and only to changes in settings, events, tasks or folders.
        if (_session?.Coordinator.IsSyncOwner != true)
            return;
        if (!changes.Any(c => c.Collection == Collections.Settings.Name
            || c.Collection == Collections.Events.Name
            || c.Collection == Collections.Tasks.Name
            || c.Collection == Collections.Folders.Name))
            return;
        Dispatcher.UIThread.Post(() =>
        {
            if (_changeTimer == null)
                return;
            // Stop followed by Start resets the one-second interval, so a burst of changes gives
            // one check a second after the last change.
            _changeTimer.Stop();
            _changeTimer.Start();
        });
    }

    private static void CloseWindow()
    {
        var window = _window;
        // _window is cleared before Close, so the Closed handler and later checks already see no
        // window.
        _window = null;
        if (window is { IsClosed: false })
            window.Close();
    }

    /// <summary>Die Prüfung hat am UI-Thread zu laufen frische Anfragen werden nachgeholt, nicht überlappt.</summary>
    private static async Task CheckAsync()
    {
        // A call that arrives during a check returns at once after setting _again, so
        // CheckNowAsync can complete before the requested check has run.
        if (_checking)
        {
            _again = true;
            return;
        }
        _checking = true;
        try
        {
            // Several requests that arrive during one pass collapse into a single extra pass.
            do
            {
                _again = false;
                await CheckOnceAsync();
            } while (_again);
        }
        finally
        {
            _checking = false;
        }
    }

    private static async Task CheckOnceAsync()
    {
        var session = _session;
        // The session is captured because Stop or Start may replace _session during the awaits
        // below.
        if (session == null || !ItemService.RemindersReady(session, _fromUtc))
            return;
        try
        {
            var options = await AppOptions.LoadAsync(session.Store);
            var due = await session.Items.GetDueRemindersAsync(DateTime.UtcNow, options.AppointmentReminders, options.TaskReminders);
            // After the awaits, results are dropped if the session was replaced or ownership was
            // lost in the meantime.
            if (!ReferenceEquals(_session, session) || !session.Coordinator.IsSyncOwner)
                return;
            if (due.Count == 0)
            {
                CloseWindow();
                return;
            }
            // A missing or closed window means a new one opens, and only then do sound and
            // notification fire; updates to an open window stay silent.
            if (_window is not { IsClosed: false })
            {
                var window = new ReminderWindow(session);
                // The handler clears _window only if it still refers to this window, so closing an
                // older window cannot drop a newer one.
                window.Closed += (_, _) => { if (ReferenceEquals(_window, window)) _window = null; };
                _window = window;
                window.SetReminders(due);
                window.Show();
                PlaySound();
                Notify(due);
            }
            else
            {
                _window.SetReminders(due);
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, so the timer-driven checks keep going.
            Log.Error("Erinnerungen", ex);
        }
    }

    /// <summary>Öffnet Termin oder Aufgabe im Element-Fenster wie aus Kalender und Aufgaben heraus.</summary>
    public static async Task OpenAsync(ProfileSession session, ReminderEntry entry, Window dialogOwner)
    {
        // Prefers the active window and falls back to the first one; with no window at all,
        // ShowMain does nothing.
        var main = App.Windows.FirstOrDefault(w => w.IsActive) ?? App.Windows.FirstOrDefault();
        try
        {
            // An entry with neither Task nor Occurrence does nothing.
            if (entry.Task is { } task)
            {
                // Aktuelle Fassung laden der Datensatz kann seit der letzten Prüfung geändert worden sein.
                var current = await session.Store.GetAsync<TaskItem>(Collections.Tasks, task.Id);
                if (current == null)
                {
                    await Dialogs.InfoAsync(dialogOwner, L.T("Aufgaben"), L.T("Die Aufgabe ist nicht mehr vorhanden."));
                    return;
                }
                ShowMain(main, "tasks");
                TaskWindow.ShowTask(session, TaskWindow.Clone(current), false, main);
            }
            else if (entry.Occurrence is { } occurrence)
            {
                await OpenOccurrenceAsync(session, occurrence, dialogOwner, main);
            }
        }
        catch (Exception ex)
        {
            // Any error, including one from loading, becomes a dialog whose title depends on
            // whether the entry holds a task.
            await Dialogs.ErrorAsync(dialogOwner, entry.Task != null ? L.T("Aufgabe öffnen") : L.T("Termin öffnen"), ex);
        }
    }

    /// <summary>Öffnet das Termin-Element zum Vorkommen. Serientermine fragen einmal via Dialog
    /// (Vorlage bearbeiten oder nur dieses Vorkommen).</summary>
    private static async Task OpenOccurrenceAsync(ProfileSession session, CalendarOccurrence occurrence, Window dialogOwner, MainWindow? main)
    {
        // Aktuelle Fassung anhand der gemeldeten Id.
        var ev = await session.Items.GetEventAsync(occurrence.Event.Id);
        if (ev == null)
        {
            await Dialogs.InfoAsync(dialogOwner, L.T("Kalender"), L.T("Der Termin ist nicht mehr vorhanden."));
            return;
        }
        var options = await AppOptions.LoadAsync(session.Store);
        var mode = AppointmentEditMode.Single;
        var edit = ev;
        CalendarEvent? master = null;
        // Local series and occurrences of a series ask first; any other event opens directly in
        // Single mode.
        if (CalendarEditing.IsLocalSeries(ev) || ev.IsOccurrence)
        {
            var choice = await new DialogWindow(
                L.T("Serientermin öffnen"),
                L.T("„{0}“ ist ein Serientermin. Möchten Sie nur dieses Vorkommen oder die ganze Serie öffnen?", CalendarEditing.SubjectOf(ev)),
                new[] { L.T("Nur dieses Vorkommen"), L.T("Die ganze Serie"), L.T("Abbrechen") },
                false, false, null).ShowDialog<int>(dialogOwner);
            // Choice indexes follow the button order (0 this occurrence, 1 whole series, 2
            // cancel), and a negative result also cancels.
            if (choice < 0 || choice == 2)
                return;
            if (choice == 1)
            {
                mode = AppointmentEditMode.Series;
            }
            else
            {
                mode = AppointmentEditMode.Occurrence;
                // For a local series, the series event is kept as master and an exception for this
                // occurrence's start and end is edited; an event that already is an occurrence is
                // edited itself.
                if (CalendarEditing.IsLocalSeries(ev))
                {
                    master = ev;
                    edit = CalendarEditing.CreateException(ev, occurrence.StartUtc, occurrence.EndUtc);
                }
            }
        }
        ShowMain(main, "calendar");
        Show(new AppointmentWindow(session, options, edit, mode, master, occurrence.StartUtc, false, false), main);
    }

    private static void ShowMain(MainWindow? main, string module)
    {
        if (main == null)
            return;
        // A minimized window is restored first, so the module switch and the activation are
        // visible.
        if (main.WindowState == WindowState.Minimized)
            main.WindowState = WindowState.Normal;
        main.ShowModule(module);
        main.Activate();
    }

    private static void Show(Window window, Window? owner)
    {
        if (owner is { IsVisible: true })
            window.Show(owner);
        else
            window.Show();
    }

    /// <summary>Ein kurzer Systemton.</summary>
    internal static void PlaySound()
    {
        // macOS plays a fixed system sound; systems other than macOS and Linux stay silent.
        if (OperatingSystem.IsMacOS())
        {
            TryStart("afplay", ["/System/Library/Sounds/Glass.aiff"]);
            return;
        }
        if (!OperatingSystem.IsLinux())
            return;
        // Uses the first file in this list that exists.
        var sound = new[]
        {
            "/usr/share/sounds/freedesktop/stereo/message.oga",
            "/usr/share/sounds/freedesktop/stereo/bell.oga",
            "/usr/share/sounds/freedesktop/stereo/complete.oga",
            "/usr/share/sounds/sound-icons/prompt.wav",
            "/usr/share/sounds/alsa/Front_Center.wav"
        }.FirstOrDefault(File.Exists);
        if (sound != null)
        {
            // Players are tried in order and the first that starts wins; aplay is offered only for
            // .wav files and gets -q.
            foreach (var player in sound.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)
                ? new[] { "paplay", "pw-play", "aplay" } : new[] { "paplay", "pw-play" })
            {
                if (TryStart(player, player == "aplay" ? ["-q", sound] : [sound]))
                    return;
            }
        }
        // Reached when no sound file exists or no player could be started.
        TryStart("canberra-gtk-play", ["--id=message", "--description=IxneVio"]);
    }

    /// <summary>Desktop-Benachrichtigung: ein Befehl je Plattform.</summary>
    private static void Notify(IReadOnlyList<ReminderEntry> due)
    {
        if (!OperatingSystem.IsLinux() && !OperatingSystem.IsMacOS())
            return;
        // Example: five due reminders give the plural title, three lines and a final "…" line, and
        // the text is cut to 250 characters.
        var title = due.Count == 1 ? L.T("1 Erinnerung") : L.T("{0} Erinnerungen", due.Count);
        var lines = string.Join("\n", due.Take(3)
            .Select(r => (r.Subject.Length > 0 ? r.Subject : L.T("(ohne Betreff)")) + " – " + ReminderWindow.DueText(r)));
        if (due.Count > 3)
            lines += "\n…";
        // A false result is only logged; the reminder window is already open either way.
        if (!DesktopNotifier.Show(title, HtmlUtil.Truncate(lines, 250), "appointment-soon"))
            Log.Info("Keine Desktop-Benachrichtigung für Erinnerungen (notify-send bzw. osascript fehlt?)");
    }

    private static bool TryStart(string program, IEnumerable<string> args)
        => DesktopNotifier.TryStart(program, args);
}
