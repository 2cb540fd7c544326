using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>
/// Die Linux-Anwendung: mehrere Hauptfenster, Tray-Icon.
/// </summary>
public sealed class App : Avalonia.Application
{
    /// <summary>Empfängt Aufträge weiterer ixnevio-Aufrufe.</summary>
    private static OpenRequestChannel? _openChannel;

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>Alle offenen Hauptfenster.</summary>
    public static IReadOnlyList<Views.MainWindow> Windows => _windows;

    public override void OnFrameworkInitializationCompleted()
    {
        AppIcon.Register();
        Views.HelpContext.Register();
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = CreateWindow();
            desktop.MainWindow = window;
            // With explicit shutdown, closing the first window does not end the process. The
            // process ends only through CloseAll when the last window in _windows closes, or
            // through an explicit Shutdown call.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Exit comes with every shutdown, also with Shutdown() from CloseAll, which raises no ShutdownRequested;
            // the main loop ends right after it, so the session (and the emptying of the trash on exit) is waited
            // for here, at most 15 seconds as on Windows.
            desktop.Exit += (_, _) =>
            {
                // Reminders and the tray stop before the host session is closed.
                ReminderService.Stop();
                TrayService.Stop();
                Task.Run(() => LinuxHost.CloseAsync()).Wait(TimeSpan.FromSeconds(15));
            };

            window.Opened += async (_, _) =>
            {
                try
                {
                    var profile = await SelectProfileAsync(window, Program.Options);
                    if (profile is null)
                    {
                        // The user cancelled profile selection, so the process quits without
                        // opening a session.
                        desktop.Shutdown();
                        return;
                    }
                    var session = await LinuxHost.OpenAsync(window, profile);
                    // Only the first window offers the first-run account guide; later windows
                    // attach with offerAccounts false.
                    await window.AttachAsync(session, offerAccounts: true);
                    ReminderService.Start(LinuxHost.Session);
                    TrayService.Start(LinuxHost.Session);
                    UpdateCoordinator.Start();
                    if (Program.Options.Module != null)
                    {
                        window.ShowModule(Program.Options.Module);
                    }
                    // Weitere Aufrufe können weitere Dokumente übergeben.
                    _openChannel = OpenRequestChannel.Listen(args => Avalonia.Threading.Dispatcher.UIThread.Post(
                        () => HandleOpen(StartOptions.Parse(args), forwarded: true)));
                    // This launch's own arguments are not forwarded, so the window is not
                    // activated a second time.
                    HandleOpen(Program.Options, forwarded: false);
                    await window.StartServicesAsync();        // Dienste starten erst, wenn das Fenster steht
                }
                catch (Exception ex)
                {
                    Services.Log.Error("Profil öffnen", ex);
                    await Views.Dialogs.ErrorAsync(window, WelnoTix.Localization.L.T("Profil öffnen"), ex);
                    // Exit code 1 marks a failed start.
                    desktop.Shutdown(1);
                }
            };
        }
        // Unter macOS stellt das System Aktivierungen als eigene Ereignisse zu.
        if (OperatingSystem.IsMacOS() && TryGetFeature(typeof(IActivatableLifetime)) is IActivatableLifetime activatableLifetime)
        {
            // Posted to the UI thread because handling touches windows.
            activatableLifetime.Activated += (_, e) =>
                Avalonia.Threading.Dispatcher.UIThread.Post(() => HandleSystemActivation(e));
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Verarbeitet mailto:-, Datei- und Dock-Aktivierungen, die das macOS-Bundle
    /// direkt als Apple-Event zustellt.
    /// </summary>
    private static void HandleSystemActivation(ActivatedEventArgs e)
    {
        var arguments = new List<string>();
        if (e is ProtocolActivatedEventArgs protocol) arguments.Add(protocol.Uri.OriginalString);
        else if (e is FileActivatedEventArgs files) arguments.AddRange(files.Files.Select(f => f.Path.LocalPath));
        else return;                       // Normales Dock/Bundle-Start braucht keinen zusätzlichen Auftrag.

        var options = StartOptions.Parse(arguments);
        // Activations without a mailto link or file, or arriving with no main window, are dropped.
        if (options.HasOpenRequest && _windows.Count > 0) HandleOpen(options, forwarded: true);
    }

    /// <summary>Erzeugt ein unabhängiges Hauptfenster mit dem gemeinsamen Prozesszustand.</summary>
    private static Views.MainWindow CreateWindow()
    {
        var window = new Views.MainWindow();
        _windows.Add(window);
        window.Closed += (_, _) =>
        {
            _windows.Remove(window);
            // Closing the last main window ends the whole process. Earlier windows can close in
            // any order without stopping it.
            if (_windows.Count == 0) CloseAll();
        };
        return window;
    }

    /// <summary>
    /// Ermittelt aus der Kommandozeile, dem Standardprofil und der
    /// Profilverwaltung, welches Profil geöffnet wird. Gibt null zurück, wenn
    /// der Nutzer die Auswahl abbricht. Sind keine Profile vorhanden, wird ein
    /// Standardprofil angelegt.
    /// </summary>
    private static async Task<Profiles.MailProfile?> SelectProfileAsync(Window owner, StartOptions options)
    {
        var list = Profiles.ProfileManager.Load();
        if (!string.IsNullOrWhiteSpace(options.Profile))
        {
            // A profile matches by name ignoring case, or by exact Id. An unknown name falls
            // through to the normal choice instead of failing.
            var named = list.Profiles.FirstOrDefault(p =>
                string.Equals(p.Name, options.Profile, StringComparison.OrdinalIgnoreCase) || p.Id == options.Profile);
            if (named != null)
            {
                return named;
            }
        }
        if (list.Profiles.Count == 0)
        {
            return Profiles.ProfileManager.EnsureDefaultProfile(list);
        }
        // Ask the user when told to, when AlwaysAsk is set, or when there are several profiles and
        // none matches DefaultProfileId. With a single profile and no valid default, the fallback
        // below picks Profiles[0].
        if (options.ChooseProfile || list.AlwaysAsk
            || (list.Profiles.Count > 1 && list.Profiles.All(p => p.Id != list.DefaultProfileId)))
        {
            return await Views.ProfileSelectWindow.ChooseAsync(owner);
        }
        return list.Profiles.FirstOrDefault(p => p.Id == list.DefaultProfileId) ?? list.Profiles[0];
    }

    /// <summary>Eröffnet ein weiteres Hauptfenster; ein angefordertes Modul wird darin gezeigt.</summary>
    public static void OpenMainWindow(string? module)
    {
        var window = CreateWindow();
        // Die Sitzung ist dieselbe wie im ersten Fenster. Versetzt öffnen, damit mehrere
        // Fenster nicht blind übereinanderliegen.
        var offset = (_windows.Count - 1) * 30;
        var source = _windows.FirstOrDefault();
        // A window opened while no other remains is its own source, so it keeps the default
        // placement and size.
        if (source != null && !ReferenceEquals(source, window))
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            // Each new window is offset from the first window, not from the newest one. For
            // example, the third window opens 60 px right of and below the first.
            window.Position = new Avalonia.PixelPoint(source.Position.X + offset, source.Position.Y + offset);
            window.Width = source.Width;
            window.Height = source.Height;
        }
        window.Opened += async (_, _) =>
        {
            try
            {
                await window.AttachAsync(LinuxHost.Session, offerAccounts: false);
                if (module != null) window.ShowModule(module);
            }
            catch (Exception ex)
            {
                await Views.Dialogs.ErrorAsync(window, WelnoTix.Localization.L.T("Neues Fenster"), ex);
            }
        };
        window.Show();
    }

