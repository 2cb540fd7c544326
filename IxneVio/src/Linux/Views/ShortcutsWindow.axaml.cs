/*
 * Edits a shortcut map in a dialog and closes with the edited map on OK or null on Cancel. The
 * list shows a heading row for each scope followed by that scope's commands. Every change (a key
 * press in the shortcut box, remove, reset one, reset all) writes to _map and then rebuilds the
 * whole list through Fill, which reselects the command by its id. When a chord is already in use,
 * the other command is cleared before the chord is assigned.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

// Die Liste zeigt Gruppenüberschriften; eingetragen wird am Befehl selbst.

public partial class ShortcutsWindow : Window
{
	/// <summary>
	/// The parameterless constructor keeps this map; the other constructor replaces it with
	/// map.Clone(), and OK returns this field.
	/// </summary>
	private readonly ShortcutMap _map = new(null);

	public ShortcutsWindow()
	{
		this.InitializeComponent();
	}

	public ShortcutsWindow(ShortcutMap map)
		: this()
	{
		UiText.Apply(this);
		this._map = map.Clone();

		this.CommandList.SelectionChanged += (_, _) => this.OnSelectionChanged();
		// Tunnel routing lets ShortcutBox_KeyDown see the key before the text box does.
		this.ShortcutBox.AddHandler(
			InputElement.KeyDownEvent, this.ShortcutBox_KeyDown, RoutingStrategies.Tunnel);
		this.RemoveButton.Click += (_, _) => this.Remove();
		this.ResetOneButton.Click += (_, _) => this.ResetOne();
		this.ResetAllButton.Click += async (_, _) => await this.ResetAllAsync();
		this.OkButton.Click += (_, _) => this.Close(this._map);
		this.CancelButton.Click += (_, _) => this.Close(null);

		// Nothing is selected yet, so UpdateEnabled disables the box and both per-command buttons.
		this.Fill(null);
		this.UpdateEnabled();
	}

	private ShortcutCommand? Selected =>
		(this.CommandList.SelectedItem as ShortcutRow)?.Command;

	// Die Überschriften stehen in ShortcutScope-Reihenfolge zwischen den Befehlen
	// ihres Bereichs.
	private void Fill(string? selectId)
	{
		var rows = new System.Collections.Generic.List<ShortcutRow>();
		ShortcutRow? toSelect = null;

		foreach (var scope in System.Enum.GetValues<ShortcutScope>())
		{
			// Heading row: it has no command, no chord text and is never marked as changed.
			rows.Add(new ShortcutRow(ShortcutCatalog.ScopeTitle(scope), null, string.Empty, false));
			foreach (var command in ShortcutCatalog.All.Where(c => c.Scope == scope))
			{
				var chord = this._map.Get(command.Id);
				var row = new ShortcutRow(
					L.T(command.Title), command, chord.ToDisplay(),
					chord != KeyChord.Parse(command.DefaultChord));
				rows.Add(row);
				if (command.Id == selectId)
					toSelect = row;
			}
		}

		this.CommandList.ItemsSource = rows;
		// Stays null when selectId is null or matches no command, which clears the selection.
		this.CommandList.SelectedItem = toSelect;
		this.ShowSelected();
	}

	private void OnSelectionChanged()
	{
		// Die Überschriften sind keine Befehle und haben keine Auswahl.
		if (this.CommandList.SelectedItem is ShortcutRow { Command: null })
		{
			// Clearing the selection raises SelectionChanged again, and that pass empties the box
			// and disables the buttons.
			this.CommandList.SelectedItem = null;
			return;
		}

		this.MessageText.Text = string.Empty;
		this.ShowSelected();
		this.UpdateEnabled();
	}

	private void ShowSelected()
	{
		var command = this.Selected;
		this.ShortcutBox.Text = command != null ? this._map.Get(command.Id).ToDisplay() : string.Empty;
	}

	private void UpdateEnabled()
	{
		var hasSelection = this.Selected != null;
		this.RemoveButton.IsEnabled = hasSelection;
		this.ResetOneButton.IsEnabled = hasSelection;
		this.ShortcutBox.IsEnabled = hasSelection;
	}

	private async void ShortcutBox_KeyDown(object? sender, KeyEventArgs e)
	{
		var command = this.Selected;
		// Tab is not handled, so focus can still leave the box.
		if (command == null || e.Key == Avalonia.Input.Key.Tab)
			return;

		// Every other key is swallowed, even when it yields no chord, so the box never takes typed
		// text.
		e.Handled = true;
		var chord = KeyChords.From(e);
		if (chord.IsEmpty)
			return;

		this.MessageText.Text = string.Empty;
		// An unusable chord shows a hint and leaves the map unchanged.
		if (!chord.IsUsable(command.Scope))
		{
			this.MessageText.Text = L.T(
				"{0} lässt sich hier nicht verwenden: Bitte Strg oder Alt dazunehmen oder eine Funktionstaste wählen.",
				chord.ToDisplay());
			return;
		}

		var other = this._map.FindConflict(command.Id, chord);
		if (other != null)
		{
			if (!await Dialogs.ConfirmAsync(
					this,
					L.T("Tastenkürzel"),
					L.T("{0} ist schon für „{1}“ ({2}) vergeben. Dort entfernen und hier verwenden?",
						chord.ToDisplay(), L.T(other.Title),
						ShortcutCatalog.ScopeTitle(other.Scope))))
				return;
			// Clearing the other command first keeps any chord on at most one command; declining
			// the dialog changes nothing.
			this._map.Set(other.Id, KeyChord.None);
		}

		this._map.Set(command.Id, chord);
		// Rebuilding refreshes the chord text and the changed flags of both affected rows.
		this.Fill(command.Id);
		this.ShortcutBox.Focus();
	}

	private void Remove()
	{
		var command = this.Selected;
		if (command == null)
			return;
		this._map.Set(command.Id, KeyChord.None);
		this.MessageText.Text = string.Empty;
		this.Fill(command.Id);
	}

	private void ResetOne()
	{
		var command = this.Selected;
		if (command == null)
			return;

		var chord = KeyChord.Parse(command.DefaultChord);
		// Unlike a key press, a reset takes the default back without asking and clears whichever
		// command holds it.
		var other = this._map.FindConflict(command.Id, chord);
		if (other != null)
			this._map.Set(other.Id, KeyChord.None);
		this._map.Set(command.Id, chord);
		this.MessageText.Text = string.Empty;
		this.Fill(command.Id);
	}

	private async System.Threading.Tasks.Task ResetAllAsync()
	{
		if (!await Dialogs.ConfirmAsync(
				this, L.T("Tastenkürzel"), L.T("Alle Tastenkürzel auf die Standardwerte zurücksetzen?")))
			return;
		this._map.ResetAll();
		this.MessageText.Text = string.Empty;
		// Selected still reads the row chosen before the rebuild, so the same command is
		// reselected.
		this.Fill(this.Selected?.Id);
	}
}
