/*
 * Lists the mail rules of one scope at a time: the local rules kept in the profile, or the
 * server-side rules of one account picked in the scope box. On open, the scope choices are filled
 * and then ReloadAsync fetches the account, folder and command names used to describe rules,
 * together with the rule list sorted by SortOrder. FillList turns that list into filtered rows,
 * keeps or restores the selection and refreshes the buttons. Each saving action goes through
 * RunAsync, which blocks the buttons, reports failures in a dialog and ends with a reload. The
 * Server flag picks ServerRules calls or local Items calls in every branch, and the static
 * RunNowAsync can also be called from other windows.
 */
using Avalonia.Controls;
using Avalonia.Input;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using System.Text.Json;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Regeln verwalten; die Regeln werden von der SYNCHRONISIERENDEN Instanz angewendet.</summary>
public partial class RulesWindow : Window
{
  /// <summary>
  /// Null only when the designer constructor is used; every action checks for it and returns early.
  /// </summary>
  private readonly ProfileSession? _session;
  /// <summary>
  /// Set while a RunAsync action is running; UpdateButtons then disables all action buttons, so no
  /// second change can start meanwhile.
  /// </summary>
  private bool _busy;

  /// <summary>
  /// Nach welchem Konto die Liste gefiltert ist; "" sind die Regeln des lokalen Postfachs,
  /// sonst liegen sie auf dem Server von Microsoft 365 und greifen
  /// nicht nur in diesem Programm, sondern in Outlook und im Web.
  /// </summary>
  private bool Server => _serverAccountId.Length > 0;

  /// <summary>
  /// The full rule list of the current scope in SortOrder, not the filtered view; its indexes drive
  /// moving, copying and choosing the next selection after a delete.
  /// </summary>
  private List<MailRule> _rules = [];
  /// <summary>
  /// Id-to-name lookups rebuilt on every reload; rows show rules through them, so names of renamed
  /// accounts, folders or commands update after a reload.
  /// </summary>
  private Dictionary<string, string> _accountNames = new();
  private Dictionary<string, string> _folderNames = new();
  private Dictionary<string, string> _commandNames = new();
  /// <summary>
  /// The hint text from the markup, captured when the window opens so it can be restored when
  /// switching back to local rules.
  /// </summary>
  private string _hintLocal = string.Empty;
  /// <summary>
  /// Empty selects the local rules, any other value is the id of the account whose server rules are
  /// shown; the Server property is derived from it.
  /// </summary>
  private string _serverAccountId = string.Empty;

  // Avalonia-Designer: parameterloser Konstruktor.
  public RulesWindow() => InitializeComponent();

