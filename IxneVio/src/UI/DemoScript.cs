/*
 * Builds the guided tour as an ordered list of scenes. Each scene is a DemoScene with a title, a
 * setup action and a chain of steps, and each step pairs a caption with an action. Every action
 * gets the shared DemoContext c, which it uses to open real program windows on the demo data, find
 * controls by name, highlight them, type text and pause; async actions also pass the token ct to
 * those waits. Some state crosses steps: a dialog preloaded in one step is taken up in the next,
 * the Compose scene keeps its message form in c.Compose until its last step clears it, and a
 * dialog opened for a scene is found again by later steps. Many steps check whether a control was
 * found and return early if not, while others assert it with the null-forgiving operator.
 */
using System.Reflection;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.UI.Demo;
using WelnoTix.MailClient.Winform.Controls;
using WelnoTix.ObjectExtensions;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Das Skript des Rundgangs. Die Szenen öffnen die echten Fenster des Programms
/// mit den Beispieldaten (<see cref="DemoData"/>).
/// </summary>
internal static class DemoScript
{
    /// <summary>
    /// Returns a new list on each call. The scenes play in list order, so moving an entry here
    /// reorders the tour. Steps such as the Notes view inside TasksAndNotes rely on the state left
    /// by their own scene's setup action, not on the scene before them.
    /// </summary>
    public static List<DemoScene> Build()
    {
        return new List<DemoScene>
        {
            Highlights(),
            Overview(),
            Mail(),
            Compose(),
            Calendar(),
            Contacts(),
            TasksAndNotes(),
            Settings(),
            License(),
            End(),
        };
    }

    /// <summary>
    /// Wraps the synchronous module switch in a completed Task so it fits the scene and step
    /// delegates, which return a Task. Compose and TasksAndNotes also await it directly inside
    /// their own actions.
    /// </summary>
    private static Task ShowModule(DemoContext c, AppModule module)
    {
        c.Main.ShowModule(module);
        return Task.CompletedTask;
    }

