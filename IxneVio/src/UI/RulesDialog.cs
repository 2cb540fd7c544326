/*
 * Lists the mail rules of one scope and lets the user create, edit, copy, delete, reorder, enable,
 * disable and run them; the scope is either the locally stored rules or the server rules of an
 * account picked in the scope box. Load fills the scope box and then calls ReloadAsync, which
 * refreshes the account, folder and command name maps and _rules sorted by SortOrder; FillList
 * then rebuilds the list view from the rules that pass the search filter. Most changing actions go
 * through RunAsync, which sets _busy so UpdateButtons locks the buttons until the action's awaits
 * finish, and then reload with an id to reselect. _serverAccountId decides whether calls go to the
 * server rule service or to the local item store, and _loading makes event handlers ignore events
 * raised while controls are filled in code. The public static RunNowAsync applies a single rule to
 * one folder or to matching inboxes and can be called without the dialog.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI;

public class RulesDialog : Form
{
	/// <summary>
	/// Null only when the parameterless constructor is used; each method that reaches the session
	/// first checks it and returns early.
	/// </summary>
	private readonly ProfileSession? _session;

	/// <summary>
	/// Rules of the current scope in SortOrder; the list view may show only a filtered subset, but
	/// Up, Down, Copy and Delete compute positions in this full list.
	/// </summary>
	private List<MailRule> _rules = new List<MailRule>();

	/// <summary>
	/// Account id to display name, rebuilt on every reload; a duplicate id makes ToDictionary throw
	/// inside ReloadAsync's try, so it is reported as a load error.
	/// </summary>
	private Dictionary<string, string> _accountNames = new Dictionary<string, string>();

	private Dictionary<string, string> _folderNames = new Dictionary<string, string>();

	/// <summary>
	/// Empty means local rules; otherwise it is the id of the account whose server rules are shown
	/// (see Server).
	/// </summary>
	private string _serverAccountId = string.Empty;

	/// <summary>
	/// Set while controls are filled in code, so the SelectedIndexChanged, ItemCheck and
	/// ItemChecked handlers ignore the events this raises.
	/// </summary>
	private bool _loading;

	/// <summary>
	/// True while RunAsync awaits an action; UpdateButtons then disables the action buttons so two
	/// operations cannot overlap.
	/// </summary>
	private bool _busy;

	/// <summary>
	/// Marks that the current mouse press is a double click, so lvRules_ItemCheck can stop the
	/// check box from toggling when a row is double-clicked to edit it.
	/// </summary>
	private bool _doubleClick;

	/// <summary>
	/// Hint text of the local scope, captured at load after localization, so it can be restored
	/// when switching back from a server scope.
	/// </summary>
	private string _lblHintLocal = string.Empty;

	private Dictionary<string, string> _commandNames = new Dictionary<string, string>();

	private System.ComponentModel.IContainer? components;

	private Label lblHint;

	private Label lblScope;

	private ComboBox cboScope;

	private TextBox txtSearch;

	private ListView lvRules;

	private ColumnHeader colRule;

	private ColumnHeader colAccount;

	private ColumnHeader colSummary;

	private Button btnNew;

	private Button btnEdit;

	private Button btnCopy;

	private Button btnDelete;

	private Button btnUp;

	private Button btnDown;

	private Button btnRunNow;

	private Button btnEnableAll;

	private Button btnDisableAll;

	private Button btnClose;

	private ContextMenuStrip ctxNew;

	private ToolStripMenuItem mnuNewIncoming;

	private ToolStripMenuItem mnuNewPhoneLookup;

	private ToolTip toolTip;

	private bool Server
	{
		get
		{
			return _serverAccountId.Length > 0;
		}
	}

	/// <summary>
	/// MultiSelect is false, so there is at most one selected row.
	/// </summary>
	private MailRule? SelectedRule
	{
		get
		{
			if (lvRules.SelectedItems.Count <= 0)
			{
				return null;
			}
			return lvRules.SelectedItems[0].Tag as MailRule;
		}
	}

	public RulesDialog()
	{
		InitializeComponent();
		// Runs after InitializeComponent, once the controls it works on exist.
		WelnoTix.Localization.WinForms.Localizer.Apply(this);
		base.Icon = IxneVioAppContext.WindowIcon;
	}

	public RulesDialog(ProfileSession session)
		: this()
	{
		_session = session;
	}

	private async void RulesDialog_Load(object sender, EventArgs e)
	{
		DialogHelper.FitColumns(lvRules);
		_lblHintLocal = lblHint.Text;
		// The scope box is filled first; its SelectedIndex change is suppressed by _loading, so
		// this ReloadAsync is the only initial load and starts in local scope.
		await FillScopeAsync();
		await ReloadAsync();
	}

	private async Task FillScopeAsync()
	{
		if (_session == null)
		{
			return;
		}
		// Only accounts that ServerRuleService.IsSupported accepts get a server entry, ordered by
		// the accounts' SortOrder.
		List<MailAccount> list = (from a in (await _session.Accounts.GetAllAsync()).Where(ServerRuleService.IsSupported)
			orderby a.SortOrder
			select a).ToList();
		_loading = true;
		cboScope.Items.Add(new ComboEntry<string>(L.T("Lokale Regeln (IxneVio)"), string.Empty));
		foreach (MailAccount item in list)
		{
			cboScope.Items.Add(new ComboEntry<string>(L.T("Serverregeln: {0}", item.DisplayName), item.Id));
		}
		cboScope.SelectedIndex = 0;
		_loading = false;
		// With no supported account, only the local entry exists, so the scope label and box are
		// hidden.
		lblScope.Visible = (cboScope.Visible = list.Count > 0);
	}

	private async void cboScope_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (!_loading && _session != null)
		{
			// The local entry carries an empty value; a null value is also mapped to empty, so
			// both mean local scope.
			_serverAccountId = DialogHelper.SelectedValue<string>(cboScope) ?? string.Empty;
			// The previous scope's rules must not stay listed if loading the new scope fails.
			_rules = new List<MailRule>();
			FillList(null);
			lblHint.Text = (Server ? L.T("Serverregeln laufen auf dem Server von Microsoft 365, auch wenn IxneVio nicht geöffnet ist, und gelten ebenso in Outlook und im Web. Das Kontrollkästchen schaltet eine Regel ein oder aus.") : _lblHintLocal);
			await ReloadAsync();
		}
	}

	/// <summary>
	/// selectId is the rule id to select after the refill; null keeps the id of the current
	/// selection. On a load failure the error is shown and the list is not refilled.
	/// </summary>
	private async Task ReloadAsync(string? selectId = null)
	{
		if (_session == null)
		{
			return;
		}
		if (selectId == null)
		{
			selectId = SelectedRule?.Id;
		}
		try
		{
			List<MailAccount> accounts = await _session.Accounts.GetAllAsync();
			_accountNames = accounts.ToDictionary((MailAccount a) => a.Id, (MailAccount a) => a.DisplayName);
			List<FolderItem> folders = await _session.Items.GetFoldersAsync(FolderKind.Mail);
			_folderNames = folders.ToDictionary((FolderItem f) => f.Id, (FolderItem f) => f.Name);
			List<ExternalCommand> commands = await ExternalCommands.LoadAsync(_session.Store);
			_commandNames = commands.ToDictionary((ExternalCommand c) => c.Id, (ExternalCommand c) => c.Name);
			// Both branches sort by SortOrder so list positions match the order that
			// SaveOrderAsync writes back.
			_rules = (Server ? (from r in await _session.ServerRules.ListAsync(_serverAccountId)
				orderby r.SortOrder
				select r).ToList() : (from r in await _session.Items.GetRulesAsync()
				orderby r.SortOrder
				select r).ToList());
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Regeln laden"), ex);
			return;
		}
		// The awaits may finish after the dialog was closed; a disposed dialog's controls are not
		// filled.
		if (!base.IsDisposed)
		{
			FillList(selectId);
		}
	}

	private string[] SearchTerms
	{
		get
		{
			// Splits on spaces and drops empty entries, so "  mail  box " yields two terms and a
			// text of only spaces counts as unfiltered.
			return txtSearch.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		}
	}

	private bool Filtered
	{
		get
		{
			return SearchTerms.Length != 0;
		}
	}

	private List<MailRule> VisibleRules
	{
		get
		{
			// Recomputed on every access from the current search text.
			return _rules.Where((MailRule r) => Matches(r, SearchTerms)).ToList();
		}
	}

	private string AccountText(MailRule rule)
	{
		// An empty AccountId means the rule applies to all accounts; an id missing from
		// _accountNames shows the removed-account text.
		if (rule.AccountId.Length != 0)
		{
			return _accountNames.GetValueOrDefault(rule.AccountId, L.T("(Konto entfernt)"));
		}
		return L.T("Alle Konten");
	}

	private string Description(MailRule rule)
	{
		return Describe(rule, (string id) => _folderNames.GetValueOrDefault(id), (string id) => _commandNames.GetValueOrDefault(id));
	}

	private bool Matches(MailRule rule, string[] terms)
	{
		if (terms.Length == 0)
		{
			return true;
		}
		// Every term must occur, ignoring case under the current culture, in the name, account
		// text or description; terms "news" and "archiv" match only rules whose text contains
		// both.
		string text = rule.Name + " | " + AccountText(rule) + " | " + Description(rule);
		return terms.All((string t) => text.Contains(t, StringComparison.CurrentCultureIgnoreCase));
	}

	private void FillList(string? selectId)
	{
		// Check states set on new items may raise ItemChecked; _loading keeps those from being
		// saved as user toggles.
		_loading = true;
		lvRules.BeginUpdate();
		try
		{
			lvRules.Items.Clear();
			foreach (MailRule rule in VisibleRules)
			{
				string text = Description(rule);
				// Unnamed rules show a placeholder in the first column.
				ListViewItem listViewItem = new ListViewItem((rule.Name.Length > 0) ? rule.Name : "(ohne Namen)")
				{
					Tag = rule,
					Checked = rule.Enabled
				};
				listViewItem.SubItems.Add(AccountText(rule));
				listViewItem.SubItems.Add(text);
				listViewItem.ToolTipText = text;
				lvRules.Items.Add(listViewItem);
				// Reselection goes by id because a reload replaces the rule objects.
				if (rule.Id == selectId)
				{
					listViewItem.Selected = true;
				}
			}
			// Falls back to the first row when the wanted rule is filtered out or gone.
			if (lvRules.SelectedItems.Count == 0 && lvRules.Items.Count > 0)
			{
				lvRules.Items[0].Selected = true;
			}
			if (lvRules.SelectedItems.Count > 0)
			{
				lvRules.SelectedItems[0].Focused = true;
				lvRules.SelectedItems[0].EnsureVisible();
			}
		}
		finally
		{
			lvRules.EndUpdate();
			_loading = false;
		}
		// Called after the finally block, once _loading is cleared and the rows are final.
		UpdateButtons();
	}

	private void txtSearch_TextChanged(object sender, EventArgs e)
	{
		// Keeps the current rule selected if it still matches the new filter.
		FillList(SelectedRule?.Id);
	}

	private void txtSearch_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Escape && txtSearch.TextLength > 0)
		{
			txtSearch.Clear();
			e.Handled = (e.SuppressKeyPress = true);
		}
		else if (e.KeyCode == Keys.Down && lvRules.Items.Count > 0)
		{
			// Down arrow in the search box moves focus into the list.
			lvRules.Focus();
			e.Handled = (e.SuppressKeyPress = true);
		}
	}

	protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
	{
		// Ctrl+F anywhere in the dialog focuses the search box and selects its text.
		if (keyData == (Keys.Control | Keys.F))
		{
			txtSearch.Focus();
			txtSearch.SelectAll();
			return true;
		}
		// Escape first clears a non-empty search box; only when the box is empty or unfocused does
		// Escape reach base processing.
		if (keyData == Keys.Escape && txtSearch.Focused && txtSearch.TextLength > 0)
		{
			txtSearch.Clear();
			return true;
		}
		return base.ProcessCmdKey(ref msg, keyData);
	}

	/// <summary>
	/// Static so other code can describe a rule without this dialog; the two functions resolve
	/// folder and command ids to names.
	/// </summary>
	public static string Describe(MailRule rule, Func<string, string?> folderName, Func<string, string?>? commandName = null)
	{
		return RuleDescription.Describe(rule, folderName, commandName);
	}

	private void UpdateButtons()
	{
		MailRule selectedRule = SelectedRule;
		// Index in the full _rules list, -1 when nothing is selected.
		int num = ((selectedRule != null) ? _rules.IndexOf(selectedRule) : (-1));
		btnNew.Enabled = !_busy;
		btnEnableAll.Enabled = (btnDisableAll.Enabled = !_busy && lvRules.Items.Count > 0);
		btnEdit.Enabled = (btnCopy.Enabled = (btnDelete.Enabled = selectedRule != null && !_busy));
		// Running a rule now is offered only for local rules.
		btnRunNow.Enabled = selectedRule != null && !_busy && !Server;
		// Reordering is off while filtering because neighbouring visible rows need not be
		// neighbours in _rules; index 0 disables Up and the last index disables Down.
		btnUp.Enabled = selectedRule != null && num > 0 && !_busy && !Filtered;
		btnDown.Enabled = selectedRule != null && num >= 0 && num < _rules.Count - 1 && !_busy && !Filtered;
	}

	private void lvRules_SelectedIndexChanged(object sender, EventArgs e)
	{
		UpdateButtons();
	}

	private void lvRules_MouseDown(object sender, MouseEventArgs e)
	{
		_doubleClick = e.Clicks > 1;
	}

	private void lvRules_MouseUp(object sender, MouseEventArgs e)
	{
		_doubleClick = false;
	}

	private void lvRules_ItemCheck(object sender, ItemCheckEventArgs e)
	{
		if (_doubleClick && !_loading)
		{
			// Keeps the old check state during a double click, which opens the editor instead.
			e.NewValue = e.CurrentValue;
		}
	}

	private void lvRules_DoubleClick(object sender, EventArgs e)
	{
		if (btnEdit.Enabled)
		{
			btnEdit_Click(sender, e);
		}
	}

	private void lvRules_KeyDown(object sender, KeyEventArgs e)
	{
		// Any key clears the double-click flag so a keyboard toggle is not blocked.
		_doubleClick = false;
		switch (e.KeyCode)
		{
		case Keys.Delete:
			if (btnDelete.Enabled)
			{
				e.Handled = true;
				btnDelete_Click(sender, e);
			}
			break;
		case Keys.Return:
			if (btnEdit.Enabled)
			{
				e.Handled = true;
				btnEdit_Click(sender, e);
			}
			break;
		}
	}

	private async void lvRules_ItemChecked(object sender, ItemCheckedEventArgs e)
	{
		// Reacts only when the check box differs from Enabled, so refills that copy Enabled into
		// Checked save nothing.
		if (!_loading && _session != null && e.Item.Tag is MailRule rule && rule.Enabled != e.Item.Checked)
		{
			rule.Enabled = e.Item.Checked;
			rule.ModifiedUtc = DateTime.UtcNow;
			try
			{
				if (Server)
				{
					// Only the enabled flag is sent; the order argument is null.
					await _session.ServerRules.PatchAsync(_serverAccountId, rule.Id, null, rule.Enabled);
				}
				else
				{
					await _session.Items.SaveRuleAsync(rule);
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(L.T("Regel speichern"), ex);
			}
		}
	}

	/// <summary>
	/// Changes only the visible (filtered) rules whose state differs, one save each, then reloads;
	/// an exception ends the loop and RunAsync shows it.
	/// </summary>
	private async Task SetAllEnabledAsync(bool enabled)
	{
		if (_session != null)
		{
			await RunAsync(L.T("Regel speichern"), async delegate
			{
				foreach (MailRule rule in VisibleRules.Where((MailRule r) => r.Enabled != enabled))
				{
					rule.Enabled = enabled;
					rule.ModifiedUtc = DateTime.UtcNow;
					if (Server)
					{
						await _session.ServerRules.PatchAsync(_serverAccountId, rule.Id, null, enabled);
					}
					else
					{
						await _session.Items.SaveRuleAsync(rule);
					}
				}
				await ReloadAsync();
			});
		}
	}

	private async void btnEnableAll_Click(object sender, EventArgs e)
	{
		await SetAllEnabledAsync(enabled: true);
	}

	private async void btnDisableAll_Click(object sender, EventArgs e)
	{
		await SetAllEnabledAsync(enabled: false);
	}

	/// <summary>
	/// Errors are shown under the given title; buttons are refreshed afterwards unless the dialog
	/// was disposed meanwhile.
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
			Program.ShowError(title, ex);
		}
		finally
		{
			_busy = false;
			if (!base.IsDisposed)
			{
				UpdateButtons();
			}
		}
	}

	private void btnNew_Click(object sender, EventArgs e)
	{
		if (Server)
		{
			// Server scope offers only incoming rules, so no kind menu is shown.
			NewRule(RuleKind.Incoming);
		}
		else
		{
			// Opens the kind menu just below the New button.
			ctxNew.Show(btnNew, 0, btnNew.Height);
		}
	}

	private void mnuNewIncoming_Click(object sender, EventArgs e)
	{
		NewRule(RuleKind.Incoming);
	}

	private void mnuNewPhoneLookup_Click(object sender, EventArgs e)
	{
		NewRule(RuleKind.PhoneLookup);
	}

	private bool EditRule(MailRule rule)
	{
		using Form form = (rule.Kind == RuleKind.PhoneLookup) ? new PhoneLookupRuleDialog(rule, _session) : new RuleEditDialog(rule, _session)
		{
			ServerAccountId = _serverAccountId
		};
		// True only when the editor closes with OK; the ServerAccountId initializer above applies
		// only to the RuleEditDialog branch.
		return form.ShowDialog(this) == DialogResult.OK;
	}

	private async void NewRule(RuleKind kind)
	{
		if (_session == null)
		{
			return;
		}
		MailRule rule = new MailRule
		{
			Kind = kind,
			SortOrder = _rules.Select((MailRule r) => r.SortOrder + 1).DefaultIfEmpty(Server ? 1 : 0).Max(),
			AccountId = _serverAccountId,
			PhoneLookup = ((kind == RuleKind.PhoneLookup) ? new PhoneLookupSettings() : null),
			StopProcessing = (kind == RuleKind.Incoming)
		};
		if (EditRule(rule))
		{
			await RunAsync(L.T("Regel speichern"), async delegate
			{
				if (Server)
				{
					await _session.ServerRules.CreateAsync(_serverAccountId, rule);
					// Reloads without an id, so the previous selection is kept.
					await ReloadAsync();
				}
				else
				{
					await _session.Items.SaveRuleAsync(rule);
					await ReloadAsync(rule.Id);
				}
			});
		}
	}

	private async void btnEdit_Click(object sender, EventArgs e)
	{
		MailRule rule;
		if (_session == null || (rule = SelectedRule) == null)
		{
			return;
		}
		// The dialog edits the object returned by DialogHelper.Clone, not the listed rule.
		MailRule edited = DialogHelper.Clone(rule)!;
		// Server rules with a non-empty ServerNote can only be renamed here; a blank or unchanged
		// name cancels.
		if (Server && edited.ServerNote.Length > 0)
		{
			string text = TextInputDialog.Ask(this, L.T("Serverregel umbenennen"), L.T("Diese Regel enthält Teile, die hier nicht bearbeitet werden können ({0}). Nur der Name lässt sich ändern, Reihenfolge und Aktiv ebenfalls in der Liste.", edited.ServerNote), edited.Name);
			if (string.IsNullOrWhiteSpace(text) || text == edited.Name)
			{
				return;
			}
			edited.Name = text.Trim();
		}
		else if (!EditRule(edited))
		{
			return;
		}
		await RunAsync(L.T("Regel speichern"), async delegate
		{
			if (Server)
			{
				await _session.ServerRules.UpdateAsync(_serverAccountId, edited);
				await ReloadAsync(edited.Id);
			}
			else
			{
				await _session.Items.SaveRuleAsync(edited);
				await ReloadAsync(edited.Id);
			}
		});
	}

	private async void btnCopy_Click(object sender, EventArgs e)
	{
		MailRule r;
		if (_session == null || (r = SelectedRule) == null)
		{
			return;
		}
		MailRule copy = DialogHelper.Clone(r)!;
		// The copy needs its own id; unnamed rules get a default base name before the copy suffix.
		copy.Id = StoreItem.NewId();
		copy.Name = ((r.Name.Length > 0) ? r.Name : "Regel") + " (Kopie)";
		copy.ModifiedUtc = DateTime.UtcNow;
		List<MailRule> list = _rules.ToList();
		// The local copy is placed right after the original in a working list that SaveOrderAsync
		// renumbers.
		list.Insert(list.IndexOf(r) + 1, copy);
		if (Server && r.ServerNote.Length > 0)
		{
			DialogHelper.Warn(this, L.T("Diese Regel enthält Teile, die hier nicht bearbeitet werden können ({0}), sie lässt sich nicht kopieren.", r.ServerNote), lvRules);
			return;
		}
		await RunAsync(L.T("Regel kopieren"), async delegate
		{
			if (Server)
			{
				// A server copy goes to the end: highest SortOrder plus one, or 1 when the list is
				// empty.
				copy.SortOrder = _rules.Select((MailRule x) => x.SortOrder + 1).DefaultIfEmpty(1).Max();
				await _session.ServerRules.CreateAsync(_serverAccountId, copy);
				await ReloadAsync();
			}
			else
			{
				// Passing the copy as always forces it to be saved even if its SortOrder already
				// equals its new position.
				await SaveOrderAsync(list, copy);
				await ReloadAsync(copy.Id);
			}
		});
	}

	/// <summary>
	/// Renumbers rules by list position, from 0 locally and from 1 on the server, saving only rules
	/// whose SortOrder changes plus always. Moving C up in A0, B1, C2 gives A, C, B: C becomes 1, B
	/// becomes 2, A is not saved.
	/// </summary>
	private async Task SaveOrderAsync(List<MailRule> list, MailRule? always)
	{
		for (int i = 0; i < list.Count; i++)
		{
			MailRule rule = list[i];
			int num = (Server ? (i + 1) : i);
			if (rule.SortOrder != num || rule == always)
			{
				rule.SortOrder = num;
				rule.ModifiedUtc = DateTime.UtcNow;
				if (Server)
				{
					// Only the new order is sent to the server.
					await _session.ServerRules.PatchAsync(_serverAccountId, rule.Id, num);
				}
				else
				{
					await _session.Items.SaveRuleAsync(rule);
				}
			}
		}
	}

	private async void btnDelete_Click(object sender, EventArgs e)
	{
		MailRule rule = SelectedRule;
		if (_session == null || rule == null)
		{
			return;
		}
		if (!DialogHelper.Confirm(this, L.T("Regel „{0}“ löschen?", rule.Name), L.T("Regel löschen")))
		{
			return;
		}
		// Rule to select after deletion: the next one, else the previous; null when the deleted
		// rule was the only one.
		MailRule mailRule = _rules.ElementAtOrDefault(_rules.IndexOf(rule) + 1) ?? _rules.ElementAtOrDefault(_rules.IndexOf(rule) - 1);
		await RunAsync(L.T("Regel löschen"), async delegate
		{
			if (Server)
			{
				await _session.ServerRules.DeleteAsync(_serverAccountId, rule.Id);
			}
			else
			{
				await _session.Items.DeleteRuleAsync(rule);
			}
			await ReloadAsync(mailRule?.Id);
		});
	}

	private async void MoveSelected(int direction)
	{
		MailRule rule = SelectedRule;
		if (_session == null || rule == null)
		{
			return;
		}
		// Swaps in a copy, so _rules stays as loaded until the reload replaces it.
		List<MailRule> list = _rules.ToList();
		int index = list.IndexOf(rule);
		int num = index + direction;
		// Also rejects a rule not found in the list, where the index is -1.
		if (index >= 0 && num >= 0 && num < list.Count)
		{
			(list[index], list[num]) = (list[num], list[index]);
			await RunAsync(L.T("Regel verschieben"), async delegate
			{
				await SaveOrderAsync(list, null);
				await ReloadAsync(rule.Id);
			});
		}
	}

	private void btnUp_Click(object sender, EventArgs e)
	{
		MoveSelected(-1);
	}

	private void btnDown_Click(object sender, EventArgs e)
	{
		MoveSelected(1);
	}

	private async void btnRunNow_Click(object sender, EventArgs e)
	{
		MailRule rule = SelectedRule;
		if (_session != null && rule != null)
		{
			// A null folder makes RunNowAsync use the matching inboxes.
			await RunAsync(L.T("Regel ausführen"), () => RunNowAsync(this, _session, rule, null));
		}
	}

	/// <summary>
	/// Loads all messages of the folders, runs the phone lookup on a worker thread, then shows the
	/// results with the total message count.
	/// </summary>
	private static async Task RunPhoneLookupAsync(IWin32Window owner, ProfileSession session, MailRule rule, List<FolderItem> folders, string where)
	{
		(owner as Control)?.UseWaitCursor = true;
		int total;
		(PhoneDirectory directory, List<(MailItem item, List<PhoneHit> hits)> found) tuple;
		try
		{
			List<MailItem> items = new List<MailItem>();
			foreach (FolderItem folder in folders)
			{
				items.AddRange(await session.Mail.GetMessagesAsync(folder.Id));
			}
			total = items.Count;
			tuple = await Task.Run(() => PhoneLookup.RunNowAsync(session, rule, items));
		}
		finally
		{
			// The wait cursor is reset even after a failure, unless the owner has been closed.
			if (owner is Control { IsDisposed: false } control)
			{
				control.UseWaitCursor = false;
			}
		}
		using PhoneLookupResultsDialog phoneLookupResultsDialog = new PhoneLookupResultsDialog(rule, tuple.directory, tuple.found, total, where);
		phoneLookupResultsDialog.ShowDialog(owner);
	}

	/// <summary>
	/// With a null folder, uses the inboxes of non-local accounts, restricted to the rule's account
	/// when set; shared mailbox inboxes (non-empty Mailbox) count only with IncludeSharedMailboxes.
	/// </summary>
	public static async Task RunNowAsync(IWin32Window owner, ProfileSession session, MailRule rule, FolderItem? folder)
	{
		string name = ((rule.Name.Length > 0) ? rule.Name : "(ohne Namen)");
		List<FolderItem> folders;
		if (folder != null)
		{
			folders = new List<FolderItem> { folder };
		}
		else
		{
			HashSet<string> accounts = (from a in await session.Accounts.GetAllAsync()
				where a.Kind != AccountKind.Local
				select a.Id).ToHashSet();
			folders = (await session.Items.GetFoldersAsync(FolderKind.Mail)).Where((FolderItem f) => f.Special == SpecialFolder.Inbox && (f.Mailbox.Length == 0 || rule.IncludeSharedMailboxes) && accounts.Contains(f.AccountId) && (rule.AccountId.Length == 0 || f.AccountId == rule.AccountId)).ToList();
		}
		if (folders.Count == 0)
		{
			MessageBox.Show(owner, L.T("Es gibt keinen Posteingang, auf den die Regel angewendet werden kann."), L.T("Regel ausführen"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return;
		}
		// The wording depends on the source: the named folder, a single inbox or several inboxes.
		string where = ((folder != null) ? L.T("im Ordner „{0}“", folder.Name) : ((folders.Count == 1) ? L.T("im Posteingang") : L.T("in den Posteingängen")));
		// Phone lookup rules skip the confirmation and show their results dialog instead of a
		// count.
		if (rule.Kind == RuleKind.PhoneLookup)
		{
			await RunPhoneLookupAsync(owner, session, rule, folders, where);
			return;
		}
		if (!DialogHelper.Confirm(owner, L.T("Regel „{0}“ jetzt auf alle Nachrichten {1} anwenden?", name, where), L.T("Regel ausführen")))
		{
			return;
		}
		(owner as Control)?.UseWaitCursor = true;
		// Filled by RuleEngine with commands prepared during the run; they are run after the
		// engine returns, outside Task.Run.
		List<PreparedCommand> commands = new List<PreparedCommand>();
		int count;
		try
		{
			List<MailItem> items = new List<MailItem>();
			foreach (FolderItem folder2 in folders)
			{
				items.AddRange(await session.Mail.GetMessagesAsync(folder2.Id));
			}
			count = await Task.Run(() => RuleEngine.RunNowAsync(session, rule, items, CancellationToken.None, commands));
		}
		finally
		{
			if (owner is Control { IsDisposed: false } control)
			{
				control.UseWaitCursor = false;
			}
		}
		if (commands.Count > 0)
		{
			await ExternalCommandUi.RunPreparedAsync(owner, session, commands);
		}
		// The count selects the wording for no, one or several messages.
		MessageBox.Show(owner, (count == 0) ? L.T("Die Regel „{0}“ hat auf keine Nachricht zugetroffen.", name) : ((count == 1) ? L.T("Die Regel „{0}“ wurde auf 1 Nachricht angewendet.", name) : L.T("Die Regel „{0}“ wurde auf {1} Nachrichten angewendet.", name, count)), L.T("Regel ausführen"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	}

	protected override void Dispose(bool disposing)
	{
		// The container owns the tooltip and context menu created in InitializeComponent.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Creates the controls, sets layout and texts, and wires the event handlers, including Load,
	/// which starts the first load.
	/// </summary>
	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		toolTip = new ToolTip(components);
		lblHint = new Label();
		lblScope = new Label();
		cboScope = new ComboBox();
		txtSearch = new TextBox();
		lvRules = new ListView();
		colRule = new ColumnHeader();
		colAccount = new ColumnHeader();
		colSummary = new ColumnHeader();
		btnNew = new Button();
		btnEdit = new Button();
		btnCopy = new Button();
		btnDelete = new Button();
		btnUp = new Button();
		btnDown = new Button();
		btnRunNow = new Button();
		btnEnableAll = new Button();
		btnDisableAll = new Button();
		btnClose = new Button();
		ctxNew = new ContextMenuStrip(components);
		mnuNewIncoming = new ToolStripMenuItem();
		mnuNewPhoneLookup = new ToolStripMenuItem();
		ctxNew.SuspendLayout();
		SuspendLayout();
		// lblHint
		lblHint.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		lblHint.ForeColor = Color.FromArgb(104, 112, 114);
		lblHint.Location = new Point(12, 10);
		lblHint.Name = "lblHint";
		lblHint.Size = new Size(616, 46);
		lblHint.TabIndex = 0;
		lblHint.Text = "Regeln werden beim Empfang neuer Nachrichten von der synchronisierenden Instanz ausgeführt – in der Reihenfolge dieser Liste; „Namen zu Telefonnummern finden“ wirkt beim Anzeigen im Lesebereich. Das Kontrollkästchen schaltet eine Regel ein oder aus.";
		// lblScope
		lblScope.AutoSize = true;
		lblScope.Location = new Point(12, 65);
		lblScope.Name = "lblScope";
		lblScope.Size = new Size(80, 15);
		lblScope.TabIndex = 10;
		lblScope.Text = "&Regeln von:";
		// cboScope
		cboScope.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		cboScope.DropDownStyle = ComboBoxStyle.DropDownList;
		cboScope.FormattingEnabled = true;
		cboScope.Location = new Point(100, 61);
		cboScope.Name = "cboScope";
		cboScope.Size = new Size(228, 23);
		cboScope.TabIndex = 11;
		cboScope.SelectedIndexChanged += cboScope_SelectedIndexChanged;
		toolTip.SetToolTip(cboScope, "Lokale Regeln oder die Serverregeln eines Kontos anzeigen");
		// txtSearch
		txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		txtSearch.Location = new Point(338, 61);
		txtSearch.Name = "txtSearch";
		txtSearch.PlaceholderText = "Regeln durchsuchen (Strg+F)";
		txtSearch.Size = new Size(180, 23);
		txtSearch.TabIndex = 12;
		txtSearch.TextChanged += txtSearch_TextChanged;
		txtSearch.KeyDown += txtSearch_KeyDown;
		toolTip.SetToolTip(txtSearch, "Regeln nach Name filtern");
		// lvRules
		lvRules.Columns.AddRange(new ColumnHeader[] { colRule, colAccount, colSummary });
		lvRules.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		lvRules.CheckBoxes = true;
		lvRules.FullRowSelect = true;
		lvRules.HideSelection = false;
		lvRules.Location = new Point(12, 92);
		lvRules.MultiSelect = false;
		lvRules.Name = "lvRules";
		lvRules.ShowItemToolTips = true;
		lvRules.Size = new Size(506, 312);
		lvRules.TabIndex = 1;
		lvRules.UseCompatibleStateImageBehavior = false;
		lvRules.View = View.Details;
		lvRules.ItemChecked += lvRules_ItemChecked;
		lvRules.SelectedIndexChanged += lvRules_SelectedIndexChanged;
		lvRules.MouseUp += lvRules_MouseUp;
		lvRules.MouseDown += lvRules_MouseDown;
		lvRules.ItemCheck += lvRules_ItemCheck;
		lvRules.DoubleClick += lvRules_DoubleClick;
		lvRules.KeyDown += lvRules_KeyDown;
		// colRule
		colRule.Name = "colRule";
		colRule.Text = "Regel";
		colRule.Width = 170;
		// colAccount
		colAccount.Name = "colAccount";
		colAccount.Text = "Konto";
		colAccount.Width = 110;
		// colSummary
		colSummary.Name = "colSummary";
		colSummary.Text = "Beschreibung";
		colSummary.Width = 200;
		// btnNew
		btnNew.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		btnNew.Location = new Point(530, 92);
		btnNew.Name = "btnNew";
		btnNew.Size = new Size(98, 27);
		btnNew.TabIndex = 2;
		btnNew.Text = "&Neu…";
		btnNew.UseVisualStyleBackColor = true;
		btnNew.Click += btnNew_Click;
		toolTip.SetToolTip(btnNew, "Neue Regel anlegen");
		// btnEdit
		btnEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		btnEdit.Location = new Point(530, 125);
		btnEdit.Name = "btnEdit";
		btnEdit.Size = new Size(98, 27);
		btnEdit.TabIndex = 3;
		btnEdit.Text = "&Ändern…";
		btnEdit.UseVisualStyleBackColor = true;
		btnEdit.Click += btnEdit_Click;
		toolTip.SetToolTip(btnEdit, "Gewählte Regel bearbeiten");
		// btnCopy
		btnCopy.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		btnCopy.Location = new Point(530, 158);
		btnCopy.Name = "btnCopy";
		btnCopy.Size = new Size(98, 27);
		btnCopy.TabIndex = 4;
		btnCopy.Text = "&Kopieren";
		btnCopy.UseVisualStyleBackColor = true;
		btnCopy.Click += btnCopy_Click;
		toolTip.SetToolTip(btnCopy, "Kopie der gewählten Regel anlegen");
		// btnDelete
		btnDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		btnDelete.Location = new Point(530, 191);
		btnDelete.Name = "btnDelete";
		btnDelete.Size = new Size(98, 27);
		btnDelete.TabIndex = 5;
		btnDelete.Text = "&Löschen";
		btnDelete.UseVisualStyleBackColor = true;
		btnDelete.Click += btnDelete_Click;
		toolTip.SetToolTip(btnDelete, "Gewählte Regel löschen");
		// btnUp
		btnUp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		btnUp.Location = new Point(530, 232);
		btnUp.Name = "btnUp";
		btnUp.Size = new Size(98, 27);
		btnUp.TabIndex = 6;
		btnUp.Text = "Nach &oben";
		btnUp.UseVisualStyleBackColor = true;
		btnUp.Click += btnUp_Click;
		toolTip.SetToolTip(btnUp, "Gewählte Regel früher anwenden");
		// btnDown
		btnDown.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		btnDown.Location = new Point(530, 265);
		btnDown.Name = "btnDown";
		btnDown.Size = new Size(98, 27);
		btnDown.TabIndex = 7;
		btnDown.Text = "Nach &unten";
		btnDown.UseVisualStyleBackColor = true;
		btnDown.Click += btnDown_Click;
		toolTip.SetToolTip(btnDown, "Gewählte Regel später anwenden");
		// btnRunNow
		btnRunNow.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		btnRunNow.Location = new Point(530, 306);
		btnRunNow.Name = "btnRunNow";
		btnRunNow.Size = new Size(98, 27);
		btnRunNow.TabIndex = 8;
		btnRunNow.Text = "&Jetzt ausführen";
		btnRunNow.UseVisualStyleBackColor = true;
		btnRunNow.Click += btnRunNow_Click;
		toolTip.SetToolTip(btnRunNow, "Gewählte Regel jetzt auf die Nachrichten eines Ordners anwenden");
		// btnEnableAll
		btnEnableAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		btnEnableAll.Location = new Point(530, 347);
		btnEnableAll.Name = "btnEnableAll";
		btnEnableAll.Size = new Size(98, 27);
		btnEnableAll.TabIndex = 9;
		btnEnableAll.Text = "Alle ak&tivieren";
		btnEnableAll.UseVisualStyleBackColor = true;
		btnEnableAll.Click += btnEnableAll_Click;
		toolTip.SetToolTip(btnEnableAll, "Alle Regeln einschalten");
		// btnDisableAll
		btnDisableAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		btnDisableAll.Location = new Point(530, 380);
		btnDisableAll.Name = "btnDisableAll";
		btnDisableAll.Size = new Size(98, 27);
		btnDisableAll.TabIndex = 10;
		btnDisableAll.Text = "Alle &deaktivieren";
		btnDisableAll.UseVisualStyleBackColor = true;
		btnDisableAll.Click += btnDisableAll_Click;
		toolTip.SetToolTip(btnDisableAll, "Alle Regeln ausschalten");
		// btnClose
		btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnClose.DialogResult = DialogResult.Cancel;
		btnClose.Location = new Point(540, 413);
		btnClose.Name = "btnClose";
		btnClose.Size = new Size(88, 27);
		btnClose.TabIndex = 11;
		btnClose.Text = "Schließen";
		btnClose.UseVisualStyleBackColor = true;
		toolTip.SetToolTip(btnClose, "Fenster schließen");
		// ctxNew
		ctxNew.Items.AddRange(new ToolStripItem[] { mnuNewIncoming, mnuNewPhoneLookup });
		ctxNew.Name = "ctxNew";
		ctxNew.Size = new Size(290, 48);
		// mnuNewIncoming
		mnuNewIncoming.Name = "mnuNewIncoming";
		mnuNewIncoming.Size = new Size(289, 22);
		mnuNewIncoming.Text = "Regel für &eingehende Nachrichten…";
		mnuNewIncoming.ToolTipText = "Regel anlegen, die eingehende Nachrichten verschiebt, kennzeichnet oder weiterleitet";
		mnuNewIncoming.Click += mnuNewIncoming_Click;
		// mnuNewPhoneLookup
		mnuNewPhoneLookup.Name = "mnuNewPhoneLookup";
		mnuNewPhoneLookup.Size = new Size(289, 22);
		mnuNewPhoneLookup.Text = "&Namen zu Telefonnummern finden…";
		mnuNewPhoneLookup.ToolTipText = "Regel anlegen, die zu Telefonnummern in Nachrichten die Namen sucht";
		mnuNewPhoneLookup.Click += mnuNewPhoneLookup_Click;
		// RulesDialog
		AcceptButton = btnClose;
		AutoScaleDimensions = new SizeF(7f, 15f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnClose;
		ClientSize = new Size(640, 450);
		Controls.Add(lblHint);
		Controls.Add(lblScope);
		Controls.Add(cboScope);
		Controls.Add(txtSearch);
		Controls.Add(lvRules);
		Controls.Add(btnNew);
		Controls.Add(btnEdit);
		Controls.Add(btnCopy);
		Controls.Add(btnDelete);
		Controls.Add(btnUp);
		Controls.Add(btnDown);
		Controls.Add(btnRunNow);
		Controls.Add(btnEnableAll);
		Controls.Add(btnDisableAll);
		Controls.Add(btnClose);
		MinimizeBox = false;
		MinimumSize = new Size(560, 410);
		Name = "RulesDialog";
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Regeln";
		Load += RulesDialog_Load;
		ctxNew.ResumeLayout(false);
		ResumeLayout(false);
		PerformLayout();
	}
}