  public RulesWindow(ProfileSession session) : this()
  {
    _session = session;
    UiText.Apply(this);

    RuleList.SelectionChanged += (_, _) => UpdateButtons();
    // Goes through EditButton.IsEnabled so a double tap obeys the same selection and busy state as
    // the button.
    RuleList.DoubleTapped += async (_, _) =>
    {
      if (EditButton.IsEnabled)
        await EditAsync();
    };
    RuleList.KeyDown += async (_, e) =>
    {
      if (e.Key == Key.Delete && DeleteButton.IsEnabled)
      {
        e.Handled = true;
        await DeleteAsync();
      }
      else if (e.Key == Key.Return && EditButton.IsEnabled)
      {
        e.Handled = true;
        await EditAsync();
      }
    };

    NewButton.Click += (_, _) => ShowNewMenu();
    EditButton.Click += async (_, _) => await EditAsync();
    CopyButton.Click += async (_, _) => await CopyAsync();
    DeleteButton.Click += async (_, _) => await DeleteAsync();
    UpButton.Click += async (_, _) => await MoveSelectedAsync(-1);
    DownButton.Click += async (_, _) => await MoveSelectedAsync(+1);
    EnableAllButton.Click += async (_, _) => await SetAllEnabledAsync(true);
    DisableAllButton.Click += async (_, _) => await SetAllEnabledAsync(false);
    RunNowButton.Click += async (_, _) => await RunNowSelectedAsync();
    CloseButton.Click += (_, _) => Close();

    // Filtering rebuilds only the rows from _rules without reloading, and keeps the selected rule
    // if it still matches.
    SearchBox.TextChanged += (_, _) => FillList(SelectedRule?.Id);
    SearchBox.KeyDown += (_, e) =>
    {
      if (e.Key == Key.Escape && !string.IsNullOrEmpty(SearchBox.Text))
      {
        SearchBox.Text = string.Empty;
        e.Handled = true;
      }
      else if (e.Key == Key.Down && RuleList.ItemCount > 0)
      {
        RuleList.Focus();
        e.Handled = true;
      }
    };
    this.KeyDown += (_, e) =>
    {
      // KeyModifiers is compared exactly, so only Ctrl+F with no other modifier moves to the
      // search box.
      if (e.Key == Key.F && e.KeyModifiers == KeyModifiers.Control)
      {
        SearchBox.Focus();
        SearchBox.SelectAll();
        e.Handled = true;
      }
    };

    // Setting SelectedIndex 0 in FillScopeAsync raises ScopeBox.SelectionChanged, but its id
    // equals the initial empty _serverAccountId, so that handler returns and the explicit
    // ReloadAsync does the loading.
    Opened += async (_, _) =>
    {
      _hintLocal = HintText.Text ?? string.Empty;
      await FillScopeAsync();
      await ReloadAsync();
    };
    ScopeBox.SelectionChanged += async (_, _) =>
    {
      // Ignores an empty selection and re-selecting the scope already shown.
      if (ScopeBox.SelectedItem is not ScopeChoice choice || choice.AccountId == _serverAccountId)
        return;
      _serverAccountId = choice.AccountId;
      // The previous scope's rules must not stay listed if loading the new scope fails.
      _rules = [];
      FillList(null);
      HintText.Text = Server
        ? L.T("Serverregeln laufen auf dem Server von Microsoft 365, auch wenn IxneVio nicht geöffnet ist, und gelten ebenso in Outlook und im Web. Das Kontrollkästchen schaltet eine Regel ein oder aus.")
        : _hintLocal;
      await ReloadAsync();
    };

    UpdateButtons();
  }

  /// <summary>
  /// Only accounts accepted by ServerRuleService.IsSupported get a server choice; without any, the
  /// panel stays hidden and only local rules are reachable.
  /// </summary>
  private async Task FillScopeAsync()
  {
    if (_session is null)
      return;

    // Nur Konten, deren Server Regeln verwaltet; der Bereich erscheint erst bei einem solchen Konto.
    var accounts = (await _session.Accounts.GetAllAsync())
      .Where(ServerRuleService.IsSupported)
      .OrderBy(a => a.SortOrder)
      .ToList();

    // The local choice always comes first and carries the empty id that means local scope.
    var choices = new List<ScopeChoice> { new(string.Empty, L.T("Lokale Regeln (IxneVio)")) };
    choices.AddRange(accounts.Select(a => new ScopeChoice(a.Id, L.T("Serverregeln: {0}", a.DisplayName))));
    ScopeBox.ItemsSource = choices;
    ScopeBox.SelectedIndex = 0;
    ScopePanel.IsVisible = accounts.Count > 0;
  }

  private MailRule? SelectedRule
    => (RuleList.SelectedItem as RuleRow)?.Rule;

