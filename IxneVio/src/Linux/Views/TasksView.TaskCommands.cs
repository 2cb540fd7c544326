/*
 * Drives the command side of the task view: it fills the detail pane and enables toolbar buttons
 * from the current selection, maps key presses to actions, and runs create, open, complete,
 * delete, due-date, category and drag commands. A selected row holds either a task or a flagged
 * mail, so each command splits the rows and sends tasks through Session.Items and mails through
 * Session.Mail. Most commands return early while _session is null and show an error dialog instead
 * of letting exceptions escape. Dragging shares _dragStart, _dragOrigin and _dragged across three
 * pointer handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.Localization;
using FluentIcons.Avalonia;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class TasksView : UserControl, IModuleView
{
	/// <summary>
	/// Only a single selected row fills the fields; zero or several rows show a placeholder or
	/// count, blank the other fields and hide the open link.
	/// </summary>
	private void UpdateDetail()
	{
		var rows = SelectedRows;
		if (rows.Count != 1)
		{
			DetailSubject.Text = rows.Count == 0 ? L.T("Keine Aufgabe ausgewählt") : L.T("{0} Elemente ausgewählt", rows.Count);
			DetailDue.Text = DetailStatus.Text = DetailCategories.Text = DetailBody.Text = string.Empty;
			DetailOpenLink.IsVisible = false;
			return;
		}
		var entry = rows[0];
		DetailSubject.Text = entry.Subject;
		// A null due date wins over the overdue flag; otherwise overdue rows get the "overdue
		// since" wording.
		DetailDue.Text = entry.DueDate is null ? L.T("Kein Fälligkeitsdatum") : entry.Overdue ? L.T("Überfällig seit {0:dddd, dd.MM.yyyy}", entry.DueDate.Value) : L.T("Fällig: {0:dddd, dd.MM.yyyy}", entry.DueDate.Value);
		// Set in both cases so a danger brush left by a previously shown overdue row is replaced.
		DetailDue.Foreground = entry.Overdue ? AppTheme.Brush("Danger") : AppTheme.Brush("Text");
		if (entry.Task is { } task)
		{
			// The completion date is shown only when the task is completed and has a CompletedUtc;
			// a completed task without that timestamp falls back to the status, percent and
			// priority line.
			DetailStatus.Text = task.IsCompleted && task.CompletedUtc is { } done
				? L.T("Erledigt am {0:dd.MM.yyyy}", done.ToLocalTime())
				: L.T("{0} · {1} % · Priorität {2}", TaskRules.StatusText(task.Status), task.PercentComplete, TaskRules.PriorityText(task.Importance));
			DetailBody.Text = task.Body ?? string.Empty;
			DetailOpenText.Text = L.T("Aufgabe öffnen");
		}
		else
		{
			// A row without a task is taken to be a mail, so Mail must be set here.
			var mail = entry.Mail!;
			DetailStatus.Text = L.T("Von {0} · {1:dd.MM.yyyy HH:mm}", mail.FromDisplay, mail.ReceivedUtc.ToLocalTime());
			DetailBody.Text = TaskMailLink.BodyText(mail);
			DetailOpenText.Text = L.T("E-Mail anzeigen");
		}
		DetailCategories.Text = entry.Categories.Count == 0 ? string.Empty : L.T("Kategorien: ") + string.Join(", ", entry.Categories);
		DetailOpenLink.IsVisible = true;
	}

	/// <summary>
	/// Complete stays enabled while at least one selected row is open; Reopen needs a completed row
	/// that is a task. In the flagged view the delete button's label becomes "remove flag", because
	/// deleting there clears mail flags. Renaming and deleting a list require a selected list and
	/// no account filter.
	/// </summary>
	private void UpdateCommands()
	{
		var rows = SelectedRows;
		var any = rows.Count > 0;
		OpenButton.IsEnabled = rows.Count == 1;
		DeleteButton.IsEnabled = any;
		DeleteButton.Text = _selectedKey == FlaggedKey ? L.T("Kennzeichnung entfernen") : L.T("Löschen");
		CompleteButton.IsEnabled = any && rows.Any(r => !r.Completed);
		ReopenButton.IsEnabled = any && rows.Any(r => r.Completed && r.Task is not null);
		DueButton.IsEnabled = any;
		CategorizeButton.IsEnabled = any;
		var list = SelectedList;
		var editable = list is not null && _selectedAccountId is null;
		RenameListButton.IsEnabled = editable;
		DeleteListButton.IsEnabled = editable;
	}

	private async void OnListKeyDown(object? sender, KeyEventArgs e)
	{
		// Configured shortcuts are checked before the fixed keys below. ToggleDone completes
		// everything unless all rows are already done: with one done and one open row, All is
		// false, so both are completed.
		switch (ShortcutMap.Current.Find(KeyChords.From(e), ShortcutScope.Tasks))
		{
			case "Tasks.SelectAll":
				e.Handled = true;
				TaskList.SelectAll();
				return;
			case "Tasks.ToggleDone":
				e.Handled = true;
				var rows = SelectedRows;
				if (rows.Count > 0)
					await SetCompletedAsync(rows, !rows.All(r => r.Completed));
				return;
		}
		// Copy uses the platform's command modifier and runs only when something is selected.
		if (e.Key == Key.C && e.KeyModifiers == PlatformKeys.Command && SelectedRows.Count > 0)
		{
			e.Handled = true;
			await CopySelectedAsync();
			return;
		}
		// Enter and Delete act only when no modifier is held.
		if (e.KeyModifiers != KeyModifiers.None)
			return;
		switch (e.Key)
		{
			case Key.Enter:
				e.Handled = true;
				OpenSelected();
				break;
			case Key.Delete:
				e.Handled = true;
				await DeleteSelectedAsync();
				break;
		}
	}

	/// <summary>
	/// Walks up from the visual itself, so the visual is returned when it already matches; returns
	/// null when no ancestor matches.
	/// </summary>
	private static T? FindParent<T>(Visual? visual) where T : class
	{
		for (var current = visual; current is not null; current = current.GetVisualParent())
			if (current is T typed)
				return typed;
		return null;
	}

	/// <summary>
	/// Falls back to the default task folder when no list is selected; that can also be null when
	/// no task list exists.
	/// </summary>
	private async Task<FolderItem?> TargetListAsync()
		=> SelectedList ?? await Session.Items.GetDefaultFolderAsync(FolderKind.Tasks);

	private async Task NewTaskAsync()
	{
		if (_session is null)
			return;
		try
		{
			var list = await TargetListAsync();
			if (list is null)
			{
				await Dialogs.InfoAsync(Owner, L.T("Neue Aufgabe"), L.T("Es gibt noch keine Aufgabenliste. Legen Sie zuerst eine Liste an."));
				return;
			}
			var task = new TaskItem { AccountId = list.AccountId, FolderId = list.Id };
			// In the Today and Overdue views the new task is pre-dated to today.
			if (_selectedKey == TodayKey || _selectedKey == OverdueKey)
				task.DueDate = TaskRules.FloatingDate(DateTime.Today);
			// Nothing is saved here; the task is handed to the editor window as new.
			TaskWindow.ShowTask(Session, task, isNew: true, Owner);
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("Neue Aufgabe"), ex);
		}
	}

	/// <summary>
	/// Saves straight away without an editor. An empty or whitespace-only text does nothing, and
	/// the box is cleared only after a successful save, so the text survives a failure.
	/// </summary>
	private async Task QuickAddAsync()
	{
		var subject = (QuickAddBox.Text ?? string.Empty).Trim();
		if (subject.Length == 0 || _session is null)
			return;
		try
		{
			var list = await TargetListAsync();
			if (list is null)
			{
				await Dialogs.InfoAsync(Owner, L.T("Neue Aufgabe"), L.T("Es gibt noch keine Aufgabenliste. Legen Sie zuerst eine Liste an."));
				return;
			}
			var task = new TaskItem { AccountId = list.AccountId, FolderId = list.Id, Subject = subject };
			if (_selectedKey == TodayKey || _selectedKey == OverdueKey)
				task.DueDate = TaskRules.FloatingDate(DateTime.Today);
			await Session.Items.SaveTaskAsync(task);
			QuickAddBox.Text = string.Empty;
			// Uses the id of the task that was just saved.
			_pendingSelectId = task.Id;
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("Aufgabe anlegen"), ex);
		}
	}

	private void OpenSelected()
	{
		if (_session is null)
			return;
		// Opens at most ten windows. Tasks open on TaskWindow.Clone of the row's task, and mails
		// open fire-and-forget because OpenMailAsync reports its own errors.
		foreach (var entry in SelectedRows.Take(10))
		{
			if (entry.Task is not null)
				TaskWindow.ShowTask(Session, TaskWindow.Clone(entry.Task), isNew: false, Owner);
			else
				_ = OpenMailAsync(entry.Mail!);
		}
	}

	private async Task OpenMailAsync(MailItem mail)
	{
		try
		{
			// Gathers the folders of every account into one tree for the message window; the
			// factory lambda always returns that same tree.
			var accounts = await Session.Accounts.GetAllAsync();
			var folders = new List<FolderItem>();
			foreach (var account in accounts)
				folders.AddRange(await Session.Store.GetFoldersAsync(account.Id));
			var tree = new MailFolderTree(accounts, folders);
			new MessageWindow(Session, _options, () => tree, mail).Show(Owner);
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("E-Mail anzeigen"), ex);
		}
	}

	/// <summary>
	/// Refreshes the single row and the buttons afterwards.
	/// </summary>
	private async Task SetDoneAsync(TaskEntry entry, bool done)
	{
		await SetCompletedAsync(new() { entry }, done);
		entry.Refresh();
		UpdateCommands();
	}

	/// <summary>
	/// Completing sets mails to the Completed flag, while reopening leaves mail flags unchanged and
	/// only refills the list. Tasks already in the target state are skipped, and reopening resets
	/// them to NotStarted with 0 %. An exception stops the remaining saves and shows one error
	/// dialog.
	/// </summary>
	private async Task SetCompletedAsync(List<TaskEntry> rows, bool completed)
	{
		if (rows.Count == 0 || _session is null)
			return;
		try
		{
			var mails = rows.Where(r => r.Mail is not null).Select(r => r.Mail!).ToList();
			if (mails.Count > 0)
			{
				if (completed)
					await Session.Mail.SetFlagAsync(mails, FlagStatus.Completed);
				else
					FillList();
			}
			foreach (var task in rows.Where(r => r.Task is not null).Select(r => r.Task!))
			{
				if (task.IsCompleted == completed)
					continue;
				if (completed)
					task.Status = TaskState.Completed;
				else
				{
					task.Status = TaskState.NotStarted;
					task.PercentComplete = 0;
				}
				await Session.Items.SaveTaskAsync(task);
			}
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, completed ? L.T("Als erledigt markieren") : L.T("Wieder öffnen"), ex);
		}
	}

	private async Task DeleteSelectedAsync()
	{
		var rows = SelectedRows;
		if (rows.Count == 0 || _session is null)
			return;
		try
		{
			// Mails are unflagged without asking and before the confirmation, so they stay
			// unflagged even if the task deletion is cancelled.
			var mails = rows.Where(r => r.Mail is not null).Select(r => r.Mail!).ToList();
			if (mails.Count > 0)
				await Session.Mail.SetFlagAsync(mails, FlagStatus.None);
			var tasks = rows.Where(r => r.Task is not null).Select(r => r.Task!).ToList();
			if (tasks.Count > 0)
			{
				var question = tasks.Count == 1
					? L.T("Die Aufgabe „{0}“ löschen?", tasks[0].Subject)
					: L.T("Die {0} ausgewählten Aufgaben löschen?", tasks.Count);
				if (await Dialogs.ConfirmAsync(Owner, L.T("Aufgaben löschen"), question, null, null))
					foreach (var task in tasks)
					{
						// Closes any open editor window for the task before it is deleted.
						TaskWindow.CloseFor(task.Id);
						await Session.Items.DeleteTaskAsync(task);
					}
			}
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("Löschen"), ex);
		}
	}

	/// <summary>
	/// Each entry calls SetDueAsync without awaiting it, and that method reads the selection at
	/// click time. "No date" passes null to clear the due date.
	/// </summary>
	private void ShowDueMenu()
	{
		var today = DateTime.Today;
		void Add(MenuFlyout flyout, string header, DateTime? date, Symbol icon)
		{
			var item = new MenuItem
			{
				Header = header,
				Icon = new SymbolIcon { Symbol = icon, FontSize = 16 },
			};
			item.Click += (_, _) => _ = SetDueAsync(date);
			flyout.Items.Add(item);
		}
		var flyout = new MenuFlyout();
		Add(flyout, L.T("Heute"), today, Symbol.Calendar);
		Add(flyout, L.T("Morgen"), today.AddDays(1), Symbol.WeatherSunny);
		Add(flyout, L.T("Diese Woche"), EndOfThisWeek(today), Symbol.CalendarWorkWeek);
		Add(flyout, L.T("Nächste Woche"), EndOfNextWeek(today), Symbol.Calendar);
		var pick = new MenuItem
		{
			Header = L.T("An einem Tag…"),
			Icon = new SymbolIcon { Symbol = Symbol.CalendarMonth, FontSize = 16 },
		};
		pick.Click += async (_, _) =>
		{
			var date = await PickDateAsync(L.T("Fälligkeit festlegen"));
			if (date is not null)
				await SetDueAsync(date);
		};
		flyout.Items.Add(pick);
		Add(flyout, L.T("Kein Datum"), null, Symbol.Dismiss);
		flyout.ShowAt(DueButton);
	}

	private static DateTime EndOfThisWeek(DateTime today)
	{
		// ((int)DayOfWeek + 6) % 7 counts Monday as 0 and Sunday as 6. On a Wednesday (3) this
		// gives 2, so the date moves 2 days ahead to Friday. On Saturday the offset is -1, which
		// lands before today, so today is returned instead.
		var friday = today.AddDays(4 - ((int)today.DayOfWeek + 6) % 7);
		return friday < today ? today : friday;
	}

	private static DateTime EndOfNextWeek(DateTime today)
		=> today.AddDays((7 - ((int)today.DayOfWeek + 6) % 7) + 4);

	private async Task SetDueAsync(DateTime? localDate)
	{
		var rows = SelectedRows;
		if (rows.Count == 0 || _session is null)
			return;
		try
		{
			var mails = rows.Where(r => r.Mail is not null).Select(r => r.Mail!).ToList();
			if (mails.Count > 0)
			{
				// Mails get local midnight of the chosen day converted to UTC. They are also
				// flagged as Flagged even when a null date clears the due date.
				var due = localDate is { } d ? DateTime.SpecifyKind(d.Date, DateTimeKind.Local).ToUniversalTime() : (DateTime?)null;
				await Session.Mail.SetFlagAsync(mails, FlagStatus.Flagged, due);
			}
			foreach (var task in rows.Where(r => r.Task is not null).Select(r => r.Task!))
			{
				task.DueDate = localDate is { } d ? TaskRules.FloatingDate(d) : null;
				// Pulls a later start date back to the new due date.
				if (task.DueDate is not null && task.StartDate is not null && task.StartDate.Value.Date > task.DueDate.Value.Date)
					task.StartDate = task.DueDate;
				await Session.Items.SaveTaskAsync(task);
			}
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("Fälligkeit festlegen"), ex);
		}
	}

	private async Task ShowCategoryMenuAsync()
	{
		var rows = SelectedRows;
		if (rows.Count == 0)
			return;
		// Lists the categories that every selected row has, ignoring case: rows {A, B} and {a}
		// give [A].
		var current = rows.SelectMany(r => r.Categories).Distinct(StringComparer.OrdinalIgnoreCase)
			.Where(name => rows.All(r => r.Categories.Contains(name, StringComparer.OrdinalIgnoreCase))).ToList();
		var flyout = await CategoryMenu.BuildAsync(Session, current, async name =>
		{
			try
			{
				// Picking a category that all rows already have removes it from every row;
				// otherwise it is added to every row, with case variants removed first so no row
				// holds it twice. Null clears all categories.
				var add = name is not null && !current.Contains(name, StringComparer.OrdinalIgnoreCase);
				foreach (var row in rows)
				{
					var names = name is null ? new List<string>() : row.Categories.Where(c => !c.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
					if (name is not null && add)
						names.Add(name);
					if (row.Task is not null)
					{
						row.Task.Categories = names;
						await Session.Items.SaveTaskAsync(row.Task);
					}
					else if (row.Mail is not null)
						await Session.Mail.SetCategoriesAsync(row.Mail, names);
				}
			}
			catch (Exception ex)
			{
				await Dialogs.ErrorAsync(Owner, L.T("Kategorisieren"), ex);
			}
		});
		flyout.ShowAt(CategorizeButton);
	}

	private void SetUpDrag(ListBox list)
	{
		// Handlers also run for already-handled events, so presses consumed by list items are
		// still seen. Only a left-button press records a drag start.
		list.AddHandler(PointerPressedEvent, (_, e) =>
		{
			var start = e.GetCurrentPoint(list).Properties.IsLeftButtonPressed ? e : null;
			_dragStart = start;
			_dragOrigin = e.GetPosition(list);
		}, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, handledEventsToo: true);
		list.AddHandler(PointerReleasedEvent, (_, _) => _dragStart = null, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, handledEventsToo: true);
		list.AddHandler(PointerMovedEvent, async (_, e) =>
		{
			var start = _dragStart;
			if (start is null || !e.GetCurrentPoint(list).Properties.IsLeftButtonPressed)
				return;
			var delta = e.GetPosition(list) - _dragOrigin;
			// The drag starts once the pointer has moved 8 pixels or more on either axis.
			if (Math.Abs(delta.X) < 8 && Math.Abs(delta.Y) < 8)
				return;
			// Cleared before the await so further moves cannot start a second drag. Only task rows
			// are dragged, and drags that begin on a scrollbar or checkbox are dropped.
			_dragStart = null;
			_dragged = SelectedRows.Where(r => r.Task is not null).Select(r => r.Task!).ToList();
			if (_dragged.Count == 0
				|| start.Source is Visual source
				&& (source.FindAncestorOfType<ScrollBar>(true) is not null
					|| source.FindAncestorOfType<CheckBox>(true) is not null))
				return;
			var data = new DataTransfer();
			// The payload is the dragged task ids, joined by newlines under DragFormat.
			data.Add(DataTransferItem.Create(DragFormat, string.Join("\n", _dragged.Select(t => t.Id))));
			try
			{
				await DragDrop.DoDragDropAsync(start, data, DragDropEffects.Move);
			}
			catch (Exception ex)
			{
				Log.Error("Aufgaben ziehen", ex);
			}
		}, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, handledEventsToo: true);
	}

	/// <summary>Fragt nach einem Tag; vorbelegt mit der Fälligkeit der ersten gewählten Aufgabe.</summary>
	private Task<DateTime?> PickDateAsync(string title)
		=> DatePickerWindow.PickAsync(Owner, title, SelectedRows.FirstOrDefault()?.DueDate);
}