    /// <summary>Prozess vollständig beenden.</summary>
    public static void CloseAll()
    {
        // Stop receiving forwarded launches before shutting down.
        _openChannel?.Dispose();
        if (Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime l)
        {
            l.Shutdown();
        }
    }

    /// <summary>
    /// Verarbeitet einen Startauftrag. <paramref name="forwarded"/> bedeutet, er
    /// kam von einem zweiten Aufruf und trifft den bereits laufenden Prozess.
    /// </summary>
    private static void HandleOpen(StartOptions options, bool forwarded)
    {
        // Ziel: das aktive Fenster, sonst das erste. Ohne geöffnetes
        // Fenster wird der Auftrag verworfen.
        var window = _windows.FirstOrDefault(w => w.IsActive) ?? _windows.FirstOrDefault();
        // Without any main window the request is dropped.
        if (window == null)
        {
            return;
        }
        if (forwarded)
        {
            window.Activate();
        }
        if (options.Mailto is { } mailto)
        {
            Views.ComposeWindow.NewFromMailtoAsync(window, LinuxHost.Session, mailto);
        }
        foreach (var file in options.Files)
        {
            // The task is discarded on purpose. OpenFileAsync catches every exception and shows it
            // in a dialog.
            _ = OpenFileAsync(window, file);
        }
    }