    private static DemoScene Highlights()
    {
        // The setup action ignores its second parameter and only switches to the Mail module.
        // Steps that use a second parameter pass it to each pause, typing or wait call, while the
        // sync overload used further down takes only c.
        return new DemoScene(L.T("Highlights"), (c, _) => ShowModule(c, AppModule.Mail))
            .Step(L.T("Willkommen bei IxneVio! Zuerst das, was IxneVio besonders macht – danach der Rundgang. Alles mit Beispieldaten, es wird nichts gesendet."))
            .Step(L.T("Schnell und zuverlässig: Die Suche findet schon beim Tippen – egal ob groß oder klein geschrieben, mit oder ohne Umlautpunkte, auf Wunsch auch auf dem Server."), async (c, ct) =>
            {
                // When the search box cannot be found, the step shows only its caption. The typing
                // and the highlight of the message list are skipped.
                var search = DemoContext.Find<ComboBox>(c.Main, "txtSearch");
                if (search == null)
                {
                    return;
                }

                c.Highlight(search);
                // TypeAsync receives a setter that writes into the search box text and the target
                // string, so the typed text also acts as a live search on the demo data.
                await c.TypeAsync(s => search.Text = s, "huber", ct);
                await c.PauseAsync(700, ct);
                c.Highlight(c.Find("messageList"));
            })
            .Step(L.T("Kontakt aus der Signatur: Ein Klick, und Name, Firma, Position, Telefon, Mobil, Webseite und Anschrift stehen im Kontaktformular – kein Abtippen mehr."), async (c, ct) =>
            {
                // Das Suchergebnis noch wegwischen, sonst sieht man kurz die leere Ergebnisliste.
                var search = DemoContext.Find<ComboBox>(c.Main, "txtSearch");
                // Clearing the search first matters because the previous step left the filter
                // typed in the box. If the box is missing, the step goes on without clearing it.
                if (search != null)
                {
                    search.Text = string.Empty;
                }

                // MailAsync looks up a demo message by its subject. A null result means the demo
                // data has no such mail, and the whole step does nothing beyond showing its
                // caption.
                var mail = await c.MailAsync(DemoData.SignatureSubject);
                if (mail == null)
                {
                    return;
                }

                c.Main.ShowItem(AppModule.Mail, mail.Id);
                await c.PauseAsync(600, ct);      // Ordnerwechsel bis zur Nachrichtenliste
                c.Highlight(c.Find("readingPane"));
                await c.PauseAsync(1200, ct);     // Nachricht laden

                // The full message is loaded through the session before ContactFromSignature runs,
                // because the signature is read from the message content and not from the list
                // entry. The main window is passed for both window parameters and the last
                // argument is left null.
                var message = await c.Session.Mail.LoadMessageAsync(mail);
                await ContactFromSignature.CreateAsync(c.Main, c.Main, message, mail, null);
                await c.PauseAsync(300, ct);

                // The contact form is not returned by CreateAsync, so the step picks the newest
                // open ContactForm after a short pause and registers it with TrackStep before
                // highlighting it.
                var form = DemoContext.NewestForm<ContactForm>();
                c.TrackStep(form);
                c.Highlight(form);
            })
            .Step(L.T("Neu: Die richtige Anrede, automatisch. Aus dem bisherigen Mailverlauf erkennt IxneVio, ob Sie mit jemandem per Du oder per Sie sind – „Lieber Thomas!“, „Sehr geehrter Herr Huber!“, auch mit Titel wie „Sehr geehrte Frau Doktor Mayer!“."), async (c, ct) =>
            {
                var mail = await c.MailAsync(L.T("Mittagessen Freitag?"));
                if (mail == null)
                {
                    return;
                }

                c.Main.ShowItem(AppModule.Mail, mail.Id);
                await c.PauseAsync(600, ct);
                c.Highlight(c.Find("readingPane"));
                await c.PauseAsync(900, ct);

                // The dialog is built from the sender address and display name of the found mail,
                // so it shows the salutation stored or detected for that one sender.
                var dialog = c.OpenForStep(new SalutationDialog(c.Session, mail.FromAddress, mail.FromName));
                await c.PauseAsync(600, ct);
                c.Highlight(dialog);
            })
            .Step(L.T("Beim Antworten steht die Anrede gleich am Anfang der Nachricht. Für neue Empfänger schlägt das Programm sie vor – ein Klick auf „Speichern“, und sie gilt ab jetzt immer."), async (c, ct) =>
            {
                // The signature manager is preloaded here, while this step still runs. The next
                // step takes it with TakePreloaded and only builds a new one if nothing was
                // preloaded.
                c.Preload(new SignatureManagerDialog(c.Session));
                var mail = await c.MailAsync(DemoData.OfferSubject);
                if (mail == null)
                {
                    return;
                }

                c.Main.ShowItem(AppModule.Mail, mail.Id);
                await c.PauseAsync(500, ct);
                // The reply opens from the main window's reply button, so the offer mail must be
                // selected first. The following pause gives the compose form time to appear before
                // it is looked up.
                await c.ClickAsync("btnReply", ct);
                await c.PauseAsync(1500, ct);

                // If no NewMailForm is open after the click, the step ends without placing or
                // highlighting anything.
                var reply = DemoContext.NewestForm<NewMailForm>();
                if (reply == null)
                {
                    return;
                }

                c.PlaceOverMain(reply, 0.85);
                c.TrackStep(reply);
                await c.PauseAsync(1200, ct);

                var row = DemoContext.Find<Control>(reply, "flpGreeting");
                c.Highlight(row);
                await c.PauseAsync(2500, ct);

                // Nicht jeder Empfänger ist in der Liste – dann gibt es nichts zu speichern.
                var save = DemoContext.Find<LinkLabel>(reply, "lnkGreetingSave");
                // The save link only matters when it exists and is visible. When the recipient is
                // not in the list, the highlight stays on the greeting row.
                if (save != null && save.Visible)
                {
                    c.Highlight(save);
                    await c.PauseAsync(900, ct);
                    // The click is simulated by calling the reply form's link handler by name. The
                    // event arguments are built from the first entry in the label's Links
                    // collection.
                    DemoContext.Invoke(reply, "lnkGreetingSave_LinkClicked", save, new LinkLabelLinkClickedEventArgs(save.Links[0]));
                    await c.PauseAsync(1200, ct);
                    // After saving, the highlight moves to the editor. If no control named
                    // "editor" is found it stays on the greeting row.
                    c.Highlight(DemoContext.Find<Control>(reply, "editor") ?? row);
                }
            })
            .Step(L.T("Neu: Die passende Signatur, ohne nachzudenken. Jede Absenderadresse, jeder Alias und jedes freigegebene Postfach hat eigene Signaturen – gestaltet im selben Editor wie Ihre Nachrichten, mit Logo, das auf Ihre Website führt."), async (c, ct) =>
            {
                // Uses the dialog preloaded in the previous step if there is one. If not, a fresh
                // dialog is opened with OpenForStep.
                var dialog = c.TakePreloaded<SignatureManagerDialog>()
                             ?? c.OpenForStep(new SignatureManagerDialog(c.Session));
                var editor = DemoContext.Find<HtmlBodyEditor>(dialog, "edtSignature");
                // The pattern is true when the editor is null, already disposed, or reports
                // IsRichAvailable. So the wait ends once the rich editor is ready, but it also
                // ends at once if the editor is missing or gone.
                await DemoContext.WaitUntilAsync(() => editor is not { IsDisposed: false, IsRichAvailable: false }, ct);
                var list = DemoContext.Find<ListBox>(dialog, "lstSignatures");
                if (list != null)
                {
                    // Selects the entry that is a SignatureItem named exactly "Standard". If the
                    // list has no such item, the current selection is left unchanged.
                    var entry = list.Items.Cast<object>().FirstOrDefault(i => i is SignatureItem s && s.Name == "Standard");
                    if (entry != null)
                    {
                        list.SelectedItem = entry;
                    }
                }

                await c.PauseAsync(900, ct);
                c.Highlight(DemoContext.Find<Control>(dialog, "grpDefaults"));
                await c.PauseAsync(3000, ct);
                c.Highlight(DemoContext.Find<Control>(dialog, "pnlEditor"));
                await c.PauseAsync(2500, ct);
            })
            .Step(L.T("Neu: Regeln, die nichts verpassen. Sie laufen genau einmal, holen Versäumtes beim nächsten Start nach und legen Anlagen automatisch ab – etwa alle PDF-Rechnungen eines Lieferanten im Ordner der Buchhaltung."), async (c, ct) =>
            {
                // The rule is built only in memory and handed to the edit dialog. Nothing in this
                // step stores it, so the dialog shows a sender filter, an attachment condition and
                // a PDF pattern with a target folder.
                var rule = new MailRule
                {
                    Name = L.T("Rechnungen Elektro Großhandel ablegen"),
                    FromContains = "rechnung@elektro-grosshandel.example",
                    OnlyWithAttachments = true,
                    SaveAttachmentsPattern = "*.pdf",
                    SaveAttachmentsPath = @"D:\Buchhaltung\Eingangsrechnungen",
                };
                var dialog = c.OpenForStep(new RuleEditDialog(rule, c.Session));
                await c.PauseAsync(1200, ct);
                c.Highlight(DemoContext.Find<Control>(dialog, "grpConditions"));
                await c.PauseAsync(2500, ct);
                c.Highlight(DemoContext.Find<Control>(dialog, "chkSaveAttachments"));
                await c.PauseAsync(600, ct);
                c.Highlight(DemoContext.Find<Control>(dialog, "grpActions"));
            })
            .Step(L.T("Neu: Ihre eigene Buchungsseite. Kunden fragen Termine in Ihren freien Zeiten an und sehen dabei nur „belegt“, nie Ihre Termine. Die Anfrage steht sofort vorgemerkt im Kalender – bestätigt wird mit einem Klick."), async (c, ct) =>
            {
                // Opens the booking dialog, turns on its enable box if found, and then walks
                // through the link, the types tab and the hours tab in that order.
                var dialog = c.OpenForStep(new BookingDialog(c.Session));
                await c.PauseAsync(1200, ct);

                var enable = DemoContext.Find<CheckBox>(dialog, "chkEnabled");
                if (enable != null)
                {
                    enable.Checked = true;
                }

                c.Highlight(DemoContext.Find<Control>(dialog, "lnkUrl"));
                await c.PauseAsync(2500, ct);

                var tabs = DemoContext.Find<TabControl>(dialog, "tabs");
                // Without the tab control neither tab can be shown, so the step stops after
                // highlighting the URL link. A missing tab page alone only skips that one tab.
                if (tabs == null)
                {
                    return;
                }

                var types = DemoContext.Find<TabPage>(dialog, "tabTypes");
                if (types != null)
                {
                    tabs.SelectedTab = types;
                    c.Highlight(DemoContext.Find<Control>(dialog, "gridTypes"));
                    await c.PauseAsync(2500, ct);
                }

                var hours = DemoContext.Find<TabPage>(dialog, "tabHours");
                if (hours != null)
                {
                    tabs.SelectedTab = hours;
                    c.Highlight(DemoContext.Find<Control>(dialog, "gridHours"));
                }
            })
            .Step(L.T("Neu: Hilfe, wo Sie sie brauchen. F1 erklärt genau das Fenster und Feld, in dem Sie gerade sind – und eigene Notizen für Ihr Team schreiben Sie gleich dazu."), async (c, ct) =>
            {
                // The template manager is preloaded while the options dialog is on screen. The
                // next step then takes it with TakePreloaded.
                c.Preload(new TemplateManagerDialog(c.Session, c.App.Templates));
                var options = c.OpenForStep(new OptionsDialog(c.Session));
                await c.PauseAsync(700, ct);
                var tabs = DemoContext.Find<TabControl>(options, "tabs");
                if (tabs != null)
                {
                    var tab = DemoContext.Find<TabPage>(options, "tabCompose");
                    if (tab != null)
                    {
                        tabs.SelectedTab = tab;
                    }
                }

                // Without the automatic salutation box there is no field for the help to refer to,
                // so the step ends with the options dialog on the Compose tab.
                var auto = DemoContext.Find<CheckBox>(options, "chkAutoSalutation");
                if (auto == null)
                {
                    return;
                }

                // Der Fokus muss im Einstellungsfenster stehen, damit die F1-Hilfe zu diesem Feld gehört.
                options.ActiveControl = auto;
                c.Highlight(DemoContext.Find<Control>(options, "grpAutomation") ?? auto);
                await c.PauseAsync(1500, ct);

                // Dasselbe wie F1 im geöffneten Einstellungsfenster.
                typeof(Windows.Forms.Extensions.WinFormExtender)
                    .GetMethod("Form_HelpRequested", BindingFlags.Static | BindingFlags.NonPublic)
                    ?.Invoke(null, new object[] { options, new HelpEventArgs(Point.Empty) });
                // Focus moves back to the tab control once the help request has been raised, so
                // the checkbox no longer holds the focus during the rest of the step.
                options.ActiveControl = DemoContext.Find<Control>(options, "tabs");
                await c.PauseAsync(800, ct);

                // Closes all frmHighlight forms matched by type name. The matches are copied with
                // ToList first, because closing a form removes it from Application.OpenForms, and
                // changing that collection during enumeration throws.
                foreach (var stray in Application.OpenForms.Cast<Form>()
                    .Where(f => f.GetType().Name == "frmHighlight").ToList())
                {
                    stray.Close();
                }

                // Takes the last frmHelp in Application.OpenForms. If the help handler opened
                // none, the step ends with the options dialog still shown.
                var help = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "frmHelp");
                if (help == null)
                {
                    return;
                }

                // Rechts im Hauptfenster, knapp unter dem oberen Rand der Einstellungen.
                help.Owner = options;
                var content = c.Main.Bounds;
                // The help window is placed near the right edge of the main window, 40 pixels in,
                // but never left of the main window's left edge, and its height is capped at the
                // main height minus 260. Example: main Left 100, Right 1300, Height 900, help 400
                // by 700 gives x = max(100, 860) = 860, y = options.Top + 40, height = min(700,
                // 640) = 640.
                help.Bounds = new Rectangle(Math.Max(content.Left, content.Right - help.Width - 40),
                    options.Top + 40, help.Width, Math.Min(help.Height, content.Height - 260));
                help.Activate();
                c.TrackStep(help);
                c.Highlight(help);
            })
            .Step(L.T("Vorlagen im Firmenlayout: Briefkopf, Text, Platzhalter und Anhänge – jede Nachricht wie aus einem Guss."), async (c, ct) =>
            {
                // Same pattern as the signature manager: use the preloaded dialog or open a new
                // one.
                var dialog = c.TakePreloaded<TemplateManagerDialog>()
                             ?? c.OpenForStep(new TemplateManagerDialog(c.Session, c.App.Templates));
                var list = DemoContext.Find<ListView>(dialog, "lstTemplates");
                // Waits until the template list has items, is disposed or was not found. An empty
                // list that stays undisposed keeps the wait going until it fills.
                await DemoContext.WaitUntilAsync(() => list is not { IsDisposed: false, Items.Count: 0 }, ct);
                await c.PauseAsync(900, ct);
                var tabs = DemoContext.Find<TabControl>(dialog, "tabTplBody");
                if (tabs != null)
                {
                    var preview = DemoContext.Find<TabPage>(dialog, "tabTplPreview");
                    if (preview != null)
                    {
                        // Switches to the preview tab so the template is shown in its finished
                        // layout. The tab control is highlighted only when both it and the preview
                        // page exist.
                        tabs.SelectedTab = preview;
                        c.Highlight(tabs);
                    }
                }

                await c.PauseAsync(2500, ct);
            })
            .Step(L.T("Postfächer von Kollegen, freigegebene Postfächer und Microsoft-365-Gruppen findet das Programm von selbst – Antworten gehen mit der richtigen Adresse hinaus."), async (c, ct) =>
            {
                // The group mail is shown when it exists. The folder tree is highlighted either
                // way, since the shared mailboxes appear there.
                var mail = await c.MailAsync(DemoData.GroupSubject);
                if (mail != null)
                {
                    c.Main.ShowItem(AppModule.Mail, mail.Id);
                }

                await c.PauseAsync(400, ct);
                c.Highlight(c.Find("folderTree"));
            })
            .Step(L.T("Rechnungen aus Warenwirtschaft oder Buchhaltung gehen über IxneVio hinaus – als E-Mail-Programm von Windows, mit Anhang und Ihrer Signatur."), async (c, ct) =>
            {
                // A new options dialog is opened here, separate from the one in the help step, and
                // only the programs group is highlighted.
                var dialog = c.OpenForStep(new OptionsDialog(c.Session));
                await c.PauseAsync(900, ct);
                c.Highlight(DemoContext.Find<Control>(dialog, "grpPrograms"));
            })
            .Step(L.T("Gemeinsame Daten: Mit MongoDB arbeiten mehrere Rechner und Kollegen mit denselben Nachrichten, Terminen und Kontakten – gleichzeitig."), c =>
            {
                // This step uses the sync overload that takes only c. The profile with MongoDB
                // storage exists only in memory for the edit dialog and is not saved here.
                var profile = new MailProfile
                {
                    Name = L.T("Büro"),
                    Storage = StorageKind.MongoDb,
                    MongoConnectionString = "mongodb://server.demo-firma.example:27017",
                    MongoDatabase = "DemoGmbH",
                };
                c.OpenForStep(new ProfileEditDialog(profile));
            })
            .Step(L.T("Umstieg leicht gemacht: Konten, Signaturen, Vorlagen, Regeln, Kategorien, Kontakte, Termine und Favoriten holt der Import direkt aus Outlook."), async (c, ct) =>
            {
                // Opens the Outlook import dialog and points at the group that lists what can be
                // imported.
                var dialog = c.OpenForStep(new OutlookImportDialog(c.Session));
                await c.PauseAsync(600, ct);
                c.Highlight(DemoContext.Find<Control>(dialog, "grpWhat"));
            })
            .Step(L.T("Und Ihre Ideen zählen: Verbesserungsvorschläge schicken Sie direkt aus dem Programm, samt Bildschirmfoto – und lesen unter „Meine Vorschläge“ unsere Antworten."), async (c, ct) =>
            {
                // The submit form comes from the feedback UI created by DcServices for the
                // suggestion board, and OpenForStep shows it like any other step dialog.
                var dialog = c.OpenForStep(DcServices.Current.CreateFeedbackUi(WelnoTix.Feedback.Client.FeedbackBoard.Suggestion).CreateSubmitForm());
                await c.PauseAsync(400, ct);
                var text = DemoContext.Find<TextBox>(dialog, "txtText");
                if (text != null)
                {
                    c.Highlight(text);
                    await c.TypeAsync(s => text.Text = s, L.T("Druckansicht für den Wochenkalender, bitte!"), ct);
                }

                // Without the attachments control there is no screenshot to add, so the step ends
                // after the text is typed.
                var attachments = DemoContext.Find<WelnoTix.Feedback.WinForms.ImageAttachmentsControl>(dialog, "attachments");
                if (attachments == null)
                {
                    return;
                }

                c.Highlight(DemoContext.Find<Control>(attachments, "btnScreenshot"));
                await c.PauseAsync(700, ct);
                var bounds = c.Main.Bounds;
                // Captures what is on screen inside the main window's bounds into a bitmap of the
                // same size. The inner using releases the Graphics before the image is passed on,
                // and the outer using disposes the bitmap once Add has returned.
                using (var shot = new Bitmap(bounds.Width, bounds.Height))
                {
                    using (var g = Graphics.FromImage(shot))
                    {
                        g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                    }

                    // The image is converted with the control's MaxBytes limit and added by
                    // calling its Add method by name, in place of the screenshot button's own
                    // capture.
                    DemoContext.Invoke(attachments, "Add", WelnoTix.Feedback.WinForms.ImageTools.FromImage(shot, "bildschirmfoto", attachments.MaxBytes));
                }

                c.Highlight(attachments);
            });
    }

    private static DemoScene Overview()
    {
        // Switches to Mail and points first at the navigation bar and then at the top panel. Both
        // are asserted non-null, so renaming either control makes Highlight receive null.
        return new DemoScene(L.T("Rundgang"), (c, _) => ShowModule(c, AppModule.Mail))
            .Step(L.T("Jetzt der Rundgang. Links wechseln Sie zwischen E-Mail, Kalender, Kontakten, Aufgaben und Notizen, oben suchen Sie mit Strg+E."), async (c, ct) =>
            {
                c.Highlight(DemoContext.Find<Control>(c.Main, "navBar")!);
                await c.PauseAsync(3500, ct);
                c.Highlight(DemoContext.Find<Control>(c.Main, "panelTop")!);
            });
    }

    private static DemoScene Mail()
    {
        // The Mail scene reuses the mail module set by its setup action. Its steps look up
        // controls through c.Find and c.Module as well as through DemoContext.Find on the main
        // window.
        return new DemoScene("E-Mail", (c, _) => ShowModule(c, AppModule.Mail))
            .Step(L.T("Links Konten und Ordner, daneben die Nachrichten nach Datum – Ungelesene fett, Kategorien und Fähnchen farbig."), async (c, ct) =>
            {
                c.Highlight(c.Find("folderTree")!);
                await c.PauseAsync(2500, ct);
                c.Highlight(c.Find("messageList")!);
            })
            .Step(L.T("Neu: Favoriten ordnen Sie per Ziehen oder mit der rechten Maustaste – „In Favoriten nach oben“."), async (c, ct) =>
            {
                // The folder tree is looked up in the current module, not in the main window.
                var tree = DemoContext.Find<TreeView>(c.Module, "folderTree");
                if (tree == null)
                {
                    return;
                }

                // The favorites root is found by the node key "fav". Its first child whose text
                // starts with "Newsletter" (ordinal, case-sensitive) is the one moved; without it
                // the step does nothing.
                var fav = tree.Nodes["fav"];
                var newsletter = fav?.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text.StartsWith("Newsletter", StringComparison.Ordinal));
                if (newsletter == null)
                {
                    return;
                }

                tree.SelectedNode = newsletter;
                newsletter.EnsureVisible();
                await c.PauseAsync(700, ct);

                // Das Kontextmenü zeigen, danach den Menüpunkt direkt auslösen.
                var menu = DemoContext.Field<ContextMenuStrip>(c.Module, "ctxFolder");
                // The menu opens just below the node, 40 pixels left of its right edge, clamped at
                // 0. Example: a node whose Right is 200 and Bottom is 60 gives (160, 60); a Right
                // of 30 gives x = 0.
                c.ShowDropDown(menu, tree, new Point(Math.Max(0, newsletter.Bounds.Right - 40), newsletter.Bounds.Bottom));
                await c.PauseAsync(2800, ct);
                menu?.Close();
                // The menu is closed first, and then the module's move-up handler is called by
                // name with a null sender, so the move happens even though no menu item was
                // clicked.
                DemoContext.Invoke(c.Module, "mnuFolderMoveUp_Click", null, EventArgs.Empty);
                await c.PauseAsync(700, ct);
                c.Highlight(tree);
            })
            .Step(L.T("Der Lesebereich zeigt die Nachricht mit Empfängern, Kategorien und Anlagen."), async (c, ct) =>
            {
                var mail = await c.MailAsync(DemoData.OfferSubject);
                if (mail != null)
                {
                    c.Main.ShowItem(AppModule.Mail, mail.Id);
                }

                await c.PauseAsync(400, ct);
                c.Highlight(c.Find("readingPane")!);
            })
            .Step(L.T("„Antworten“ öffnet das Verfassen-Fenster – Empfänger, Betreff und Originaltext sind schon da."), async (c, ct) =>
            {
                await c.ClickAsync("btnReply", ct);
                await c.PauseAsync(1200, ct);
                // The reply form is asserted non-null. If the click opened nothing, PlaceOverMain
                // and TrackStep receive null.
                var form = DemoContext.NewestForm<NewMailForm>()!;
                c.PlaceOverMain(form, 0.85);
                c.TrackStep(form);
            })
            .Step(L.T("„Kennzeichnen“ setzt ein Fähnchen; die Nachricht erscheint dann auch unter Aufgaben."), async (c, ct) =>
            {
                // The main window is activated first because the reply form from the previous step
                // lies over it, and the flag button belongs to the main window.
                c.Main.Activate();
                await c.ClickAsync("btnFlag", ct);
            })
            .Step(L.T("Über „…“ drucken oder speichern Sie die Nachricht, zeigen ihre Quelle an oder machen aus der Signatur einen Kontakt."), async (c, ct) =>
            {
                var mail = await c.MailAsync(DemoData.SignatureSubject);
                if (mail == null)
                {
                    return;
                }

                c.Main.ShowItem(AppModule.Mail, mail.Id);
                await c.PauseAsync(700, ct);

                // Das Menü nach links unten aufklappen.
                if (DemoContext.FindItem(c.Main, "btnMore") is ToolStripDropDownItem more)
                {
                    more.DropDownDirection = ToolStripDropDownDirection.BelowLeft;
                }

                c.ShowMenu("btnMore");
            })
            .Step(L.T("Neu: Namen zu Telefonnummern – ruft jemand zurück, steht oben im Lesebereich gleich, wer es ist. Gesucht wird in den Kontakten, in Excel- und CSV-Listen oder in der Datenbank Ihrer Warenwirtschaft."), async (c, ct) =>
            {
                var mail = await c.MailAsync(DemoData.CallbackSubject);
                if (mail != null)
                {
                    c.Main.ShowItem(AppModule.Mail, mail.Id);
                }

                await c.PauseAsync(1800, ct);
                // Highlights the phone panel when it is found and visible, otherwise the reading
                // pane. This covers the case where the caller lookup shows nothing for the
                // callback mail.
                c.Highlight(c.Find("panelPhones") is { Visible: true } phones ? phones : c.Find("readingPane")!);
            })
            .Step(L.T("Die Regel dazu steht unter „Regeln“: Quellen und eigene Vorwahl – und mit „Testen“ probieren Sie eine Nummer gleich aus."), async (c, ct) =>
            {
                // Takes the first stored rule of kind PhoneLookup. Without one, the rule dialog is
                // not shown.
                var rule = (await c.Session.Items.GetRulesAsync()).FirstOrDefault(r => r.Kind == RuleKind.PhoneLookup);
                if (rule == null)
                {
                    return;
                }

                var dialog = c.OpenForStep(new PhoneLookupRuleDialog(rule, c.Session));
                await c.PauseAsync(1200, ct);
                c.Highlight(DemoContext.Find<Control>(dialog, "grpSources"));
                await c.PauseAsync(2200, ct);
                var test = DemoContext.Find<TextBox>(dialog, "txtTest");
                if (test == null)
                {
                    return;
                }

                c.Highlight(DemoContext.Find<Control>(dialog, "grpTest"));
                // A sample number is typed into the test box, and then the test button's handler
                // is called by name with a null sender, as if the button had been clicked.
                await c.TypeAsync(s => test.Text = s, "+49 30 23125 199", ct);
                DemoContext.Invoke(dialog, "btnTest_Click", null!, EventArgs.Empty);
            })
            .Step(L.T("Neu: Links zu anderen Programmen – etwa ein Beleg in Navision – öffnen sich nach einer Rückfrage; auf Wunsch fragt das Programm nie wieder."), async (c, ct) =>
            {
                var mail = await c.MailAsync(DemoData.NavisionSubject);
                if (mail != null)
                {
                    c.Main.ShowItem(AppModule.Mail, mail.Id);
                }

                await c.PauseAsync(1500, ct);
                // The confirmation dialog is built directly with a sample link and labels, rather
                // than by clicking a link in the shown mail, so the step does not depend on that
                // mail's content.
                var dialog = c.OpenForStep(new WelnoTix.MailClient.Winform.LinkConfirmDialog(
                    "navision://client/run?company=Demo%20GmbH&page=42&bookmark=24-0815", "navision", L.T("Microsoft Dynamics NAV")));
                await c.PauseAsync(1500, ct);
                c.Highlight(DemoContext.Find<Control>(dialog, "rdoAlways")!);
            });
    }

    private static DemoScene Compose()
    {
        // Switches to Mail, opens a new message and stores the newest NewMailForm in c.Compose.
        // Every later step of this scene reads the form from there, and the last step saves it and
        // clears the field.
        return new DemoScene(L.T("Neue E-Mail"), async (c, ct) =>
            {
                await ShowModule(c, AppModule.Mail);
                await c.App.Compose.NewMessageAsync(c.Main);
                c.Compose = DemoContext.NewestForm<NewMailForm>();
                c.PlaceOverMain(c.Compose!, 0.85);

                // Bis zum Ende der Szene offen halten.
                c.TrackScene(c.Compose!);

                var ribbon = DemoContext.Find<Winform.Controls.MailRibbon>(c.Compose!, "ribbon");
                if (ribbon != null)
                {
                    // The ribbon tab is chosen by its caption text, so this string has to match
                    // the tab caption as the ribbon shows it.
                    ribbon.SelectedTab = L.T("Nachricht");
                }

                await c.PauseAsync(800, ct);
            })
            .Step(L.T("Beim Tippen schlägt das Programm Empfänger aus Kontakten und bisherigen Nachrichten vor."), c =>
            {
                // SetTo gets a one-entry collection with a demo contact. The null-conditional call
                // skips this when no compose form was found, but the highlight below asserts the
                // form anyway.
                c.Compose?.SetTo([new EmailContact { Email = "franz.huber@huber-bau.example", Name = L.T("Franz Huber") }]);
                c.Highlight(DemoContext.Find<Control>(c.Compose!, "boxTo")!);
            })
            .Step(L.T("Betreff eintippen, dann „Vorlage“: fertiger Text samt Firmenlayout und Anhängen, Platzhalter wie {{Anrede}} füllt das Programm aus."), async (c, ct) =>
            {
                var form = c.Compose;
                if (form == null)
                {
                    return;
                }

                c.Highlight(DemoContext.Find<Control>(form, "txtSubject")!);
                // The subject is typed through the form's Subject property, not through the text
                // box.
                await c.TypeAsync(s => form.Subject = s, L.T("Photovoltaik für Ihre Lagerhalle"), ct);
                c.Highlight(DemoContext.Find<Control>(form, "rbnMsgTemplates")!);
                await c.PauseAsync(900, ct);

                // Den Wert für den Platzhalter {{Anrede}} vorgeben.
                form.Variables.RemoveAll(v => v.Name == "Anrede");
                form.Variables.Add(Variable.Create("Anrede", L.T("Sehr geehrter Herr Huber")));
                form.LoadTemplate("angebot");
                await c.PauseAsync(800, ct);
                c.Highlight(form);
            })
            .Step(L.T("Neu: „Format übertragen“ wie in Outlook – das Format einer Stelle aufnehmen und mit einem Klick auf anderen Text übertragen."), async (c, ct) =>
            {
                var form = c.Compose;
                if (form == null)
                {
                    return;
                }

                var editor = DemoContext.Find<Control>(form, "editor");
                c.Highlight(DemoContext.Find<Control>(form, "rbnFormatPainter")!);
                // The script inserts a paragraph with two marked spans at the top of the editor,
                // puts a collapsed caret at character 3 of the bold red source span, and calls
                // startPainter(false) so the format is picked up from that spot.
                await DemoContext.EditorScriptAsync(editor,
                    "(function(){ed.focus();var p=document.createElement('p');p.innerHTML="
                    + "'<span id=\"demoSrc\" style=\"color:#c00000;font-weight:bold\">Angebot gültig bis Monatsende</span> · "
                    + "<span id=\"demoDst\">Montage und Inbetriebnahme inklusive</span>';"
                    + "ed.insertBefore(p,ed.firstChild);"
                    + "var r=document.createRange();r.setStart(document.getElementById('demoSrc').firstChild,3);r.collapse(true);"
                    + "var s=getSelection();s.removeAllRanges();s.addRange(r);startPainter(false);})()");

                await c.PauseAsync(2200, ct);
                form.Activate();
                editor?.Focus();

                // Übertragung auf den bekannten Satz: greift der Pinsel nicht, setzt die Demo
                // den markierten Satz selbst in dasselbe Format.
                var result = await DemoContext.EditorScriptAsync(editor,
                    "(function(){ed.focus();"
                    + "var d=document.getElementById('demoDst'),t=d.firstChild;"
                    + "var r=document.createRange();r.setStart(t,0);r.setEnd(t,t.length);"
                    + "var s=getSelection();s.removeAllRanges();s.addRange(r);"
                    + "var ok=!!painter&&applyFormat(painter);stopPainter();"
                    + "if(!ok||getComputedStyle(document.getElementById('demoDst')||d).color!=='rgb(192, 0, 0)')"
                    + "{d.style.color='#c00000';d.style.fontWeight='bold';ok=false;}"
                    + "s.removeAllRanges();return ok?'ok':'ersatz';})()");

                // "ersatz" does not contain "ok", so only a fallback result, or any other text
                // from the script call, is written to the error log. The demo carries on either
                // way.
                if (!result.Contains("ok"))
                {
                    Services.Log.Error("Demo: Format übertragen hat nicht gegriffen (" + result + ")");
                }

                c.Highlight(editor);
            })
            .Step(L.T("Neu: Schrift und Farbe gelten je Absenderkonto – hier Calibri in Dunkelblau. Wechselt der Absender, wechselt die Schrift mit."), async (c, ct) =>
            {
                // The ribbon is looked up in c.Compose with a null-forgiving assertion; if the
                // ribbon is not found the step only shows its caption.
                var ribbon = DemoContext.Find<Winform.Controls.MailRibbon>(c.Compose!, "ribbon");
                if (ribbon == null)
                {
                    return;
                }

                ribbon.SelectedTab = L.T("Text formatieren");
                await c.PauseAsync(400, ct);
                c.Highlight(DemoContext.Find<Control>(c.Compose!, "rbnDefaultFont")!);
            })
            .Step(L.T("Die Karte „Einfügen“ bringt Anlagen, Tabellen, Bilder und Schnellbausteine: „mfg“ tippen, F3 drücken – fertig."), async (c, ct) =>
            {
                var ribbon = DemoContext.Find<Winform.Controls.MailRibbon>(c.Compose!, "ribbon");
                if (ribbon == null)
                {
                    return;
                }

                // This caption goes through TC with an extra context argument, unlike the other
                // tab captions, which use T.
                ribbon.SelectedTab = L.TC("Registerkarte", "Einfügen");
                c.Highlight(ribbon);
                await c.PauseAsync(2000, ct);

                var parts = DemoContext.Find<Winform.Controls.MailToolButton>(c.Compose!, "rbnQuickParts");
                if (parts != null)
                {
                    // Opens the quick parts drop-down menu anchored at its button so the entries
                    // can be seen.
                    c.ShowDropDown(parts.DropDownMenu, parts);
                }
            })
            .Step(L.T("Strg+S speichert als Entwurf; gesendet wird über den Postausgang."), async (c, ct) =>
            {
                var ribbon = DemoContext.Find<Winform.Controls.MailRibbon>(c.Compose!, "ribbon");
                if (ribbon != null)
                {
                    ribbon.SelectedTab = L.T("Nachricht");
                }

                await c.PauseAsync(1200, ct);
                var form = c.Compose;
                // The draft is saved only while the form still exists and is not disposed.
                // c.Compose is cleared in any case, so later scenes do not see this form.
                if (form is { IsDisposed: false })
                {
                    await form.SaveDraftAsync(true);
                }

                c.Compose = null;
            });
    }

    private static DemoScene Calendar()
    {
        return new DemoScene(L.T("Kalender"), (c, _) => ShowModule(c, AppModule.Calendar))
            .Step(L.T("Der Kalender zeigt Tag, Arbeitswoche, Woche oder Monat – mehrtägige Termine wie die Messe laufen als Balken."), async (c, ct) =>
            {
                // Goes to today, shows the work week, then the month, highlighting the calendar
                // view after each switch. The clicks run in this order so the month view is what
                // remains.
                await c.ClickAsync("btnToday", ct);
                await c.ClickAsync("btnWorkWeek", ct);
                c.Highlight(c.Find("calendarView")!);
                await c.PauseAsync(1500, ct);
                await c.ClickAsync("btnMonth", ct);
                await c.PauseAsync(400, ct);
                c.Highlight(c.Find("calendarView")!);
            })
            .Step(L.T("Links der Datumsnavigator und Ihre Kalender, auf Wunsch farbig überlagert."), async (c, ct) =>
            {
                await c.ClickAsync("btnWeek", ct);
                // Highlights the left panel of the main split container when there is one, and
                // otherwise the month calendar control.
                c.Highlight(c.Find("splitMain") is SplitContainer split ? split.Panel1 : c.Find("monthCalendar")!);
            })
            .Step(L.T("Ein Doppelklick öffnet den Termin – mit den Teilnehmern und ihren Zu- und Absagen."), async (c, ct) =>
            {
                var view = c.Find("calendarView") as CalendarView;
                if (view == null)
                {
                    return;
                }

                // The meeting is found among the occurrences the view shows now, matched by
                // subject, so it has to fall inside the week selected in the previous step.
                var occurrence = view.Occurrences.FirstOrDefault(o => o.Event.Subject == DemoData.CustomerMeetingSubject);
                if (occurrence == null)
                {
                    return;
                }

                // The occurrence is selected in the view before it is opened, so the selection and
                // the opened form match.
                view.SelectedOccurrence = occurrence;
                await c.PauseAsync(500, ct);
                await CalendarActions.OpenAsync(c.Main, c.Main, occurrence, true);

                c.TrackStep(DemoContext.NewestForm<AppointmentForm>());
            })
            .Step(L.T("Eine neue Besprechung: Teilnehmer kommen aus den Kontakten, „Online“ erzeugt den Link für Teams oder Google Meet."), async (c, ct) =>
            {
                // The meeting starts tomorrow at 14:00 and lasts one hour, to 15:00. If today is a
                // Monday, it runs on Tuesday from 14:00 to 15:00.
                var start = DateTime.Today.AddDays(1).AddHours(14);
                await CalendarActions.NewAsync(c.Main, c.Main, null, start, start.AddHours(1), false, true);
                await c.PauseAsync(500, ct);
                var form = DemoContext.NewestForm<AppointmentForm>();
                if (form == null)
                {
                    return;
                }

                c.PlaceOverMain(form, 0.7);
                // Unlike the appointment in the previous step, this form is tracked with
                // TrackScene, not TrackStep.
                c.TrackScene(form);

                var subject = DemoContext.Find<TextBox>(form, "txtSubject");
                if (subject != null)
                {
                    c.Highlight(subject);
                    await c.TypeAsync(s => subject.Text = s, L.T("Abstimmung Photovoltaik"), ct);
                }

                var attendees = DemoContext.Find<TextBox>(form, "txtAttendees");
                if (attendees != null)
                {
                    c.Highlight(attendees);
                    await c.TypeAsync(s => attendees.Text = s, L.T("Franz Huber; Thomas Gruber"), ct);
                }

                var online = DemoContext.Find<ComboBox>(form, "cboOnline");
                if (online != null)
                {
                    c.Highlight(online);
                    await c.PauseAsync(600, ct);
                    online.SelectedIndex = 1; // Microsoft Teams
                    var url = DemoContext.Find<TextBox>(form, "txtOnlineUrl");
                    if (url != null)
                    {
                        url.Text = "https://teams.microsoft.com/l/meetup-join/demo-besprechung";
                        c.Highlight(url);
                    }
                }
            });
    }

    private static DemoScene Contacts()
    {
        return new DemoScene(L.T("Kontakte"), (c, _) => ShowModule(c, AppModule.Contacts))
            .Step(L.T("Kontakte als Visitenkarten oder als Liste – die Buchstabenleiste springt zum Namen."), async (c, ct) =>
            {
                await c.ClickAsync("btnViewCards", ct);
                c.Highlight(c.Find("cardView")!);
                await c.PauseAsync(1800, ct);
                await c.ClickAsync("btnViewList", ct);
                await c.PauseAsync(300, ct);
                c.Highlight(c.Find("alphaBar")!);
            })
            .Step(L.T("Ein Kontakt hält Firma, Telefon, Adressen, Geburtstag und Foto; Kontaktgruppen erreichen mehrere Empfänger auf einmal."), async (c, ct) =>
            {
                // Takes the first contact whose surname is exactly "Huber" and opens it in the
                // existing-contact form.
                var contact = await c.ContactAsync(k => k.Surname == "Huber");
                if (contact == null)
                {
                    return;
                }

                ContactForm.ShowExisting(c.Main, contact);
                await c.PauseAsync(400, ct);
                c.TrackStep(DemoContext.NewestForm<ContactForm>());
            });
    }

    private static DemoScene TasksAndNotes()
    {
        return new DemoScene(L.T("Aufgaben"), (c, _) => ShowModule(c, AppModule.Tasks))
            .Step(L.T("Aufgaben mit Fälligkeit, Priorität und Erinnerung – neue tippen Sie einfach in die Schnelleingabe."), async (c, ct) =>
            {
                c.Highlight(c.Find("lvTasks")!);
                // The task list is highlighted first. If no quick-entry text box is found, the
                // step stops there.
                if (c.Find("txtQuickAdd") is not TextBox quick)
                {
                    return;
                }

                await c.PauseAsync(1500, ct);
                c.Highlight(quick);
                quick.Focus();
                await c.TypeAsync(s => quick.Text = s, L.T("Huber Bau: Angebot nachfassen"), ct);
                await c.PauseAsync(300, ct);
                // Pressing Enter is simulated by calling the module's KeyDown handler by name with
                // an Enter key event, which adds the typed task.
                DemoContext.Invoke(c.Module, "txtQuickAdd_KeyDown", quick, new KeyEventArgs(Keys.Enter));
            })
            .Step(L.T("Notizen erscheinen als farbige Kacheln; jede öffnet sich als kleines Fenster und speichert sich selbst."), async (c, ct) =>
            {
                // The scene's setup action showed the Tasks module, so this step switches to Notes
                // itself before using the tile view.
                await ShowModule(c, AppModule.Notes);
                await c.ClickAsync("btnViewTiles", ct);
                c.Highlight(c.Find("noteTiles")!);
                await c.PauseAsync(1800, ct);

                var note = await c.NoteAsync(DemoData.NoteTitle);
                if (note == null)
                {
                    return;
                }

                // ShowNote returns the note window it opens, and that window is tracked for this
                // step.
                c.TrackStep(NoteForm.ShowNote(c.Session, note, false));
            });
    }

    private static DemoScene Settings()
    {
        return new DemoScene(L.T("Einstellungen"), (c, _) => ShowModule(c, AppModule.Mail))
            .Step(L.T("Regeln sortieren eingehende Nachrichten – „Jetzt ausführen“ auch für vorhandene; Farbkategorien gelten in allen Bereichen."), async (c, ct) =>
            {
                // The rules dialog is closed explicitly after the pause so it does not lie under
                // the categories dialog opened next.
                var rules = c.OpenForStep(new RulesDialog(c.Session));
                await c.PauseAsync(2500, ct);
                rules.Close();
                c.OpenForStep(new CategoriesDialog(c.Session));
            })
            .Step(L.T("Konten: IMAP, POP3 und Microsoft 365, beliebig viele je Profil. „Als Standard“ bestimmt, von welchem Konto neue Nachrichten ausgehen."), async (c, ct) =>
            {
                // The accounts dialog is opened with OpenForScene, not OpenForStep. The next two
                // steps find it again with NewestForm<AccountsDialog>.
                var accounts = c.OpenForScene(new AccountsDialog(c.Session));
                await c.PauseAsync(2500, ct);
                c.Highlight(DemoContext.Find<Control>(accounts, "btnDefault")!);
            })
            .Step(L.T("Neu: „Aufs Handy“ bringt Ihre Konten per QR-Code in die Android-App, die Kennwörter verschlüsselt. Die App ist noch in der Beta-Phase – sobald sie im Play Store ist, verständigen wir alle registrierten Benutzer."), async (c, ct) =>
            {
                // Both lookups are asserted non-null: the accounts dialog from the previous step
                // and its transfer button.
                c.Highlight(DemoContext.Find<Control>(DemoContext.NewestForm<AccountsDialog>()!, "btnTransfer")!);
                await c.PauseAsync(1500, ct);
                c.OpenForStep(new AccountTransferDialog(c.Session));
            })
            .Step(L.T("Je Konto: Signaturen und Schrift, wie weit zurück Nachrichten offline liegen und bei Microsoft 365 der Schnellabruf – neue Nachrichten fast wie per Push."), async (c, ct) =>
            {
                // Die Kontenliste verdeckt sonst den Bearbeitungsdialog.
                DemoContext.NewestForm<AccountsDialog>()?.Hide();
                // The account is a demo object built only in memory, with Calibri 11 in dark blue
                // and 365 offline days. It is passed to the edit dialog together with true.
                var account = new MailAccount
                {
                    Name = "Demo GmbH",
                    SenderName = "Anna Berger",
                    EmailAddress = "anna.berger@demo-firma.example",
                    Kind = AccountKind.Imap,
                    ComposeFont = new ComposeFont { Family = "Calibri", Size = 11, Color = "#1f3864" },
                    OfflineDays = 365,
                };

                var dialog = c.OpenForStep(new AccountEditDialog(account, true));
                await c.PauseAsync(700, ct);
                c.Highlight(DemoContext.Find<Control>(dialog, "grpSignatures")!);
                await c.PauseAsync(2500, ct);

                // Without the tab control the step ends after highlighting the signature group. A
                // missing advanced tab only skips the offline and quick-poll highlights.
                var tabs = DemoContext.Find<TabControl>(dialog, "tabs");
                if (tabs == null)
                {
                    return;
                }

                var advanced = DemoContext.Find<TabPage>(dialog, "tabAdvanced");
                if (advanced != null)
                {
                    tabs.SelectedTab = advanced;
                    await c.PauseAsync(300, ct);
                    c.Highlight(DemoContext.Find<Control>(dialog, "cboOffline")!);
                    await c.PauseAsync(2500, ct);
                    c.Highlight(DemoContext.Find<Control>(dialog, "cboQuickPoll")!);
                }
            });
    }

    private static DemoScene License()
    {
        return new DemoScene(L.T("Lizenz"), (c, _) => ShowModule(c, AppModule.Mail))
            .Step(L.T("Unter „Hilfe → Lizenz“ wählen Sie die Lizenzform – etwa „Pay what you think it is worth“ oder ein Abo – und fordern den Schlüssel an; bezahlt wird online."), async (c, ct) =>
            {
                // The Help menu is opened to show where the license entry is, then closed with
                // HideDropDown if it is a drop-down item, before the license dialog opens.
                c.ShowMenu("mnuHelp");
                await c.PauseAsync(1500, ct);
                if (DemoContext.FindItem(c.Main, "mnuHelp") is ToolStripDropDownItem help)
                {
                    help.HideDropDown();
                }

                var dialog = c.OpenForStep(DcServices.Current.CreateLicenseDialog());
                await c.PauseAsync(500, ct);
                // The empty property pattern only matches a non-null result, so each field that is
                // not found is skipped. Name and company are typed, while the e-mail is set in one
                // go.
                if (DemoContext.Find<TextBox>(dialog, "txtName") is { } name)
                {
                    await c.TypeAsync(s => name.Text = s, "Anna Berger", ct);
                }

                if (DemoContext.Find<TextBox>(dialog, "txtCompany") is { } company)
                {
                    await c.TypeAsync(s => company.Text = s, "Demo GmbH", ct);
                }

                if (DemoContext.Find<TextBox>(dialog, "txtEmail") is { } email)
                {
                    email.Text = "anna.berger@demo-firma.example";
                }

                c.Highlight(DemoContext.Find<Control>(dialog, "btnRequest")!);
            });
    }

    private static DemoScene End()
    {
        // The last scene uses the sync step overload and only highlights the main window.
        return new DemoScene(L.T("Ende"), (c, _) => ShowModule(c, AppModule.Mail))
            .Step(L.T("Das war IxneVio – probieren Sie es selbst! Das Benutzerhandbuch und die kompakte Funktionsübersicht laden Sie auf welnotix.at/email-client herunter; die Links stehen auch in der Videobeschreibung."),
                c => c.Highlight(c.Main));
    }
}
