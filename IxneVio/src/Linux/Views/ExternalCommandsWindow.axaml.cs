/*
 * Lets the user maintain an ordered, in-memory list of external commands and writes it to the
 * session's store only when OK is pressed, so Cancel discards every change. The list is loaded
 * once the window has opened. Each change to it rebuilds the rows through FillList, which
 * reselects an item by Id and then refreshes the buttons through UpdateButtons. Edits go through a
 * modal editor working on clones. Delete lists the rules that reference the command before asking
 * for confirmation, and import and export move commands through files.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Die Liste der externen Befehle einer Emailadresse – neu, bearbeiten, kopieren, löschen, sortieren, mitnehmen.
/// </summary>
public partial class ExternalCommandsWindow : Window
{
	/// <summary>
	/// Only builds the controls. Without a session no handlers are wired, and delete and save
	/// return early.
	/// </summary>
	public ExternalCommandsWindow()
	{
		InitializeComponent();
	}

	public ExternalCommandsWindow(ProfileSession session) : this()
	{
		_session = session;

		UiText.Apply(this);

		CommandList.SelectionChanged += (_, _) => UpdateButtons();
		CommandList.DoubleTapped += async (_, _) => await EditAsync();
		CommandList.KeyDown += async (_, e) =>
		{
			if (e.Key == Key.Delete && DeleteButton.IsEnabled)
			{
				e.Handled = true;
				await DeleteAsync();
			}
			else if (e.Key == Key.Enter && EditButton.IsEnabled)
			{
				e.Handled = true;
				await EditAsync();
			}
		};

		NewButton.Click += async (_, _) => await NewAsync();
		EditButton.Click += async (_, _) => await EditAsync();
		CopyButton.Click += async (_, _) => await CopyAsync();
		DeleteButton.Click += async (_, _) => await DeleteAsync();
		UpButton.Click += (_, _) => Move(-1);
		DownButton.Click += (_, _) => Move(1);
		ExportButton.Click += async (_, _) => await ExportAsync();
		ImportButton.Click += async (_, _) => await ImportAsync();
		OkButton.Click += async (_, _) => await SaveAsync();
		CancelButton.Click += (_, _) => Close();

		// Loading waits for Opened so the error dialog has a shown owner. After a failure OK is
		// disabled, which keeps SaveAsync from writing the empty list over the stored commands.
		Opened += async (_, _) =>
		{
			try
			{
				_commands = await ExternalCommands.LoadAsync(session.Store);
			}
			catch (Exception ex)
			{
				await Dialogs.ErrorAsync(this, L.T("Externe Befehle laden"), ex);
				OkButton.IsEnabled = false;
			}

			FillList();
		};

		// Runs before loading finishes, while the list is still empty, so only New is enabled at
		// first.
		UpdateButtons();
	}

	private readonly ProfileSession? _session;

	private List<ExternalCommand> _commands = [];

	private static readonly FilePickerFileType CommandFiles = new(L.T("Externe Befehle"))
	{
		Patterns = ["*.dccommands"]
	};

	private ExternalCommand? Selected => (CommandList.SelectedItem as ExternalCommandRow)?.Command;

	private void FillList(string? selectId = null)
	{
		var rows = _commands.Select(c => new ExternalCommandRow(c)).ToList();
		CommandList.ItemsSource = rows;

		// If the wanted Id is missing, the first row is selected, or nothing at all when the list
		// is empty (-1).
		var index = rows.FindIndex(r => r.Command.Id == selectId);
		CommandList.SelectedIndex = index >= 0 ? index : rows.Count > 0 ? 0 : -1;
		if (CommandList.SelectedItem is not null)
			CommandList.ScrollIntoView(CommandList.SelectedItem);

		UpdateButtons();
	}

	private void UpdateButtons()
	{
		var selected = Selected;
		// With three commands and the last one selected, index is 2: Up is enabled, Down is not,
		// since 2 is not below 3 - 1.
		var index = selected is null ? -1 : _commands.IndexOf(selected);

		EditButton.IsEnabled = CopyButton.IsEnabled = DeleteButton.IsEnabled = selected is not null;
		UpButton.IsEnabled = index > 0;
		DownButton.IsEnabled = index >= 0 && index < _commands.Count - 1;
		ExportButton.IsEnabled = _commands.Count > 0;
	}

	private async Task<ExternalCommand?> EditAsync(ExternalCommand command, string title)
	{
		// The editor works on a clone, so cancelling leaves the listed command untouched. Only a
		// confirmed result is returned, with its current fingerprint copied into
		// ApprovedFingerprint.
		var copy = command.Clone();
		if (await new ExternalCommandEditWindow(copy) { Title = title }.ShowDialog<bool>(this))
		{
			copy.ApprovedFingerprint = copy.Fingerprint;
			return copy;
		}

		return null;
	}

	private async Task NewAsync()
	{
		var command = await EditAsync(new ExternalCommand(), L.T("Neuer externer Befehl"));
		if (command == null)
			return;

		_commands.Add(command);
		FillList(command.Id);
	}

	private async Task EditAsync()
	{
		var selected = Selected;
		if (selected == null)
			return;

		var command = await EditAsync(selected, L.T("Externer Befehl – ") + selected.Name);
		if (command == null)
			return;

		// Writes the edited clone back at the original's position so the order is kept.
		_commands[_commands.IndexOf(selected)] = command;
		FillList(command.Id);
	}

	private async Task CopyAsync()
	{
		var selected = Selected;
		if (selected == null)
			return;

		var copy = selected.Clone();
		// The copy gets a fresh Id so FillList and the rules can tell it from the original. It is
		// inserted directly after the original.
		copy.Id = Guid.NewGuid().ToString("N");
		copy.Name = L.T("Kopie von {0}", selected.Name);
		var command = await EditAsync(copy, L.T("Neuer externer Befehl"));
		if (command == null)
			return;

		_commands.Insert(_commands.IndexOf(selected) + 1, command);
		FillList(command.Id);
	}

	private async Task DeleteAsync()
	{
		var selected = Selected;
		if (selected == null || _session == null)
			return;

		// Referencing rules are only named in the question; they are not changed here.
		var referencing = (await _session.Items.GetRulesAsync())
			.Where(r => r.RunCommandId == selected.Id).Select(r => r.Name).ToList();
		var message = referencing.Count == 0
			? L.T("Den externen Befehl „{0}“ löschen?", selected.Name)
			: L.T("Den externen Befehl „{0}“ löschen? Er wird von diesen Regeln verwendet, die ihn dann nicht mehr ausführen: {1}",
				selected.Name, string.Join(", ", referencing));
		if (!await Dialogs.ConfirmAsync(this, L.T("Externen Befehl löschen"), message))
			return;

		var index = _commands.IndexOf(selected);
		_commands.Remove(selected);
		// Selects the command that moved into the deleted slot, or the new last one. Deleting
		// index 2 of three leaves two items, and Math.Min(2, 1) = 1 selects the last.
		FillList(_commands.Count == 0 ? null : _commands[Math.Min(index, _commands.Count - 1)].Id);
	}

	private void Move(int delta)
	{
		var selected = Selected;
		if (selected == null)
			return;

		var from = _commands.IndexOf(selected);
		// Moving past either end is ignored: from 0 with delta -1 gives -1 and returns.
		var to = from + delta;
		if (to < 0 || to >= _commands.Count)
			return;

		_commands.RemoveAt(from);
		_commands.Insert(to, selected);
		FillList(selected.Id);
	}

	private async Task ExportAsync()
	{
		// The export window chooses which commands to write, starting from the current selection.
		// A null or empty result means nothing is written.
		var selection = await new ExternalCommandExportWindow(_commands, Selected).ShowDialog<List<ExternalCommand>>(this);
		if (selection == null || selection.Count == 0)
			return;

		var files = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
		{
			Title = L.T("Externe Befehle exportieren"),
			SuggestedFileName = (selection.Count == 1 ? FileNames.Sanitize(selection[0].Name, '_') : L.T("Externe Befehle")) + ".dccommands",
			DefaultExtension = ".dccommands".TrimStart('.'),
			ShowOverwritePrompt = true,
			FileTypeChoices = [CommandFiles]
		});
		if (files == null)
			return;

		try
		{
			await using var stream = await files.OpenWriteAsync();
			// Truncates an overwritten file so that shorter content leaves no old bytes behind.
			// The encoder writes UTF-8 without a byte-order mark.
			stream.SetLength(0);
			await using var writer = new StreamWriter(stream, new System.Text.UTF8Encoding(false));
			await writer.WriteAsync(ExternalCommands.Export(selection));
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(this, L.T("Externe Befehle exportieren"), ex);
		}
	}

	private async Task ImportAsync()
	{
		var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
		{
			Title = L.T("Externe Befehle importieren"),
			AllowMultiple = false,
			FileTypeFilter = [CommandFiles, new FilePickerFileType(L.T("Alle Dateien")) { Patterns = ["*"] }]
		});
		if (files.Count == 0)
			return;

		try
		{
			string json;
			await using (var stream = await files[0].OpenReadAsync())
			{
				using var reader = new StreamReader(stream);
				json = await reader.ReadToEndAsync();
			}

			var commands = ExternalCommands.Import(json);
			if (commands.Count == 0)
			{
				await Dialogs.InfoAsync(this, L.T("Externe Befehle importieren"),
					L.T("Die Datei enthält keine externen Befehle."));
				return;
			}

			// Merge adds the imported commands to _commands and returns how many it took, which
			// the message reports. The first imported command's Id is then used for the selection.
			var taken = ExternalCommands.Merge(_commands, commands);
			FillList(commands[0].Id);
			await Dialogs.InfoAsync(this, L.T("Externe Befehle importieren"),
				L.T("{0} externe Befehle übernommen. Vor dem ersten Ausführen wird jeder einmal zur Freigabe angezeigt.", taken));
		}
		catch (InvalidDataException ex)
		{
			// InvalidDataException is reported as a plain notice with its own message, not as an
			// error.
			await Dialogs.InfoAsync(this, L.T("Externe Befehle importieren"), ex.Message);
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(this, L.T("Externe Befehle importieren"), ex);
		}
	}

	private async Task SaveAsync()
	{
		if (_session == null)
			return;

		try
		{
			// If saving fails, the window stays open with the edits intact.
			await ExternalCommands.SaveAsync(_session.Store, _commands);
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(this, L.T("Externe Befehle speichern"), ex);
			return;
		}

		// Other views are notified only after a successful save.
		ExternalCommandUi.RaiseChanged();
		Close();
	}
}