    /// <summary>
    /// Öffnet eine Datei nach deren Art: E-Mail, Kalendertermin oder vCard.
    /// Kontakte landen im Standardkontaktordner.
    /// </summary>
    private static async Task OpenFileAsync(Window owner, string path)
    {
        try
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                // The extension is lower-cased, so ".EML" matches too. Messages open only in a
                // MainWindow; any other owner falls to the default message.
                case ".eml" when owner is Views.MainWindow main:
                    main.OpenMessageFile(path);
                    break;
                case ".ics":
                    await OpenIcsAsync(owner, path);
                    break;
                case ".vcf" or ".vcard":
                    await OpenVCardAsync(owner, path);
                    break;
                default:
                    await Views.Dialogs.InfoAsync(owner, WelnoTix.Localization.L.T("Datei öffnen"),
                        WelnoTix.Localization.L.T("Diese Datei kann IxneVio unter Linux noch nicht öffnen: {0}", Path.GetFileName(path)));
                    break;
            }
        }
        catch (Exception ex)
        {
            await Views.Dialogs.ErrorAsync(owner, WelnoTix.Localization.L.T("Datei öffnen – ") + Path.GetFileName(path), ex);
        }
    }

    /// <summary>
    /// Öffnet eine Kalenderdatei als Einladung bzw. Termin.
    /// </summary>
    private static async Task OpenIcsAsync(Window owner, string path)
    {
        // The whole calendar file is read into memory as text.
        await Views.CalendarInvitations.HandleAsync(owner, LinuxHost.Session, await File.ReadAllTextAsync(path));
    }

    /// <summary>Importiert Kontakte aus einer vCard-Datei in den Standardkontaktordner.</summary>
    private static async Task OpenVCardAsync(Window owner, string path)
    {
        var session = LinuxHost.Session;
        var contacts = Services.VCardConverter.ImportVCard(Services.VCardConverter.ReadText(path));
        var folder = await session.Items.GetDefaultFolderAsync(Model.FolderKind.Contacts, createLocal: true);
        // An empty file and a missing contacts folder both end in the same "no contacts" message.
        if (contacts.Count == 0 || folder == null)
        {
            await Views.Dialogs.InfoAsync(owner, WelnoTix.Localization.L.T("vCard öffnen"), WelnoTix.Localization.L.T("Die Datei enthält keine Kontakte."));
            return;
        }
        foreach (var contact in contacts)
        {
            // Every imported contact gets a new Id and is bound to the target folder's account,
            // whatever the file contained.
            contact.Id = Model.StoreItem.NewId();
            contact.FolderId = folder.Id;
            contact.AccountId = folder.AccountId;
            contact.RemoteId = null;            // die Quelldatei ist fremde Datenhaltung
        }
        // Wenige Kontakte: jeder in einem eigenen Kontaktfenster zum Prüfen und Speichern.
        if (contacts.Count <= 5)
        {
            // Up to five contacts open as separate unsaved windows. Six or more go through one
            // confirmation and are saved directly.
            foreach (var contact in contacts)
            {
                new Views.ContactWindow(session, contact, isNew: true).Show(owner);
            }
            return;
        }
        // Viele Kontakte: Abfrage, dann in einem Zug sichern.
        if (!await Views.Dialogs.ConfirmAsync(owner, WelnoTix.Localization.L.T("vCard öffnen"),
            WelnoTix.Localization.L.T("Die Datei enthält {0} Kontakte. In den Ordner „{1}“ importieren?", contacts.Count, folder.Name)))
        {
            return;
        }
        foreach (var contact in contacts)
        {
            // Contacts are saved one at a time. If a save throws, the earlier ones stay saved and
            // the error reaches the dialog in OpenFileAsync.
            await session.Items.SaveContactAsync(contact);
        }
    }

    // Alle offenen Hauptfenster des Prozesses.
    private static readonly List<Views.MainWindow> _windows = new();
}
