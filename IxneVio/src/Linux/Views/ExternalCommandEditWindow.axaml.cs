/*
 * Edits an ExternalCommand in a dialog. The constructor copies the command into the controls and
 * wires the events. OK validates a temporary copy, writes the values back into the passed command
 * and closes with true, while Cancel closes with false. The program/URL radio pair changes the
 * labels, the example text and which fields are enabled. The last focused of the target and
 * argument boxes receives placeholders from the menu.
 */
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using System;
using System.IO;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Bearbeitet einen externen Befehl (Vorgänge → externe Befehle).
/// </summary>
public partial class ExternalCommandEditWindow : Avalonia.Controls.Window
{
	/// <summary>
	/// Null only after the designer constructor; OkAsync then returns without closing.
	/// </summary>
	private readonly ExternalCommand? _command;
	/// <summary>
	/// Set by the GotFocus handlers, and moved to TargetBox by UpdateKind when the URL kind
	/// disables the argument box.
	/// </summary>
	private Avalonia.Controls.TextBox? _placeholderTarget;

	/// <summary>
	/// Dieser Konstruktor dient der Avalonia-Vorschau; der Designer ruft ihn auf.
	/// </summary>
	public ExternalCommandEditWindow()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Bearbeitet den angegebenen Befehl.
	/// </summary>
	public ExternalCommandEditWindow(ExternalCommand command)
		: this()
	{
		_command = command;
		UiText.Apply(this);

		ScopeBox.ItemsSource = ExternalCommands.ScopeTexts();
		NameBox.Text = command.Name;
		EnabledCheck.IsChecked = command.Enabled;
		ProgramRadio.IsChecked = command.Kind == ExternalCommandKind.Program;
		UrlRadio.IsChecked = command.Kind == ExternalCommandKind.Url;
		TargetBox.Text = command.Target;
		ArgumentsBox.Text = command.Arguments;
		// The scope list index doubles as the enum value, so ScopeTexts must list scopes in enum
		// order; OkAsync casts back the same way.
		ScopeBox.SelectedIndex = (int)command.Scope;
		ShowButtonCheck.IsChecked = command.ShowButton;
		// Called once before the handlers are attached so labels and enabled states match the
		// loaded kind.
		UpdateKind();

		ProgramRadio.IsCheckedChanged += (_, _) => UpdateKind();
		UrlRadio.IsCheckedChanged += (_, _) => UpdateKind();
		TargetBox.GotFocus += (_, _) => _placeholderTarget = TargetBox;
		ArgumentsBox.GotFocus += (_, _) => _placeholderTarget = ArgumentsBox;

		PlaceholderButton.Click += (_, _) => ShowPlaceholderMenu();
		BrowseButton.Click += async (_, _) => await BrowseAsync();
		OkButton.Click += async (_, _) => await OkAsync();
		CancelButton.Click += (_, _) => Close(false);
		Opened += (_, _) => NameBox.Focus();
	}

	private bool IsUrl => UrlRadio.IsChecked == true;

	private static string Trimmed(Avalonia.Controls.TextBox box) => (box.Text ?? string.Empty).Trim();

	private void UpdateKind()
	{
		TargetLabel.Text = IsUrl ? L.T("Adresse:") : L.T("Programm:");
		TargetBox.PlaceholderText = IsUrl
			? "ware://showcompanies?emails={{AllRecipients}}"
			: "/usr/bin/code";
		ArgumentsLabel.IsEnabled = ArgumentsBox.IsEnabled = !IsUrl;
		BrowseButton.IsEnabled = !IsUrl;

		// Bei einer Adresse fällt die Parameterzeile weg; Platzhalter gehen dann ins Ziel.
		if (IsUrl && ReferenceEquals(_placeholderTarget, ArgumentsBox))
			_placeholderTarget = TargetBox;
	}