  /// <summary>
  /// Without an explicit id, the current selection is kept. If any lookup fails, an error dialog
  /// appears and the list is not refilled.
  /// </summary>
  private async Task ReloadAsync(string? selectId = null)
  {
    if (_session is null)
      return;
    selectId ??= SelectedRule?.Id;

    try
    {
      var accounts = await _session.Accounts.GetAllAsync();
      // ToDictionary throws on duplicate ids; that exception is caught below like any load
      // failure.
      _accountNames = accounts.ToDictionary(a => a.Id, a => a.DisplayName);

      var folders = await _session.Items.GetFoldersAsync(FolderKind.Mail);
      _folderNames = folders.ToDictionary(f => f.Id, f => f.Name);

      var commands = await ExternalCommands.LoadAsync(_session.Store);
      _commandNames = commands.ToDictionary(c => c.Id, c => c.Name);

      _rules = Server
        ? (await _session.ServerRules.ListAsync(_serverAccountId)).OrderBy(r => r.SortOrder).ToList()
        : (await _session.Items.GetRulesAsync()).OrderBy(r => r.SortOrder).ToList();
    }
    catch (Exception ex)
    {
      await Dialogs.ErrorAsync(this, L.T("Regeln laden"), ex);
      return;
    }

    FillList(selectId);
  }

  /// <summary>
  /// Terms are split on spaces and all must match, so "invoice work" keeps only rows whose text
  /// contains both words, case-insensitively.
  /// </summary>
  private string[] SearchTerms
    => (SearchBox.Text ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);

  private bool Filtered
    => SearchTerms.Length > 0;

  /// <summary>
  /// Das Konto der Regel; ohne Konto gilt sie für alle Konten, ein entferntes Konto wird als solches angezeigt.
  /// </summary>
  private string AccountText(MailRule rule)
    => rule.AccountId.Length == 0 ? L.T("Alle Konten") : _accountNames.GetValueOrDefault(rule.AccountId, L.T("(Konto entfernt)"));

  /// <summary>
  /// Rows are rebuilt on each call and receive OnEnabledChanged, so toggling a checkbox saves
  /// directly. A row matches when its name, account text and summary, joined, contain every term.
  /// </summary>
  private List<RuleRow> VisibleRows()
  {
    var rows = _rules.Select(rule => new RuleRow(
        rule,
        AccountText(rule),
        RuleDescription.Describe(rule, id => _folderNames.GetValueOrDefault(id), id => _commandNames.GetValueOrDefault(id)),
        OnEnabledChanged))
      .ToList();

    var terms = SearchTerms;
    return terms.Length == 0
      ? rows
      : rows.Where(row => terms.All(t => (row.Name + " | " + row.Account + " | " + row.Summary)
                                        .Contains(t, StringComparison.CurrentCultureIgnoreCase))).ToList();
  }

  /// <summary>
  /// Selects the row with selectId, else the first row, else nothing. For example, a deleted rule's
  /// id is not found, so the first row is selected.
  /// </summary>
  private void FillList(string? selectId)
  {
    var rows = VisibleRows();
    RuleList.ItemsSource = rows;

    var index = rows.FindIndex(r => r.Rule.Id == selectId);
    RuleList.SelectedIndex = index >= 0 ? index : rows.Count > 0 ? 0 : -1;
    if (RuleList.SelectedItem is not null)
      RuleList.ScrollIntoView(RuleList.SelectedItem);

    UpdateButtons();
  }

  private void UpdateButtons()
  {
    var rule = SelectedRule;
    // The index is taken in the full list, not in the visible rows.
    var index = rule is null ? -1 : _rules.IndexOf(rule);

    NewButton.IsEnabled = !_busy;
    EnableAllButton.IsEnabled = DisableAllButton.IsEnabled = !_busy && RuleList.ItemCount > 0;
    EditButton.IsEnabled = CopyButton.IsEnabled = DeleteButton.IsEnabled = rule is not null && !_busy;
    // Running a rule now is offered only for local rules.
    RunNowButton.IsEnabled = rule is not null && !_busy && !Server;
    // Moving is disabled while filtering, because a move swaps neighbours in the full list, and
    // these may be hidden rows.
    UpButton.IsEnabled = rule is not null && index > 0 && !_busy && !Filtered;
    DownButton.IsEnabled = rule is not null && index >= 0 && index < _rules.Count - 1 && !_busy && !Filtered;
  }

