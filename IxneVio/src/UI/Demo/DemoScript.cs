/*
 * Runs a guided demo as a sequence of chapters. Each chapter has a title, an optional entry action
 * and steps added in a fluent chain. DemoController flattens every chapter's steps into one
 * indexed list once, in its constructor. RunAsync then walks that list: it runs a chapter's entry
 * action when the chapter changes, shows the step text in the overlay, starts narration and the
 * window action, and waits for the next move. Overlay buttons and closing the main form call
 * Request or TogglePause, which set the shared _command and _paused fields; WaitAsync polls these
 * every 100 ms. Finish always tears down the overlay, speech and highlighter.
 */
using System.Windows.Forms;
using WelnoTix.Licensing;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI.Demo;

/// <summary>Das ablauffähige Drehbuch: Kapitel, Schritte, Text und Fensteraktionen.</summary>
internal sealed class DemoScene(string title, Func<DemoContext, CancellationToken, Task>? enter = null)
{
    public string Title { get; } = title;

    /// <summary>Wird einmal beim Eintritt in dieses Kapitel ausgeführt (Stil, vorbereitete Zustände).</summary>
    public Func<DemoContext, CancellationToken, Task>? Enter { get; } = enter;
    /// <summary>
    /// Steps run in the order they were added.
    /// </summary>
    public List<DemoStep> Steps { get; } = [];

    /// <summary>
    /// Returns this so that steps can be chained when a chapter is built.
    /// </summary>
    public DemoScene Step(string text, Func<DemoContext, CancellationToken, Task>? action = null)
    {
        Steps.Add(new DemoStep(text, action));
        return this;
    }

    /// <summary>
    /// Wraps a synchronous action as a completed task; the cancellation token is ignored.
    /// </summary>
    public DemoScene Step(string text, Action<DemoContext> action) =>
        Step(text, (context, _) => { action(context); return Task.CompletedTask; });
}

/// <summary>
/// A null Action makes the step show text only.
/// </summary>
internal sealed record DemoStep(string Text, Func<DemoContext, CancellationToken, Task>? Action);

/// <summary>Ablaufsteuerung mit Weiter, Zurück, Pausieren und Beenden.</summary>
internal sealed class DemoController
{
    /// <summary>
    /// None means nothing has been requested since the current step began.
    /// </summary>
    private enum Command { None, Next, Back, Stop }

    private readonly List<DemoScene> _scenes;
    /// <summary>
    /// The flat step index used for navigation; each step's chapter reference shows when a new
    /// chapter begins.
    /// </summary>
    private readonly List<(DemoScene Scene, DemoStep Step)> _steps;
    private readonly DemoContext _context;
    private readonly MainForm _main;

    private DemoOverlay? _overlay;
    private DemoSpeech? _speech;
    /// <summary>
    /// A new source is created for each step; Request cancels it so the running entry action or
    /// step action stops.
    /// </summary>
    private CancellationTokenSource? _stepCts;
    private Command _command;
    private bool _paused;
    private bool _running;
    private bool _exitWhenDone;
    private string? _narrationFolder;

    private DemoSettings _settings = new();

    public DemoController(MainForm main)
    {
        _main = main;
        _context = new DemoContext(main);
        _scenes = DemoScript.Build();
        // A copy of the step list at construction time, so steps added to a chapter later are not
        // included.
        _steps = _scenes.SelectMany(s => s.Steps.Select(step => (s, step))).ToList();
        // Closing the main window stops a running demo; outside a run, Request ignores it.
        main.FormClosed += (_, _) => Request(Command.Stop);
    }

    public void ShowStartDialog()
    {
        // Prevents a second run while one is active.
        if (_running) return;
        using (var dialog = new DemoStartDialog(_scenes.Select((s, i) => $"{i + 1}. {s.Title}"), _settings))
        {
            if (dialog.ShowDialog(_main) != DialogResult.OK)
            {
                _main.SetStatus(L.T("Demo-Profil mit Beispieldaten – zum Ausprobieren. Hilfe → Demo starten zeigt die Demo."));
                return;
            }
            _settings = dialog.Settings;
        }
        // Clamps the chosen chapter to the last one; for example StartChapter 9 with 4 chapters
        // selects chapter index 3. If that chapter has no steps, FindIndex returns -1 and Math.Max
        // starts at step 0.
        var start = _steps.FindIndex(s => ReferenceEquals(s.Scene, _scenes[Math.Min(_settings.StartChapter, _scenes.Count - 1)]));
        _ = RunAsync(Math.Max(0, start));
    }

    /// <summary>Einmaliger automatischer Durchlauf aller Schritte der Reihe nach, am Ende wird das Programm beendet.
    /// Mit <paramref name="narrationFolder" /> wird die Vertonung aus diesem Ordner gesprochen; ohne ihn bleibt die
    /// Sprachausgabe aus.</summary>
    public void RunOnceAndExit(string? narrationFolder = null)
    {
        _settings = new DemoSettings { Automatic = true, Speak = narrationFolder is not null, Speed = 1, Loop = false };
        _narrationFolder = narrationFolder;
        _exitWhenDone = true;
        _ = RunAsync(0);
    }

    /// <summary>
    /// With a narration folder the speed is fixed at 0.7, whatever the settings say.
    /// </summary>
    private double TimeFactor => _narrationFolder is not null ? 0.7 : _settings.TimeFactor;