	private void ShowPlaceholderMenu()
	{
		var menu = new Avalonia.Controls.MenuFlyout { Placement = Avalonia.Controls.PlacementMode.BottomEdgeAlignedLeft };
		foreach ((var placeholder, var description) in ExternalCommands.Placeholders())
		{
			var item = new Avalonia.Controls.MenuItem { Header = placeholder + "   " + description };
			var text = placeholder;
			item.Click += (_, _) => Insert(text);
			menu.Items.Add(item);
		}

		menu.ShowAt(PlaceholderButton);
	}

	/// <summary>
	/// Fügt den Text am Cursor des zuletzt benutzten Feldes ein.
	/// </summary>
	private void Insert(string text)
	{
		// Before any box has had focus, placeholders go to the target for URLs and to the
		// arguments for programs.
		var box = _placeholderTarget ?? (IsUrl ? TargetBox : ArgumentsBox);
		var current = box.Text ?? string.Empty;
		// Selection ends can arrive reversed and are clamped to the text; e.g. text "abc",
		// selection 2 to 1 gives start 1, end 2, and inserting "X" yields "aXc" with caret 2.
		var start = Math.Min(box.SelectionStart, box.SelectionEnd);
		var end = Math.Max(box.SelectionStart, box.SelectionEnd);
		start = Math.Clamp(start, 0, current.Length);
		end = Math.Clamp(end, start, current.Length);

		box.Text = current[..start] + text + current[end..];
		box.CaretIndex = start + text.Length;
		box.Focus();
	}

	private async System.Threading.Tasks.Task BrowseAsync()
	{
		var options = new FilePickerOpenOptions
		{
			Title = L.T("Programm wählen"),
			AllowMultiple = false,
		};
		// Environment variables are expanded so an existing program path opens the picker in its
		// folder; otherwise the picker uses its default location.
		var current = Environment.ExpandEnvironmentVariables(Trimmed(TargetBox));
		if (current.Length > 0 && File.Exists(current))
		{
			var folder = Path.GetDirectoryName(current);
			if (folder is not null)
				options.SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(folder);
		}

		var files = await StorageProvider.OpenFilePickerAsync(options);
		// Cancelling or choosing a file without a local path leaves the target unchanged.
		var path = files.Count > 0 ? files[0].TryGetLocalPath() : null;
		if (!string.IsNullOrEmpty(path))
			TargetBox.Text = path;
	}

	private async System.Threading.Tasks.Task OkAsync()
	{
		if (_command is null)
			return;

		var target = Trimmed(TargetBox);
		var arguments = IsUrl ? string.Empty : Trimmed(ArgumentsBox);
		// Eingetippte Befehlszeile aufteilen: Datei aus, Rest als Parameter.
		if (!IsUrl && arguments.Length == 0
			&& !File.Exists(Environment.ExpandEnvironmentVariables(target)))
		{
			(target, arguments) = ExternalCommands.SplitCommandLine(target);
		}

		// Only this copy is validated, so the passed command stays untouched when validation
		// fails.
		var check = new ExternalCommand
		{
			Name = Trimmed(NameBox),
			Kind = IsUrl ? ExternalCommandKind.Url : ExternalCommandKind.Program,
			Target = target,
			Arguments = arguments,
		};
		var error = ExternalCommands.Validate(check);
		if (error is not null)
		{
			// After the message, focus goes to the name box if the name is empty, to the field
			// that takes placeholders if the error text contains "{{", otherwise to the target.
			await Dialogs.InfoAsync(this, Title ?? L.T("Externer Befehl"), error);
			(check.Name.Length == 0 ? NameBox : error.Contains("{{")
				? (IsUrl ? TargetBox : ArgumentsBox) : TargetBox).Focus();
			return;
		}

		_command.Name = check.Name;
		_command.Enabled = EnabledCheck.IsChecked == true;
		_command.Kind = check.Kind;
		// Stores the possibly split target and arguments, not the raw box text.
		_command.Target = target;
		_command.Arguments = arguments;
		// No selection (-1) falls back to scope value 0.
		_command.Scope = (ExternalCommandScope)Math.Max(0, ScopeBox.SelectedIndex);
		_command.ShowButton = ShowButtonCheck.IsChecked == true;
		// True tells the caller that the command was changed.
		Close(true);
	}
}