  /// <summary>Das Kontrollkästchen einer Regel wurde umgelegt.</summary>
  private async void OnEnabledChanged(RuleRow row)
  {
    if (_session is null || row.Rule.Enabled == row.Enabled)
      return;

    row.Rule.Enabled = row.Enabled;
    row.Rule.ModifiedUtc = DateTime.UtcNow;

    try
    {
      if (Server)
        await _session.ServerRules.PatchAsync(_serverAccountId, row.Rule.Id, enabled: row.Rule.Enabled);
      else
        await _session.Items.SaveRuleAsync(row.Rule);
    }
    catch (Exception ex)
    {
      await Dialogs.ErrorAsync(this, L.T("Regel speichern"), ex);
    }
  }

  /// <summary>
  /// Schaltet alle Regeln der angezeigten Liste ein oder aus. Geht auch bei gefilterter Liste: Der
  /// freundliche Weg, eine halbe Sammlung von Regeln vorübergehend abzuschalten, ist sie zu suchen
  /// und dann alle zu deaktivieren.
  /// </summary>
  private async Task SetAllEnabledAsync(bool enabled)
  {
    if (_session is null)
      return;

    await RunAsync(L.T("Regel speichern"), async () =>
    {
      foreach (var rule in VisibleRows().Select(r => r.Rule).Where(r => r.Enabled != enabled))
      {
        rule.Enabled = enabled;
        rule.ModifiedUtc = DateTime.UtcNow;

        if (Server)
          await _session.ServerRules.PatchAsync(_serverAccountId, rule.Id, enabled: enabled);
        else
          await _session.Items.SaveRuleAsync(rule);
      }

      await ReloadAsync();
    });
  }

  /// <summary>
  /// Wraps a saving action: marks busy, runs it, shows any exception under the given title, and
  /// always clears busy again in finally.
  /// </summary>
  private async Task RunAsync(string title, Func<Task> action)
  {
    _busy = true;
    UpdateButtons();
    try
    {
      await action();
    }
    catch (Exception ex)
    {
      await Dialogs.ErrorAsync(this, title, ex);
    }
    finally
    {
      _busy = false;
      UpdateButtons();
    }
  }