    /// <summary>Die Ablaufschleife: Schritt anzeigen, warten, Fensteraktion ausführen.</summary>
    private async Task RunAsync(int index)
    {
        _running = true;
        _paused = false;
        _context.Factor = TimeFactor;
        // Each run gets a fresh highlighter and overlay; Finish disposes both.
        _context.Highlighter = new DemoHighlight();
        _overlay = new DemoOverlay();
        _overlay.BackClicked += (_, _) => Request(Command.Back);
        _overlay.NextClicked += (_, _) => Request(Command.Next);
        _overlay.StopClicked += (_, _) => Request(Command.Stop);
        _overlay.PauseClicked += (_, _) => TogglePause();
        _overlay.AttachTo(_main);
        _overlay.Show();
        _context.OverlayToFront = () => _overlay?.BringToFront();
        if (_settings.Speak)
        {
            // If speech cannot be created, the error is logged and the demo runs silently.
            try { _speech = new DemoSpeech(TimeFactor, _narrationFolder); }
            catch (Exception ex) { Log.Error("Demo: Sprachausgabe", ex); }
        }
        DemoScene? scene = null;
        try
        {
            while (index < _steps.Count)
            {
                var (sceneOfStep, step) = _steps[index];
                // Clears any earlier request so it cannot skip this step.
                _command = Command.None;
                _stepCts = new CancellationTokenSource();
                var ct = _stepCts.Token;
                _context.ResetStep();
                // The entry action runs for the first step, after a loop resets scene to null, and
                // when Back moves into the previous chapter.
                if (!ReferenceEquals(sceneOfStep, scene))
                {
                    _context.LeaveScene();
                    scene = sceneOfStep;
                    if (scene.Enter is not null) await RunSafeAsync(() => scene.Enter(_context, ct));
                }
                // A Stop issued during the entry action ends the run before the step is shown.
                if (_command == Command.Stop || _main.IsDisposed) break;

                _overlay.ShowStep(scene.Title, step.Text, index + 1, _steps.Count);
                _overlay.SetPauseState(_settings.Automatic, _paused);
                _overlay.SetLastStep(index == _steps.Count - 1 && !_settings.Loop);
                _overlay.BringToFront();

                var watch = System.Diagnostics.Stopwatch.StartNew();
                // Narration starts before the action so both run together; without speech a
                // completed task is used, so only reading time limits the wait.
                var speech = _speech?.SpeakAsync(step.Text, scene.Title) ?? Task.CompletedTask;
                if (step.Action is not null && _command == Command.None)
                    await RunSafeAsync(() => step.Action(_context, ct));
                _overlay.BringToFront();

                // The stopwatch started before the action, so the action's duration counts toward
                // the reading time.
                var command = await WaitAsync(step.Text, speech, watch);
                _speech?.Cancel();
                if (command == Command.Stop || _main.IsDisposed) break;

                // Back on the first step stays at 0; every other command advances.
                index = command == Command.Back ? Math.Max(0, index - 1) : index + 1;
                // Resetting scene makes the first chapter's entry action run again.
                if (index >= _steps.Count && _settings.Loop) { index = 0; scene = null; }
            }
        }
        finally
        {
            // Teardown runs after Stop, at the end of the steps, and after an exception.
            Finish();
        }
    }

    private async Task RunSafeAsync(Func<Task> action)
    {
        try { await action(); }
        catch (OperationCanceledException) { } // Abbruch gehört zum Programm (Beenden, Zurück)
        catch (Exception ex) { Log.Error("Demo", ex); } // eine Ansicht, die nicht gelingt, reißt die Demo nicht ab
    }

    /// <summary>Wartet bis zur Weiter-Zeit, zum Ende der Vertonung oder auf einen Befehl des Bedienfelds.</summary>
    private async Task<Command> WaitAsync(string text, Task speech, System.Diagnostics.Stopwatch watch)
    {
        // For example, 40 characters at factor 1 give 1800 + 2200 = 4000 ms; at factor 0.7 they
        // give 2800 ms.
        var readMs = (1800 + text.Length * 55) * TimeFactor; // aufs Lesen der Box abgestimmt
        while (true)
        {
            if (_command != Command.None) return _command;
            if (_main.IsDisposed) return Command.Stop;
            // In step-by-step mode only a command leaves this loop.
            if (_settings.Automatic && !_paused && speech.IsCompleted && watch.ElapsedMilliseconds >= readMs)
                return Command.Next;
            await Task.Delay(100);
        }
    }

    private void Request(Command command)
    {
        // Ignores requests when no demo is running.
        if (!_running) return;
        _command = command;
        // Cancelling the step token and the speech lets WaitAsync see the command on its next
        // poll.
        _stepCts?.Cancel();
        _speech?.Cancel();
    }

    private void TogglePause()
    {
        if (!_settings.Automatic) return; // schrittweise: Weiter steuert selbst
        _paused = !_paused;
        _overlay?.SetPauseState(_settings.Automatic, _paused);
    }

    private void Finish()
    {
        _running = false;
        _context.ResetStep();
        _context.LeaveScene();
        _speech?.Dispose();
        _speech = null;
        _overlay?.Close();
        _overlay?.Dispose();
        _overlay = null;
        _context.Highlighter?.Close();
        _context.Highlighter?.Dispose();
        _context.Highlighter = null;
        // BeginInvoke defers the exit to the message loop; only RunOnceAndExit sets _exitWhenDone.
        if (_exitWhenDone && !_main.IsDisposed) _main.BeginInvoke(() => IxneVioAppContext.Current!.ExitThread());
        else if (!_main.IsDisposed) _main.SetStatus(L.T("Demo beendet – probieren Sie die Beispieldaten selbst aus. Hilfe → Demo starten zeigt die Demo erneut."));
    }
}
