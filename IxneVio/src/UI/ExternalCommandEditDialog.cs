/*
 * Edits an ExternalCommand in place. Load fills the scope list and the placeholder menu from
 * ExternalCommands, then, when a command was given, copies its fields into the controls. OK trims
 * the inputs and may split the target into program and arguments. It checks a probe copy with
 * ExternalCommands.Validate and writes back to the command only if that passes. The Enter events
 * record the last focused text box, and placeholder menu clicks insert into it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Dialog zum Anlegen und Bearbeiten eines externen Befehls.</summary>
public class ExternalCommandEditDialog : Form
{
	/// <summary>
	/// Null when the parameterless constructor is used. Load then stops after building the menus,
	/// and OK returns without closing.
	/// </summary>
	private readonly ExternalCommand? _command;

	/// <summary>Letzte fokussierte Eingabe (Platzhalterziel).</summary>
	private TextBox? _placeholderTarget;

	private System.ComponentModel.IContainer? components;
	private Label lblName;
	private TextBox txtName;
	private CheckBox chkEnabled;
	private Label lblKind;
	private RadioButton rbProgram;
	private RadioButton rbUrl;
	private Label lblTarget;
	private TextBox txtTarget;
	private Button btnBrowse;
	private Label lblArguments;
	private TextBox txtArguments;
	private Button btnPlaceholder;
	private Label lblScope;
	private ComboBox cboScope;
	private CheckBox chkShowButton;
	private Label lblHint;
	private Button btnOk;
	private Button btnCancel;
	private ContextMenuStrip ctxPlaceholders;
	private ToolTip toolTip;

	public ExternalCommandEditDialog()
	{
		InitializeComponent();
		Localizer.Apply(this);
		Icon = IxneVioAppContext.WindowIcon;
	}

	/// <summary>Zum Bearbeiten des übergebenen Befehls im selben Objekt.</summary>
	public ExternalCommandEditDialog(ExternalCommand command) : this()
	{
		_command = command;
	}

	private void ExternalCommandEditDialog_Load(object? sender, EventArgs e)
	{
		cboScope.Items.AddRange(ExternalCommands.ScopeTexts());
		foreach ((string token, string description) in ExternalCommands.Placeholders())
		{
			// The visible text combines token and description, while Tag holds the bare token that
			// placeholderItem_Click inserts.
			ToolStripMenuItem item = new ToolStripMenuItem(token + "   " + description)
			{
				Tag = token,
				ToolTipText = description
			};
			item.Click += placeholderItem_Click;
			ctxPlaceholders.Items.Add(item);
		}

		if (_command is null)
		{
			return;
		}

		txtName.Text = _command.Name;
		chkEnabled.Checked = _command.Enabled;
		rbProgram.Checked = _command.Kind == ExternalCommandKind.Program;
		rbUrl.Checked = _command.Kind == ExternalCommandKind.Url;
		txtTarget.Text = _command.Target;
		txtArguments.Text = _command.Arguments;
		// The combo index and the scope enum value are treated as the same number, both here and
		// when OK converts the index back.
		cboScope.SelectedIndex = (int)_command.Scope;
		chkShowButton.Checked = _command.ShowButton;
		// Called directly so the labels and enabled states match the kind even if neither radio's
		// Checked value changed.
		UpdateKind();
		ActiveControl = txtName;
	}

	private bool IsUrl => rbUrl.Checked;

	private void kind_CheckedChanged(object? sender, EventArgs e)
	{
		UpdateKind();
	}

	/// <summary>Stellt die Eingabefelder auf die gewählte Art (Programm oder Adresse) ein.</summary>
	private void UpdateKind()
	{
		lblTarget.Text = IsUrl ? L.T("A&dresse:") : L.T("Pro&gramm:");
		txtTarget.PlaceholderText = IsUrl ? "ware://showcompanies?emails={{AllRecipients}}" : "C:\\Programme\\VSCode.exe";

		lblArguments.Enabled = txtArguments.Enabled = !IsUrl;
		btnBrowse.Enabled = !IsUrl;
		// The arguments box has just been disabled, so later placeholder inserts are redirected to
		// the target box.
		if (IsUrl && _placeholderTarget == txtArguments)
		{
			_placeholderTarget = txtTarget;
		}
	}

	private void placeholderTarget_Enter(object? sender, EventArgs e)
	{
		_placeholderTarget = sender as TextBox;
	}

	/// <summary>Öffnet das Platzhalter-Menü unter dem „Platzhalter“-Knopf.</summary>
	private void btnPlaceholder_Click(object? sender, EventArgs e)
	{
		ctxPlaceholders.Show(btnPlaceholder, new Point(0, btnPlaceholder.Height));
	}

	/// <summary>Fügt den gewählten Platzhalter in das zuletzt genutzte Feld ein.</summary>
	private void placeholderItem_Click(object? sender, EventArgs e)
	{
		if (!(sender is ToolStripMenuItem { Tag: string token }))
		{
			return;
		}

		// Before any box has had focus, the target box is used for URLs and the arguments box for
		// programs.
		TextBox target = _placeholderTarget ?? (IsUrl ? txtTarget : txtArguments);
		target.Focus();
		// SelectedText replaces the current selection or inserts at the caret. Focus comes first
		// so the text box is active when the token goes in.
		target.SelectedText = token;
	}

	private void btnBrowse_Click(object? sender, EventArgs e)
	{
		using OpenFileDialog dlg = new OpenFileDialog
		{
			Title = L.T("Programm wählen"),
			Filter = L.T("Programme") + " (*.exe;*.bat;*.cmd)|*.exe;*.bat;*.cmd|" + L.T("Alle Dateien") + " (*.*)|*.*"
		};
		// Expands variables such as %ProgramFiles% so an existing file's folder can open as the
		// start directory.
		string current = Environment.ExpandEnvironmentVariables(txtTarget.Text.Trim());
		if (current.Length > 0 && File.Exists(current))
		{
			dlg.InitialDirectory = Path.GetDirectoryName(current);
		}

		if (dlg.ShowDialog(this) == DialogResult.OK)
		{
			txtTarget.Text = dlg.FileName;
		}
	}

	private void btnOk_Click(object? sender, EventArgs e)
	{
		if (_command is null)
		{
			return;
		}

		string target = txtTarget.Text.Trim();
		// In URL mode any text in the disabled arguments box is discarded.
		string arguments = IsUrl ? string.Empty : txtArguments.Text.Trim();

		// Programm eingetragen, Argumente aber im Programmfeld: Komfort – nur wenn das Feld wirklich kein Programm ist.
		if (!IsUrl && arguments.Length == 0
				   && !File.Exists(Environment.ExpandEnvironmentVariables(target)))
		{
			(target, arguments) = ExternalCommands.SplitCommandLine(target);
		}

		// Validating a separate object leaves _command untouched when the input is rejected.
		ExternalCommand probe = new ExternalCommand
		{
			Name = txtName.Text.Trim(),
			Kind = IsUrl ? ExternalCommandKind.Url : ExternalCommandKind.Program,
			Target = target,
			Arguments = arguments
		};
		string? error = ExternalCommands.Validate(probe);
		if (error is not null)
		{
			// Focus goes to the name box if the name is empty. An error containing "{{" points to
			// the arguments box for programs or the target box for URLs. Otherwise it goes to the
			// target box.
			DialogHelper.Warn(this, error,
				probe.Name.Length == 0 ? txtName : error.Contains("{{")
					? IsUrl ? txtTarget : txtArguments : txtTarget);
			return;
		}

		_command.Name = probe.Name;
		_command.Enabled = chkEnabled.Checked;
		_command.Kind = probe.Kind;
		_command.Target = target;
		_command.Arguments = arguments;
		// SelectedIndex is -1 when nothing is selected, so it is clamped to 0, the first scope.
		_command.Scope = (ExternalCommandScope)Math.Max(0, cboScope.SelectedIndex);
		_command.ShowButton = chkShowButton.Checked;
		// Setting DialogResult closes the modal dialog with OK. The Cancel button closes it
		// through its own DialogResult.
		DialogResult = DialogResult.OK;
	}

	/// <summary>
	/// The components container owns the tooltip and the placeholder context menu, so disposing it
	/// releases both.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}

		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		toolTip = new ToolTip(components);
		lblName = new Label();
		txtName = new TextBox();
		chkEnabled = new CheckBox();
		lblKind = new Label();
		rbProgram = new RadioButton();
		rbUrl = new RadioButton();
		lblTarget = new Label();
		txtTarget = new TextBox();
		btnBrowse = new Button();
		lblArguments = new Label();
		txtArguments = new TextBox();
		btnPlaceholder = new Button();
		lblScope = new Label();
		cboScope = new ComboBox();
		chkShowButton = new CheckBox();
		lblHint = new Label();
		btnOk = new Button();
		btnCancel = new Button();
		ctxPlaceholders = new ContextMenuStrip(components);
		SuspendLayout();
		// 
		// lblName
		// 
		lblName.AutoSize = true;
		lblName.Location = new Point(12, 15);
		lblName.Name = "lblName";
		lblName.Size = new Size(42, 15);
		lblName.TabIndex = 0;
		lblName.Text = "&Name:";
		// 
		// txtName
		// 
		txtName.Location = new Point(130, 12);
		txtName.Name = "txtName";
		txtName.Size = new Size(452, 23);
		txtName.TabIndex = 1;
		toolTip.SetToolTip(txtName, "Name, unter dem der Befehl in Menüs und Regeln erscheint");
		// 
		// chkEnabled
		// 
		chkEnabled.AutoSize = true;
		chkEnabled.Location = new Point(130, 41);
		chkEnabled.Name = "chkEnabled";
		chkEnabled.Size = new Size(53, 19);
		chkEnabled.TabIndex = 2;
		chkEnabled.Text = "&Aktiv";
		chkEnabled.UseVisualStyleBackColor = true;
		toolTip.SetToolTip(chkEnabled, "Ohne Haken wird der Befehl nirgends angeboten");
		// 
		// lblKind
		// 
		lblKind.AutoSize = true;
		lblKind.Location = new Point(12, 70);
		lblKind.Name = "lblKind";
		lblKind.Size = new Size(27, 15);
		lblKind.TabIndex = 3;
		lblKind.Text = "Art:";
		// 
		// rbProgram
		// 
		rbProgram.AutoSize = true;
		rbProgram.Location = new Point(130, 68);
		rbProgram.Name = "rbProgram";
		rbProgram.Size = new Size(122, 19);
		rbProgram.TabIndex = 4;
		rbProgram.TabStop = true;
		rbProgram.Text = "&Programm starten";
		rbProgram.UseVisualStyleBackColor = true;
		toolTip.SetToolTip(rbProgram, "Zur Nachricht ein Programm auf diesem Computer starten");
		rbProgram.CheckedChanged += kind_CheckedChanged;
		// 
		// rbUrl
		// 
		rbUrl.AutoSize = true;
		rbUrl.Location = new Point(300, 68);
		rbUrl.Name = "rbUrl";
		rbUrl.Size = new Size(106, 19);
		rbUrl.TabIndex = 5;
		rbUrl.TabStop = true;
		rbUrl.Text = "A&dresse öffnen";
		rbUrl.UseVisualStyleBackColor = true;
		toolTip.SetToolTip(rbUrl, "Zur Nachricht eine Webadresse im Browser öffnen");
		rbUrl.CheckedChanged += kind_CheckedChanged;
		// 
		// lblTarget
		// 
		lblTarget.AutoSize = true;
		lblTarget.Location = new Point(12, 99);
		lblTarget.Name = "lblTarget";
		lblTarget.Size = new Size(65, 15);
		lblTarget.TabIndex = 6;
		lblTarget.Text = "Pro&gramm:";
		// 
		// txtTarget
		// 
		txtTarget.Location = new Point(130, 96);
		txtTarget.Name = "txtTarget";
		txtTarget.Size = new Size(352, 23);
		txtTarget.TabIndex = 7;
		toolTip.SetToolTip(txtTarget, "Programmdatei bzw. Webadresse, Platzhalter wie {{Subject}} sind möglich");
		txtTarget.Enter += placeholderTarget_Enter;
		// 
		// btnBrowse
		// 
		btnBrowse.Location = new Point(488, 95);
		btnBrowse.Name = "btnBrowse";
		btnBrowse.Size = new Size(94, 25);
		btnBrowse.TabIndex = 8;
		btnBrowse.Text = "D&urchsuchen…";
		btnBrowse.UseVisualStyleBackColor = true;
		toolTip.SetToolTip(btnBrowse, "Programmdatei auswählen");
		btnBrowse.Click += btnBrowse_Click;
		// 
		// lblArguments
		// 
		lblArguments.AutoSize = true;
		lblArguments.Location = new Point(12, 128);
		lblArguments.Name = "lblArguments";
		lblArguments.Size = new Size(66, 15);
		lblArguments.TabIndex = 9;
		lblArguments.Text = "Pa&rameter:";
		// 
		// txtArguments
		// 
		txtArguments.Location = new Point(130, 125);
		txtArguments.Name = "txtArguments";
		txtArguments.PlaceholderText = "z. B. {{MailBody}}";
		txtArguments.Size = new Size(352, 23);
		txtArguments.TabIndex = 10;
		toolTip.SetToolTip(txtArguments, "Parameter für das Programm, Platzhalter wie {{MailBody}} sind möglich");
		txtArguments.Enter += placeholderTarget_Enter;
		// 
		// btnPlaceholder
		// 
		btnPlaceholder.Location = new Point(488, 124);
		btnPlaceholder.Name = "btnPlaceholder";
		btnPlaceholder.Size = new Size(94, 25);
		btnPlaceholder.TabIndex = 11;
		btnPlaceholder.Text = "Platz&halter ▾";
		btnPlaceholder.UseVisualStyleBackColor = true;
		toolTip.SetToolTip(btnPlaceholder, "Platzhalter für Daten der Nachricht einfügen");
		btnPlaceholder.Click += btnPlaceholder_Click;
		// 
		// lblScope
		// 
		lblScope.AutoSize = true;
		lblScope.Location = new Point(12, 158);
		lblScope.Name = "lblScope";
		lblScope.Size = new Size(50, 15);
		lblScope.TabIndex = 12;
		lblScope.Text = "Gilt &für:";
		// 
		// cboScope
		// 
		cboScope.DropDownStyle = ComboBoxStyle.DropDownList;
		cboScope.FormattingEnabled = true;
		cboScope.Location = new Point(130, 155);
		cboScope.Name = "cboScope";
		cboScope.Size = new Size(352, 23);
		cboScope.TabIndex = 13;
		toolTip.SetToolTip(cboScope, "Bei welchen Nachrichten der Befehl angeboten wird");
		// 
		// chkShowButton
		// 
		chkShowButton.AutoSize = true;
		chkShowButton.Location = new Point(130, 186);
		chkShowButton.Name = "chkShowButton";
		chkShowButton.Size = new Size(285, 19);
		chkShowButton.TabIndex = 14;
		chkShowButton.Text = "Als &Schaltfläche in der Symbolleiste anzeigen";
		chkShowButton.UseVisualStyleBackColor = true;
		toolTip.SetToolTip(chkShowButton, "Befehl als eigene Schaltfläche in der Symbolleiste anbieten");
		// 
		// lblHint
		// 
		lblHint.ForeColor = Color.FromArgb(104, 112, 114);
		lblHint.Location = new Point(12, 216);
		lblHint.Name = "lblHint";
		lblHint.Size = new Size(570, 96);
		lblHint.TabIndex = 15;
		lblHint.Text = "Platzhalter wie {{Subject}} oder {{AllRecipients}} werden beim Ausführen durch die Werte der Nachricht ersetzt. Bei Programmen kommt {{MailBody}} als Textdatei, {{EmlFile}} als ganze Nachricht; Werte mit Leerzeichen werden automatisch in Anführungszeichen gesetzt. In Adressen werden die Werte kodiert. Mehrere Adressen sind mit Strichpunkt getrennt. Beispiele: C:\\Programme\\VSCode.exe {{MailBody}} – ware://showcompanies?emails={{AllRecipients}}";
		// 
		// btnOk
		// 
		btnOk.Location = new Point(394, 322);
		btnOk.Name = "btnOk";
		btnOk.Size = new Size(88, 27);
		btnOk.TabIndex = 16;
		btnOk.Text = "OK";
		btnOk.UseVisualStyleBackColor = true;
		toolTip.SetToolTip(btnOk, "Eingaben übernehmen und Fenster schließen");
		btnOk.Click += btnOk_Click;
		// 
		// btnCancel
		// 
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(494, 322);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(88, 27);
		btnCancel.TabIndex = 17;
		btnCancel.Text = "Abbrechen";
		btnCancel.UseVisualStyleBackColor = true;
		toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");
		// 
		// ctxPlaceholders
		// 
		ctxPlaceholders.Name = "ctxPlaceholders";
		ctxPlaceholders.ShowItemToolTips = true;
		ctxPlaceholders.Size = new Size(61, 4);
		// 
		// ExternalCommandEditDialog
		// 
		AcceptButton = btnOk;
		AutoScaleDimensions = new SizeF(7F, 15F);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(594, 361);
		Controls.Add(lblName);
		Controls.Add(txtName);
		Controls.Add(chkEnabled);
		Controls.Add(lblKind);
		Controls.Add(rbProgram);
		Controls.Add(rbUrl);
		Controls.Add(lblTarget);
		Controls.Add(txtTarget);
		Controls.Add(btnBrowse);
		Controls.Add(lblArguments);
		Controls.Add(txtArguments);
		Controls.Add(btnPlaceholder);
		Controls.Add(lblScope);
		Controls.Add(cboScope);
		Controls.Add(chkShowButton);
		Controls.Add(lblHint);
		Controls.Add(btnOk);
		Controls.Add(btnCancel);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "ExternalCommandEditDialog";
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Externer Befehl";
		Load += ExternalCommandEditDialog_Load;
		ResumeLayout(false);
		PerformLayout();
	}
}