  /// <summary>
  /// Server scope has only incoming rules, so the menu is skipped and the editor opens directly;
  /// the returned task is discarded.
  /// </summary>
  private void ShowNewMenu()
  {
    // Serverregeln werden von Microsoft 365 ausgewertet und greifen nicht auf dem Gerät: ein
    // Telefon­nummern-Lookup gibt es für sie nicht.
    if (Server)
    {
      _ = NewRuleAsync(RuleKind.Incoming);
      return;
    }

    var move = new MenuItem { Header = L.T("Regel für eingehende Nachrichten…") };
    move.Click += async (_, _) => await NewRuleAsync(RuleKind.Incoming);

    var phone = new MenuItem { Header = L.T("Namen zu Telefonnummern finden…") };
    phone.Click += async (_, _) => await NewRuleAsync(RuleKind.PhoneLookup);

    var menu = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedLeft };
    menu.Items.Add(move);
    menu.Items.Add(phone);
    menu.ShowAt(NewButton);
  }

  /// <summary>Zeigt das Fenster zur Art der Regel; der Aufrufer speichert.</summary>
  private async Task<bool> EditRuleAsync(MailRule rule)
  {
    if (rule.Kind == RuleKind.PhoneLookup)
      return await new PhoneLookupRuleWindow(rule, _session).ShowDialog<bool>(this);

    // The scope account is handed to the editor so it knows whether it edits a server rule.
    return await new RuleEditWindow(rule, _session) { ServerAccountId = _serverAccountId }.ShowDialog<bool>(this);
  }

  private async Task NewRuleAsync(RuleKind kind)
  {
    if (_session is null)
      return;

    // SortOrder is one past the highest present, or 1 on the server and 0 locally when empty,
    // matching SaveOrderAsync numbering; orders 0, 1 and 4 give 5.
    var rule = new MailRule
    {
      Kind = kind,
      SortOrder = _rules.Select(r => r.SortOrder + 1).DefaultIfEmpty(Server ? 1 : 0).Max(),
      // Eine neue Regel gilt vorzugsweise für das Konto, dessen Regeln gerade angezeigt werden.
      AccountId = _serverAccountId,
      PhoneLookup = kind == RuleKind.PhoneLookup ? new PhoneLookupSettings() : null,
      StopProcessing = kind == RuleKind.Incoming,
    };

    // Cancelling the editor saves nothing.
    if (!await EditRuleAsync(rule))
      return;

    await RunAsync(L.T("Regel speichern"), async () =>
    {
      if (Server)
      {
        await _session.ServerRules.CreateAsync(_serverAccountId, rule);
        // After a server create, the reload keeps the current selection rather than selecting by
        // the local object's id.
        await ReloadAsync();
      }
      else
      {
        await _session.Items.SaveRuleAsync(rule);
        await ReloadAsync(rule.Id);
      }
    });
  }

  private async Task EditAsync()
  {
    if (_session is null || SelectedRule is not { } original)
      return;

    // The editor works on a clone, so a cancelled dialog leaves the listed rule untouched.
    var rule = Clone(original);

    // Eine Serverregel mit Teilen außerhalb des abbildbaren Teilmengen zeigt auch das Fenster nicht:
    // es würde sie sonst still vereinfachen. Hier lässt sich nur der Name ändern.
    if (Server && rule.ServerNote.Length > 0)
    {
      var name = await Dialogs.InputAsync(this, L.T("Serverregel umbenennen"),
        L.T("Diese Regel enthält Teile, die hier nicht bearbeitet werden können ({0}). Nur der Name lässt sich ändern, Reihenfolge und Aktiv ebenfalls in der Liste.", rule.ServerNote),
        rule.Name);
      // A blank or unchanged name ends the action without saving.
      if (string.IsNullOrWhiteSpace(name) || name == rule.Name)
        return;
      rule.Name = name.Trim();
    }
    else if (!await EditRuleAsync(rule))
      return;

    await RunAsync(L.T("Regel speichern"), async () =>
    {
      if (Server)
      {
        await _session.ServerRules.UpdateAsync(_serverAccountId, rule);
        await ReloadAsync(rule.Id);
      }
      else
      {
        await _session.Items.SaveRuleAsync(rule);
        await ReloadAsync(rule.Id);
      }
    });
  }

  private async Task CopyAsync()
  {
    if (_session is null || SelectedRule is not { } original)
      return;

    // The copy gets a new id and name and is inserted right after the original in a copy of the
    // list, leaving _rules itself unchanged.
    var copy = Clone(original);
    copy.Id = StoreItem.NewId();
    copy.Name = (original.Name.Length > 0 ? original.Name : "Regel") + " (Kopie)";
    copy.ModifiedUtc = DateTime.UtcNow;
    var rules = _rules.ToList();
    rules.Insert(rules.IndexOf(original) + 1, copy);

    // Lokal wird die Kopie hinter dem Original eingereiht und die Reihenfolge neu nummeriert;
    // auf dem Server kommt sie ans Ende. Eine Serverregel mit Teilen, die hier nicht bearbeitet
    // werden können, wird nicht kopiert.
    if (Server && original.ServerNote.Length > 0)
    {
      await Dialogs.InfoAsync(this, L.T("Regel kopieren"), L.T("Diese Regel enthält Teile, die hier nicht bearbeitet werden können ({0}), sie lässt sich nicht kopieren.", original.ServerNote));
      return;
    }

    await RunAsync(L.T("Regel kopieren"), async () =>
    {
      if (Server)
      {
        // On the server the copy goes to the end, one past the highest order.
        copy.SortOrder = _rules.Select(r => r.SortOrder + 1).DefaultIfEmpty(1).Max();
        await _session.ServerRules.CreateAsync(_serverAccountId, copy);
        await ReloadAsync();
      }
      else
      {
        // Locally the whole list is renumbered; passing the copy forces it to be saved even if its
        // order happens to match.
        await SaveOrderAsync(rules, copy);
        await ReloadAsync(copy.Id);
      }
    });
  }

  /// <summary>
  /// A deep copy by JSON round trip; only members System.Text.Json serializes are carried over, and
  /// a null result throws.
  /// </summary>
  private static MailRule Clone(MailRule rule)
    => JsonSerializer.Deserialize<MailRule>(JsonSerializer.Serialize(rule))
       ?? throw new InvalidOperationException(L.T("Kopie fehlgeschlagen."));

  /// <summary>
  /// Nummeriert die Liste neu (lokal ab 0, auf dem Server ab 1); nur veränderte Regeln werden geschrieben, <paramref name="always"/> auch
  /// unveränderte (die frisch angelegte Kopie).
  /// </summary>
  private async Task SaveOrderAsync(IReadOnlyList<MailRule> list, MailRule? always)
  {
    for (var i = 0; i < list.Count; i++)
    {
      var rule = list[i];
      var order = Server ? i + 1 : i;
      // The forced rule is matched by reference.
      if (rule.SortOrder == order && rule != always)
        continue;

      rule.SortOrder = order;
      rule.ModifiedUtc = DateTime.UtcNow;

      if (Server)
        await _session!.ServerRules.PatchAsync(_serverAccountId, rule.Id, sequence: order);
      else
        await _session!.Items.SaveRuleAsync(rule);
    }
  }

  private async Task DeleteAsync()
  {
    if (_session is null || SelectedRule is not { } rule)
      return;

    if (!await Dialogs.ConfirmAsync(this, L.T("Regel löschen"), L.T("Regel „{0}“ löschen?", rule.Name)))
      return;

    // The follower of the deleted rule is chosen, or the predecessor if there is none; for the
    // only rule it is null, and the reload then selects the first row.
    var next = _rules.ElementAtOrDefault(_rules.IndexOf(rule) + 1)
               ?? _rules.ElementAtOrDefault(_rules.IndexOf(rule) - 1);

    await RunAsync(L.T("Regel löschen"), async () =>
    {
      if (Server)
        await _session.ServerRules.DeleteAsync(_serverAccountId, rule.Id);
      else
        await _session.Items.DeleteRuleAsync(rule);
      await ReloadAsync(next?.Id);
    });
  }

  private async Task MoveSelectedAsync(int direction)
  {
    if (_session is null || SelectedRule is not { } rule)
      return;

    // Swapping in a copy leaves _rules unchanged until the reload; a move past either end returns
    // without saving.
    var list = _rules.ToList();
    var index = list.IndexOf(rule);
    var target = index + direction;
    if (index < 0 || target < 0 || target >= list.Count)
      return;

    (list[index], list[target]) = (list[target], list[index]);

    await RunAsync(L.T("Regel verschieben"), async () =>
    {
      await SaveOrderAsync(list, null);
      await ReloadAsync(rule.Id);
    });
  }

  private async Task RunNowSelectedAsync()
  {
    if (_session is null || SelectedRule is not { } rule)
      return;

    await RunAsync(L.T("Regel ausführen"), () => RunNowAsync(this, _session, rule, null));
  }

  /// <summary>
  /// Wendet die Regel jetzt auf alle Nachrichten in den Posteingängen der ausführenden Instanz an.
  /// </summary>
  /// <param name="folder">
  /// <c>null</c> für alle Posteingänge; bei einem angegebenen Posteingang/Ordner wird nur dort angewendet
  /// </param>
  public static async Task RunNowAsync(Window owner, ProfileSession session, MailRule rule, FolderItem? folder)
  {
    var name = rule.Name.Length > 0 ? rule.Name : L.T("(ohne Namen)");

    List<FolderItem> folders;
    if (folder is not null)
      folders = [folder];
    else
    {
      // Folders whose account no longer exists are left out by this id set.
      var activeAccounts = (await session.Accounts.GetAllAsync()).Select(a => a.Id).ToHashSet();
      var folders_ = await session.Items.GetFoldersAsync(FolderKind.Mail);
      folders = folders_.Where(f => f.Special == SpecialFolder.Inbox &&
                                  (f.Mailbox.Length == 0 || rule.IncludeSharedMailboxes) &&
                                  activeAccounts.Contains(f.AccountId) &&
                                  (rule.AccountId.Length == 0 || f.AccountId == rule.AccountId)).ToList();
    }

    if (folders.Count == 0)
    {
      await Dialogs.InfoAsync(owner, L.T("Regel ausführen"), L.T("Es gibt keinen Posteingang, auf den die Regel angewendet werden kann."));
      return;
    }

    var where = folder is not null ? L.T("im Ordner „{0}“", folder.Name) : folders.Count == 1 ? L.T("im Posteingang") : L.T("in den Posteingängen");

    // Phone lookup rules run a trial without confirmation and show their hits in a results window.
    if (rule.Kind == RuleKind.PhoneLookup)
    {
      await RunPhoneLookupAsync(owner, session, rule, folders, where);
      return;
    }

    if (!await Dialogs.ConfirmAsync(owner, L.T("Regel ausführen"), L.T("Regel „{0}“ jetzt auf alle Nachrichten {1} anwenden?", name, where)))
      return;

    List<PreparedCommand> commands = [];
    var cursor = owner.Cursor;
    // The wait cursor is restored in finally; exceptions still reach the caller, which is RunAsync
    // when started from this window.
    owner.Cursor = new(StandardCursorType.Wait);
    int count;
    try
    {
      var items = new List<MailItem>();
      foreach (var f in folders)
        items.AddRange(await session.Mail.GetMessagesAsync(f.Id));

      // The engine runs off the UI thread and collects prepared external commands; these are run
      // afterwards with ExternalCommandUi, not inside the engine.
      count = await Task.Run(() => RuleEngine.RunNowAsync(session, rule, items, commands: commands));
    }
    finally
    {
      owner.Cursor = cursor;
    }

    if (commands.Count > 0)
      await ExternalCommandUi.RunPreparedAsync(owner, session, commands);

    // The engine's count picks the wording for none, one or several messages.
    await Dialogs.InfoAsync(owner, L.T("Regel ausführen"), count switch
    {
      0 => L.T("Die Regel „{0}“ hat auf keine Nachricht zugetroffen.", name),
      1 => L.T("Die Regel „{0}“ wurde auf 1 Nachricht angewendet.", name),
      _ => L.T("Die Regel „{0}“ wurde auf {1} Nachrichten angewendet.", name, count),
    });
  }

  /// <summary>
  /// Probelauf einer Namens-Regel: die Abfrage läuft im Hintergrund, die Treffer zeigt das Ergebnisfenster.
  /// </summary>
  private static async Task RunPhoneLookupAsync(Window owner, ProfileSession session, MailRule rule, List<FolderItem> folders, string where)
  {
    var cursor = owner.Cursor;
    owner.Cursor = new(StandardCursorType.Wait);
    (PhoneDirectory directory, List<(MailItem, List<PhoneHit>)> hits) result;
    int total;
    try
    {
      var items = new List<MailItem>();
      foreach (var f in folders)
        items.AddRange(await session.Mail.GetMessagesAsync(f.Id));
      // The number of messages examined is shown in the results window alongside the hits.
      total = items.Count;

      result = await Task.Run(() => PhoneLookup.RunNowAsync(session, rule, items));
    }
    finally
    {
      owner.Cursor = cursor;
    }

    await new PhoneLookupResultsWindow(rule, result.directory, result.hits, total, where).ShowDialog(owner);
  }

  /// <summary>
  /// ToString returns the text, so the scope box can display a choice without an item template.
  /// </summary>
  private sealed record ScopeChoice(string AccountId, string Text)
  {
    public override string ToString() => Text;
  }
}
