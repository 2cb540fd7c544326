/*
 * A Windows Forms dialog that edits one mail rule for finding names to phone numbers in messages:
 * dialling prefixes, a table mapping postcodes or places to area codes, an ordered list of phone
 * sources, an account filter and message conditions. Load copies the rule's stored values into the
 * controls and into the fields _areaCodes and _sources. The source buttons and the test search
 * then work on those fields rather than on the rule. OK checks the input and only then writes
 * everything back into the rule. The _loading flag keeps change handlers from reacting while code
 * fills controls, and _test holds the cancellation source of the test run that is current.
 */
using WelnoTix.MailClient;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Windows.Forms.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;


namespace WelnoTix.MailClient.IxneVio.UI;


/// <summary>
/// Regel, die Namen zu Telefonnummern in Nachrichten sucht: Vorwahlen, Ortsvorwahlen nach PLZ/Ort,
/// Quellen in Suchreihenfolge und die üblichen Bedingungen.
/// </summary>
public class PhoneLookupRuleDialog : Form
{
  // Vorbelegung der Ortsvorwahlen nach PLZ/Ort
  private string _areaCodes = "# Postleitzahl oder Ort = Ortsvorwahl (ohne 0). Gilt für Nummern ohne Vorwahl in Quellen mit „Spalten für PLZ/Ort“.\n1010-1239 = 1\nWien = 1\n8010, 8020, 8036, 8041, 8042, 8043, 8045, 8051, 8052, 8053, 8054, 8055 = 316\nGraz = 316\n4020, 4030, 4040 = 732\nLinz = 732\n5020, 5023, 5026 = 662\nSalzburg = 662\n6020, 6080 = 512\nInnsbruck = 512\n9020 = 463\nKlagenfurt, Klagenfurt am Wörthersee = 463\n9500 = 4242\nVillach = 4242\n3100 = 2742\nSt. Pölten, Sankt Pölten = 2742\n4600 = 7242\nWels = 7242\n4400 = 7252\nSteyr = 7252\n2700 = 2622\nWiener Neustadt = 2622\n7000 = 2682\nEisenstadt = 2682\n6900 = 5574\nBregenz = 5574\n6850 = 5572\nDornbirn = 5572\n6800 = 5522\nFeldkirch = 5522\n8700 = 3842\nLeoben = 3842\n3500 = 2732\nKrems, Krems an der Donau = 2732\n2500 = 2252\nBaden = 2252\n2340 = 2236\nMödling = 2236\n3300 = 7472\nAmstetten = 7472\n6330 = 5372\nKufstein = 5372";

  /// <summary>
  /// Null when the parameterless constructor is used; Load, Add and OK then return without doing
  /// anything.
  /// </summary>
  private readonly MailRule? _rule;
  private readonly ProfileSession? _session;
  /// <summary>
  /// After Load this is the Sources list of the cloned settings. Adding, deleting, reordering and
  /// ticking change it in place, and CurrentSettings hands out this same list.
  /// </summary>
  private List<PhoneSource> _sources = [];

  /// <summary>
  /// True while code fills the list or the condition boxes, so that ItemChecked and TextChanged
  /// handlers ignore those programmatic changes.
  /// </summary>
  private bool _loading;
  /// <summary>
  /// Cancellation source of the newest test run, or null before the first test; it is replaced on
  /// each run and cancelled when the form closes.
  /// </summary>
  private CancellationTokenSource? _test;

  /// <summary>
  /// Builds and localizes the controls only; used on its own, it leaves the rule and session unset,
  /// so the dialog shows its designer defaults.
  /// </summary>
  public PhoneLookupRuleDialog()
  {
    InitializeComponent();

    Localization.WinForms.Localizer.Apply(this);
    Icon = IxneVioAppContext.WindowIcon;
  }

  /// <summary>
  /// Chains to the parameterless constructor first, so the controls already exist when the rule and
  /// session are stored.
  /// </summary>
  public PhoneLookupRuleDialog(MailRule rule, ProfileSession session) : this()
  {
    _rule = rule;
    _session = session;
  }

  /// <summary>Der in der Regel verwendete Name, wenn keiner eingegeben wird.</summary>
  public static string DefaultName => Localization.L.T("Namen zu Telefonnummern");

  /// <summary>
  /// MultiSelect is off on the list, so the first selected item is the only one; it yields null
  /// when nothing is selected or the Tag is not a source.
  /// </summary>
  private PhoneSource? SelectedSource => lvSources.SelectedItems.Count > 0 ? lvSources.SelectedItems[0].Tag as PhoneSource : null;


  #region Anzeigen und speichern

  /// <summary>
  /// Async void event handler: an exception after the await is reported by the catch below rather
  /// than lost. The form may already be closed when the account list arrives.
  /// </summary>
  private async void PhoneLookupRuleDialog_Load(object? sender, EventArgs e)
  {
    if (_rule is null || _session is null)
      return;

    DialogHelper.FitColumns(lvSources);

    var rule = _rule;
    // Working on a copy means changes made in the dialog reach the rule only when OK assigns the
    // new settings; cancelling leaves rule.PhoneLookup as it was.
    var settings = rule.PhoneLookup is null ? new() : DialogHelper.Clone(rule.PhoneLookup);

    Text = rule.Name.Length == 0
      ? Localization.L.T("Neue Regel – Namen zu Telefonnummern finden")
      : Localization.L.T("Regel – ") + rule.Name;

    txtName.Text = rule.Name;
    txtCountryCode.Text = settings.CountryCode;
    txtAreaCode.Text = settings.AreaCode;
    txtInternationalPrefix.Text = settings.InternationalPrefix;
    txtTrunkPrefix.Text = settings.TrunkPrefix;
    chkExtensions.Checked = settings.MatchExtensions;
    // The stored table replaces the built-in table the field starts with, also when the rule had
    // no settings yet and a new object was used.
    _areaCodes = settings.AreaCodes;
    _sources = settings.Sources;
    // With null as the wanted source, FillSources falls back to selecting the first source, if
    // there is one.
    FillSources(null);
    ActiveControl = txtName;

    // die restlichen Bedingungen
    _loading = true;
    try
    {
      txtFrom.Text = rule.FromContains;
      chkFrom.Checked = rule.FromContains.Length > 0;
      txtTo.Text = rule.ToContains;
      chkTo.Checked = rule.ToContains.Length > 0;
      txtSubject.Text = rule.SubjectContains;
      chkSubject.Checked = rule.SubjectContains.Length > 0;
      txtBody.Text = rule.BodyContains;
      chkBody.Checked = rule.BodyContains.Length > 0;
      chkAttachments.Checked = rule.OnlyWithAttachments;
      chkHighImportance.Checked = rule.OnlyHighImportance;

      // Local accounts are left out of the choice. The rest keep the order given by SortOrder.
      var accounts = (await _session.Accounts.GetAllAsync())
        .Where(a => a.Kind != AccountKind.Local)
        .OrderBy(a => a.SortOrder)
        .ToList();
      // The form may have been closed while the accounts were being read; adding items to disposed
      // controls would throw.
      if (IsDisposed)
        return;

      // The first entry carries an empty id, matching an AccountId of empty length, which stands
      // for all accounts.
      cboAccount.Items.Add(new ComboEntry<string>(Localization.L.T("Alle Konten"), string.Empty));
      foreach (var account in accounts)
        cboAccount.Items.Add(new ComboEntry<string>(account.DisplayName, account.Id));

      // A rule bound to an account that no longer exists keeps its id through an extra entry, so
      // saving without touching the box does not silently switch it to all accounts.
      if (rule.AccountId.Length > 0 && !accounts.Any(a => a.Id == rule.AccountId))
        cboAccount.Items.Add(new ComboEntry<string>(Localization.L.T("(entferntes Konto)"), rule.AccountId));
      // Selects the entry whose value equals the rule's AccountId; after the extra entry above,
      // such an entry exists for any non-empty id.
      DialogHelper.SelectValue(cboAccount, rule.AccountId);
    }
    catch (Exception ex)
    {
      // A failure while reading accounts is shown but does not close the dialog; the finally still
      // clears the flag.
      Program.ShowError(Localization.L.T("Regel laden"), ex);
    }
    finally
    {
      _loading = false;
    }
  }

  /// <summary>Füllt die Quellenliste neu und wählt die angegebene Quelle.</summary>
  private void FillSources(PhoneSource? select)
  {
    // Filling the list raises ItemChecked for each item; the flag stops lvSources_ItemChecked from
    // writing those programmatic states back into the sources.
    _loading = true;
    // BeginUpdate avoids redrawing the list once per added item; EndUpdate in the finally restores
    // painting even if building an item throws.
    lvSources.BeginUpdate();
    try
    {
      lvSources.Items.Clear();
      foreach (var source in _sources)
      {
        var item = new ListViewItem(PhoneLookup.SourceName(source))
        {
          Tag = source,
          Checked = source.Enabled
        };
        item.SubItems.Add(PhoneSourceReaders.KindName(source.Kind));
        item.SubItems.Add(PhoneSourceReaders.Describe(source));
        item.ToolTipText = Localization.L.T("Nummern: {0}{1}Name: {2}",
          source.NumberFields, Environment.NewLine, source.DisplayFormat);
        lvSources.Items.Add(item);
        // After an edit the caller passes the replacing copy, so the copy's new row is the one
        // selected.
        if (source == select)
          item.Selected = true;
      }

      // If the wanted source is not in the list, or none was given, the first item is selected so
      // the edit and move buttons have a target; an empty list leaves nothing selected.
      if (lvSources.SelectedItems.Count == 0 && lvSources.Items.Count > 0)
        lvSources.Items[0].Selected = true;
    }
    finally
    {
      lvSources.EndUpdate();
      _loading = false;
    }
    // Called after the flag is cleared so the button states reflect the final selection.
    UpdateButtons();
  }

  /// <summary>
  /// Derives the button states from the selected source's position in _sources, not from the list
  /// view's own index.
  /// </summary>
  private void UpdateButtons()
  {
    var source = SelectedSource;
    var index = source is null ? -1 : _sources.IndexOf(source);

    // Up is enabled only above index 0 and Down only below the last index, matching the bounds
    // MoveSelected checks; with nothing selected the index is -1 and both stay off.
    btnSourceEdit.Enabled = btnSourceDelete.Enabled = source is not null;
    btnSourceUp.Enabled = index > 0;
    btnSourceDown.Enabled = index >= 0 && index < _sources.Count - 1;
  }

  /// <summary>
  /// Runs for each keystroke in the four condition boxes; whitespace alone counts as no text, so "
  /// " unticks the box.
  /// </summary>
  private void conditionText_TextChanged(object? sender, EventArgs e)
  {
    if (_loading)
      return;

    var box = sender as TextBox;
    // One handler serves all four condition boxes; typing text ticks the matching checkbox and
    // clearing it unticks it, so a filter is active exactly when it has text.
    var check = box == txtFrom ? chkFrom : box == txtTo ? chkTo : box == txtSubject ? chkSubject : box == txtBody ? chkBody : null;
    if (check != null && box != null)
      check.Checked = box.Text.Trim().Length > 0;
  }

  #endregion


  #region Vorwahlen

  /// <summary>
  /// The table is edited in its own dialog and kept only on OK; it reaches the rule only when this
  /// dialog is confirmed with OK, through CurrentSettings.
  /// </summary>
  private void btnAreaCodes_Click(object? sender, EventArgs e)
  {
    using var dialog = new AreaCodesDialog(_areaCodes);
    if (dialog.ShowDialog(this) == DialogResult.OK)
      _areaCodes = dialog.AreaCodes;
  }

  #endregion


  #region Quellen

  /// <summary>
  /// Reads the current dialling fields without saving; Sources is the live list, not a copy, so the
  /// source and test dialogs work on the same list this dialog edits.
  /// </summary>
  private PhoneLookupSettings CurrentSettings()
  {
    // All four prefix texts are trimmed here, so validation in OK and the test search both see the
    // values without surrounding spaces.
    return new PhoneLookupSettings
    {
      CountryCode = txtCountryCode.Text.Trim(),
      AreaCode = txtAreaCode.Text.Trim(),
      InternationalPrefix = txtInternationalPrefix.Text.Trim(),
      TrunkPrefix = txtTrunkPrefix.Text.Trim(),
      MatchExtensions = chkExtensions.Checked,
      AreaCodes = _areaCodes,
      Sources = _sources
    };
  }

  private void lvSources_SelectedIndexChanged(object? sender, EventArgs e)
  {
    UpdateButtons();
  }

  /// <summary>
  /// Double-click opens the editor only when a source is selected, the same condition that enables
  /// the edit button.
  /// </summary>
  private void lvSources_DoubleClick(object? sender, EventArgs e)
  {
    if (btnSourceEdit.Enabled)
      btnSourceEdit_Click(sender, e);
  }

  /// <summary>
  /// Ticking writes Enabled straight into the source object, so a following test run and OK both
  /// see the new state without a refresh.
  /// </summary>
  private void lvSources_ItemChecked(object? sender, ItemCheckedEventArgs e)
  {
    if (_loading)
      return;

    if (e.Item.Tag is PhoneSource source)
      source.Enabled = e.Item.Checked;
  }

  /// <summary>
  /// The source dialog receives the current, unsaved prefixes so it works with what is typed now,
  /// not with the stored rule.
  /// </summary>
  private void btnSourceAdd_Click(object? sender, EventArgs e)
  {
    if (_session is null)
      return;

    var source = new PhoneSource();
    using var dialog = new PhoneSourceDialog(source, _session, CurrentSettings());
    if (dialog.ShowDialog(this) != DialogResult.OK)
      return;

    // A new source goes to the end of the search order, so it is searched last until moved.
    _sources.Add(source);
    FillSources(source);
  }

  private void btnSourceEdit_Click(object? sender, EventArgs e)
  {
    var source = SelectedSource;
    if (_session is null || source is null)
      return;

    // The source dialog edits a copy, so cancelling it leaves the listed source untouched; on OK
    // the copy replaces the original at the same index, keeping the search order.
    var copy = DialogHelper.Clone(source);
    using var dialog = new PhoneSourceDialog(copy, _session, CurrentSettings());
    if (dialog.ShowDialog(this) != DialogResult.OK)
      return;

    // Looked up again after the modal dialog closes; the copy takes the original's slot, so the
    // source keeps its place in the search order.
    _sources[_sources.IndexOf(source)] = copy;
    FillSources(copy);
  }

  private void btnSourceDelete_Click(object? sender, EventArgs e)
  {
    var source = SelectedSource;
    if (source is null)
      return;
    if (!DialogHelper.Confirm(this, Localization.L.T("Quelle „{0}“ entfernen?", PhoneLookup.SourceName(source)), Text))
      return;

    // Example with three sources: removing index 1 leaves two and selects Min(1, 1) = index 1;
    // removing index 2 selects Min(2, 1) = index 1, the new last one.
    var index = _sources.IndexOf(source);
    _sources.Remove(source);
    // The selection moves to the item now at the removed position, or to the new last one; after
    // removing the only source the index is -1 and ElementAtOrDefault yields null.
    FillSources(_sources.ElementAtOrDefault(Math.Min(index, _sources.Count - 1)));
  }

  /// <summary>Verschiebt die gewählte Quelle um eine Position in der Suchreihenfolge.</summary>
  private void MoveSelected(int direction)
  {
    var source = SelectedSource;
    if (source is null)
      return;

    var index = _sources.IndexOf(source);
    // Direction is -1 for up and +1 for down, so target is the neighbour the source swaps places
    // with.
    var target = index + direction;
    // Guards against a stale selection not in the list and against moving past either end; for
    // three sources, Down on index 2 gives target 3 and nothing moves.
    if (index < 0 || target < 0 || target >= _sources.Count)
      return;

    (_sources[index], _sources[target]) = (_sources[target], _sources[index]);
    // The moved source object stays selected at its new position, so repeated clicks keep moving
    // the same source.
    FillSources(source);
  }

  private void btnSourceUp_Click(object? sender, EventArgs e)
  {
    MoveSelected(-1);
  }

  private void btnSourceDown_Click(object? sender, EventArgs e)
  {
    MoveSelected(+1);
  }

  #endregion


  #region Testen

  /// <summary>
  /// Lets Enter in the test box start a search. This calls the click handler directly, so it works
  /// even while the button is disabled, and a second run then cancels the first.
  /// </summary>
  private void txtTest_KeyDown(object? sender, KeyEventArgs e)
  {
    if (e.KeyCode != Keys.Enter)
      return;

    // Suppressing the key stops the default beep of a single-line box and lets Enter start the
    // search instead of reaching the form.
    e.SuppressKeyPress = true;
    btnTest_Click(sender, e);
  }

  /// <summary>
  /// Async void click handler; every exception other than cancellation is turned into text in the
  /// result box.
  /// </summary>
  private async void btnTest_Click(object? sender, EventArgs e)
  {
    if (_session is null)
      return;

    // Starting a new test cancels any run still in flight; only the newest token source is kept in
    // _test, so an older run that finishes late sees its own token cancelled and writes no result.
    _test?.Cancel();
    var cts = _test = new CancellationTokenSource();

    // mit den aktuell eingetragenen Werten testen – ohne die Regel zu speichern
    var settings = CurrentSettings();
    // The probe text is read before the await, so later typing does not change what this run
    // searches for.
    var probe = txtTest.Text;
    // A throwaway rule built from the unsaved values; it is never stored, and the real rule stays
    // untouched.
    var rule = new MailRule { Name = txtName.Text, Kind = RuleKind.PhoneLookup, PhoneLookup = settings };

    btnTest.Enabled = false;
    UseWaitCursor = true;
    txtTestResult.Text = Localization.L.T("Quellen werden gelesen…");
    try
    {
      // Reads the enabled sources into a directory; the token lets a newer test or closing the
      // form stop it.
      var directory = await PhoneLookup.BuildAsync(_session, rule, cts.Token);
      // The await can outlast the form or be overtaken by a newer test; checking both before
      // touching controls keeps a stale or closed dialog from being written to.
      if (IsDisposed || cts.IsCancellationRequested)
        return;

      var report = new StringBuilder();
      foreach (var line in directory.Report)
        report.AppendLine(line);
      // An empty report gets a fixed note, and a blank line always separates the source report
      // from the number results.
      if (directory.Report.Count == 0)
        report.AppendLine(Localization.L.T("Es ist keine Quelle eingeschaltet."));
      report.AppendLine();

      // Extracts the numbers found in the probe text; text without digits or an empty box gives
      // none and a hint instead.
      var numbers = PhoneNumbers.Find(probe);
      if (numbers.Count == 0)
        report.AppendLine(probe.Trim().Length == 0
          ? Localization.L.T("Oben einen Text oder eine Nummer eingeben, um die Suche zu testen.")
          : Localization.L.T("Im Text wurde keine Telefonnummer erkannt."));

      foreach (var raw in numbers)
      {
        var hit = directory.Find(raw);
        // A raw match that cannot be normalised with the current dialling settings is shown as
        // invalid, and its lookup result is then left blank rather than reported as not found.
        var normalized = PhoneNumbers.Normalize(raw, directory.Dialing);
        // Each line reads raw text, arrow, the normalized display form or a note that the number
        // is not valid, then a colon before the lookup outcome.
        report.Append(raw).Append(" → ").Append(normalized is null ? Localization.L.T("keine gültige Nummer") : PhoneNumbers.Display(normalized)).Append(": ");
        // A hit prints its name, the extension in parentheses when it has one, then " · " and the
        // source it came from.
        if (hit is null)
          report.AppendLine(normalized is null ? string.Empty : Localization.L.T("nicht gefunden"));
        else
          report.AppendLine(hit.Name + (hit.Extension.Length > 0 ? " (Durchwahl " + hit.Extension + ")" : string.Empty) + " · " + hit.Source);
      }

      // TrimEnd drops the line break left by the last AppendLine.
      txtTestResult.Text = report.ToString().TrimEnd();
    }
    catch (OperationCanceledException)
    {
    }
    catch (Exception ex)
    {
      // Other errors show only their message text, and only while the form still exists.
      if (!IsDisposed)
        txtTestResult.Text = ex.Message;
    }
    finally
    {
      // Only the run whose token source is still current re-enables the button and clears the wait
      // cursor; an older, superseded run must not do this while a newer one is still reading
      // sources.
      if (!IsDisposed && ReferenceEquals(_test, cts))
      {
        btnTest.Enabled = true;
        UseWaitCursor = false;
      }
    }
  }

  /// <summary>
  /// Cancelling before the base call means a test that finishes after the form closed finds its
  /// token cancelled.
  /// </summary>
  protected override void OnFormClosed(FormClosedEventArgs e)
  {
    // Cancels a running test so its continuation finds a cancelled token and skips updating the
    // closed form.
    _test?.Cancel();
    base.OnFormClosed(e);
  }

  #endregion


  /// <summary>
  /// Checks the input in a fixed order and returns at the first problem, leaving the dialog open
  /// with the warning pointing at the control involved. Nothing is written to the rule before all
  /// checks pass.
  /// </summary>
  private void btnOk_Click(object? sender, EventArgs e)
  {
    if (_rule is null)
      return;

    var settings = CurrentSettings();
    // The country code must hold at least one digit; the other prefixes may stay empty but, like
    // it, may contain only ASCII digits and '+'.
    if (PhoneNumbers.Digits(settings.CountryCode).Length == 0)
    {
      // A value such as "+" alone has no digits and is rejected here; an empty box is rejected
      // too.
      DialogHelper.Warn(this, Localization.L.T("Bitte die eigene Landesvorwahl angeben (z. B. 43 für Österreich, 49 für Deutschland)."), txtCountryCode);
      return;
    }
    // Example: an area code of "1a" fails on the letter and focuses the area code box; "+43"
    // passes, since '+' is allowed.
    foreach (var (box, value) in new[] { (txtCountryCode, settings.CountryCode), (txtAreaCode, settings.AreaCode), (txtInternationalPrefix, settings.InternationalPrefix), (txtTrunkPrefix, settings.TrunkPrefix) })
      if (value.Any(c => !(char.IsAsciiDigit(c) || c == '+')))
      {
        DialogHelper.Warn(this, Localization.L.T("Vorwahlen dürfen nur Ziffern enthalten."), box);
        return;
      }

    // At least one source must be listed; whether it is ticked does not count here.
    if (_sources.Count == 0)
    {
      DialogHelper.Warn(this, Localization.L.T("Bitte mindestens eine Quelle hinzufügen."), btnSourceAdd);
      return;
    }

    foreach (var (check, box) in new[] { (chkFrom, txtFrom), (chkTo, txtTo), (chkSubject, txtSubject), (chkBody, txtBody) })
      if (check.Checked && box.Text.Trim().Length == 0)
      {
        // The checkbox caption is reused in the message without its mnemonic ampersand and
        // trailing colon, so "&Absender enthält:" becomes "Absender enthält".
        DialogHelper.Warn(this, Localization.L.T("Bitte einen Text für „{0}“ eingeben.", check.Text.Replace("&", string.Empty).TrimEnd(':')), box);
        return;
      }

    var rule = _rule;
    rule.Kind = RuleKind.PhoneLookup;
    rule.PhoneLookup = settings;
    // No selected entry stores an empty id, the same value that stands for all accounts.
    rule.AccountId = DialogHelper.SelectedValue<string>(cboAccount) ?? string.Empty;
    // An unchecked condition is stored as an empty string, which is what makes it inactive when
    // the rule is loaded again.
    rule.FromContains = chkFrom.Checked ? txtFrom.Text.Trim() : string.Empty;
    rule.ToContains = chkTo.Checked ? txtTo.Text.Trim() : string.Empty;
    rule.SubjectContains = chkSubject.Checked ? txtSubject.Text.Trim() : string.Empty;
    rule.BodyContains = chkBody.Checked ? txtBody.Text.Trim() : string.Empty;
    rule.OnlyWithAttachments = chkAttachments.Checked;
    rule.OnlyHighImportance = chkHighImportance.Checked;
    var name = txtName.Text.Trim();
    // An empty name falls back to DefaultName, so a saved rule never has an empty name and is
    // never shown as a new rule when reopened.
    rule.Name = name.Length > 0 ? name : DefaultName;
    // Marks the rule as changed, using UTC time.
    rule.ModifiedUtc = DateTime.UtcNow;

    // Setting DialogResult on a modal form closes it with OK, so the caller sees the rule as
    // accepted.
    DialogResult = DialogResult.OK;
  }


  #region Windows Form Designer generated code

  /// <summary>
  /// Owns components created with a container, here the tooltip, so Dispose can release them.
  /// </summary>
  private IContainer? components = null;

  /// <summary>
  /// Disposes the container's components before the base class disposes the controls.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null)
      components.Dispose();
    base.Dispose(disposing);
  }

  /// <summary>
  /// Creates and places all controls and attaches every event handler, including Load. Layout is
  /// suspended on the groups and the form while properties are set, then resumed once at the end.
  /// </summary>
  private void InitializeComponent()
  {
    components = new Container();
    toolTip = new ToolTip(components);
    lblName = new Label();
    txtName = new TextBox();
    lblAccount = new Label();
    cboAccount = new ComboBox();
    grpConditions = new GroupBox();
    chkFrom = new CheckBox();
    txtFrom = new TextBox();
    chkTo = new CheckBox();
    txtTo = new TextBox();
    chkSubject = new CheckBox();
    txtSubject = new TextBox();
    chkBody = new CheckBox();
    txtBody = new TextBox();
    chkAttachments = new CheckBox();
    chkHighImportance = new CheckBox();
    grpDialing = new GroupBox();
    lblCountryCode = new Label();
    txtCountryCode = new TextBox();
    lblAreaCode = new Label();
    txtAreaCode = new TextBox();
    lblInternationalPrefix = new Label();
    txtInternationalPrefix = new TextBox();
    lblTrunkPrefix = new Label();
    txtTrunkPrefix = new TextBox();
    chkExtensions = new CheckBox();
    btnAreaCodes = new Button();
    grpSources = new GroupBox();
    lvSources = new ListView();
    colSourceName = new ColumnHeader();
    colSourceKind = new ColumnHeader();
    colSourceDetails = new ColumnHeader();
    btnSourceAdd = new Button();
    btnSourceEdit = new Button();
    btnSourceDelete = new Button();
    btnSourceUp = new Button();
    btnSourceDown = new Button();
    grpTest = new GroupBox();
    lblTest = new Label();
    txtTest = new TextBox();
    btnTest = new Button();
    txtTestResult = new TextBox();
    btnOk = new Button();
    btnCancel = new Button();
    grpConditions.SuspendLayout();
    grpDialing.SuspendLayout();
    grpSources.SuspendLayout();
    grpTest.SuspendLayout();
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
    txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    txtName.Location = new Point(130, 12);
    txtName.Name = "txtName";
    txtName.PlaceholderText = "Namen zu Telefonnummern";
    txtName.Size = new Size(510, 23);
    txtName.TabIndex = 1;
    toolTip.SetToolTip(txtName, "Name, unter dem die Regel in der Liste steht");
    //
    // lblAccount
    //
    lblAccount.AutoSize = true;
    lblAccount.Location = new Point(12, 44);
    lblAccount.Name = "lblAccount";
    lblAccount.Size = new Size(71, 15);
    lblAccount.TabIndex = 2;
    lblAccount.Text = "Nur für &Konto:";
    //
    // cboAccount
    //
    cboAccount.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    cboAccount.DropDownStyle = ComboBoxStyle.DropDownList;
    cboAccount.Location = new Point(130, 41);
    cboAccount.Name = "cboAccount";
    cboAccount.Size = new Size(510, 23);
    cboAccount.TabIndex = 3;
    toolTip.SetToolTip(cboAccount, "Konto, für dessen Nachrichten die Regel gilt");
    //
    // grpConditions
    //
    grpConditions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    grpConditions.Controls.Add(chkFrom);
    grpConditions.Controls.Add(txtFrom);
    grpConditions.Controls.Add(chkTo);
    grpConditions.Controls.Add(txtTo);
    grpConditions.Controls.Add(chkSubject);
    grpConditions.Controls.Add(txtSubject);
    grpConditions.Controls.Add(chkBody);
    grpConditions.Controls.Add(txtBody);
    grpConditions.Controls.Add(chkAttachments);
    grpConditions.Controls.Add(chkHighImportance);
    grpConditions.Location = new Point(12, 74);
    grpConditions.Name = "grpConditions";
    grpConditions.Size = new Size(628, 114);
    grpConditions.TabIndex = 4;
    grpConditions.TabStop = false;
    grpConditions.Text = "Bedingungen – nur Nachrichten, auf die alle ausgewählten zutreffen (keine = alle)";
    //
    // chkFrom
    //
    chkFrom.AutoSize = true;
    chkFrom.Location = new Point(12, 26);
    chkFrom.Name = "chkFrom";
    chkFrom.Size = new Size(120, 19);
    chkFrom.TabIndex = 0;
    chkFrom.Text = "&Absender enthält:";
    chkFrom.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(chkFrom, "Nur Nachrichten, deren Absender diesen Text enthält");
    //
    // txtFrom
    //
    txtFrom.Anchor = AnchorStyles.Top | AnchorStyles.Left;
    txtFrom.Location = new Point(140, 24);
    txtFrom.Name = "txtFrom";
    txtFrom.Size = new Size(168, 23);
    txtFrom.TabIndex = 1;
    txtFrom.TextChanged += conditionText_TextChanged;
    toolTip.SetToolTip(txtFrom, "Text im Absender, mehrere mit Strichpunkt trennen");
    //
    // chkTo
    //
    chkTo.AutoSize = true;
    chkTo.Location = new Point(320, 26);
    chkTo.Name = "chkTo";
    chkTo.Size = new Size(120, 19);
    chkTo.TabIndex = 2;
    chkTo.Text = "An/&Cc enthält:";
    chkTo.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(chkTo, "Nur Nachrichten, deren Empfänger diesen Text enthalten");
    //
    // txtTo
    //
    txtTo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    txtTo.Location = new Point(448, 24);
    txtTo.Name = "txtTo";
    txtTo.Size = new Size(168, 23);
    txtTo.TabIndex = 3;
    txtTo.TextChanged += conditionText_TextChanged;
    toolTip.SetToolTip(txtTo, "Empfänger oder Alias-Adresse, an die zugestellt wurde – mehrere mit Strichpunkt trennen");
    //
    // chkSubject
    //
    chkSubject.AutoSize = true;
    chkSubject.Location = new Point(12, 55);
    chkSubject.Name = "chkSubject";
    chkSubject.Size = new Size(120, 19);
    chkSubject.TabIndex = 4;
    chkSubject.Text = "Betre&ff enthält:";
    chkSubject.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(chkSubject, "Nur Nachrichten, deren Betreff diesen Text enthält");
    //
    // txtSubject
    //
    txtSubject.Anchor = AnchorStyles.Top | AnchorStyles.Left;
    txtSubject.Location = new Point(140, 53);
    txtSubject.Name = "txtSubject";
    txtSubject.Size = new Size(168, 23);
    txtSubject.TabIndex = 5;
    txtSubject.TextChanged += conditionText_TextChanged;
    toolTip.SetToolTip(txtSubject, "Text im Betreff, mehrere mit Strichpunkt trennen");
    //
    // chkBody
    //
    chkBody.AutoSize = true;
    chkBody.Location = new Point(320, 55);
    chkBody.Name = "chkBody";
    chkBody.Size = new Size(120, 19);
    chkBody.TabIndex = 6;
    chkBody.Text = "Te&xt enthält:";
    chkBody.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(chkBody, "Nur Nachrichten, deren Text diesen Begriff enthält");
    //
    // txtBody
    //
    txtBody.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    txtBody.Location = new Point(448, 53);
    txtBody.Name = "txtBody";
    txtBody.Size = new Size(168, 23);
    txtBody.TabIndex = 7;
    txtBody.TextChanged += conditionText_TextChanged;
    toolTip.SetToolTip(txtBody, "Text im Nachrichtentext, mehrere mit Strichpunkt trennen");
    //
    // chkAttachments
    //
    chkAttachments.AutoSize = true;
    chkAttachments.Location = new Point(12, 86);
    chkAttachments.Name = "chkAttachments";
    chkAttachments.Size = new Size(190, 19);
    chkAttachments.TabIndex = 8;
    chkAttachments.Text = "Nur Nachrichten mit Anla&gen";
    chkAttachments.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(chkAttachments, "Nur Nachrichten berücksichtigen, die Anlagen haben");
    //
    // chkHighImportance
    //
    chkHighImportance.AutoSize = true;
    chkHighImportance.Location = new Point(320, 86);
    chkHighImportance.Name = "chkHighImportance";
    chkHighImportance.Size = new Size(170, 19);
    chkHighImportance.TabIndex = 9;
    chkHighImportance.Text = "Nur mit hoher &Wichtigkeit";
    chkHighImportance.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(chkHighImportance, "Nur Nachrichten mit hoher Wichtigkeit berücksichtigen");
    //
    // grpDialing
    //
    grpDialing.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    grpDialing.Controls.Add(lblCountryCode);
    grpDialing.Controls.Add(txtCountryCode);
    grpDialing.Controls.Add(lblAreaCode);
    grpDialing.Controls.Add(txtAreaCode);
    grpDialing.Controls.Add(lblInternationalPrefix);
    grpDialing.Controls.Add(txtInternationalPrefix);
    grpDialing.Controls.Add(lblTrunkPrefix);
    grpDialing.Controls.Add(txtTrunkPrefix);
    grpDialing.Controls.Add(chkExtensions);
    grpDialing.Controls.Add(btnAreaCodes);
    grpDialing.Location = new Point(12, 194);
    grpDialing.Name = "grpDialing";
    grpDialing.Size = new Size(628, 146);
    grpDialing.TabIndex = 5;
    grpDialing.TabStop = false;
    grpDialing.Text = "Vorwahlen (für Nummern ohne Landes- bzw. Ortsvorwahl)";
    //
    // lblCountryCode
    //
    lblCountryCode.AutoSize = true;
    lblCountryCode.Location = new Point(12, 26);
    lblCountryCode.Name = "lblCountryCode";
    lblCountryCode.Size = new Size(88, 15);
    lblCountryCode.TabIndex = 0;
    lblCountryCode.Text = "&Landesvorwahl:";
    //
    // txtCountryCode
    //
    txtCountryCode.Location = new Point(190, 23);
    txtCountryCode.Name = "txtCountryCode";
    txtCountryCode.PlaceholderText = "43";
    txtCountryCode.Size = new Size(70, 23);
    txtCountryCode.TabIndex = 1;
    toolTip.SetToolTip(txtCountryCode, "Eigene Landesvorwahl ohne Präfix, z. B. 43");
    //
    // lblAreaCode
    //
    lblAreaCode.AutoSize = true;
    lblAreaCode.Location = new Point(300, 26);
    lblAreaCode.Name = "lblAreaCode";
    lblAreaCode.Size = new Size(74, 15);
    lblAreaCode.TabIndex = 2;
    lblAreaCode.Text = "&Ortsvorwahl:";
    //
    // txtAreaCode
    //
    txtAreaCode.Location = new Point(480, 23);
    txtAreaCode.Name = "txtAreaCode";
    txtAreaCode.PlaceholderText = "z. B. 1";
    txtAreaCode.Size = new Size(70, 23);
    txtAreaCode.TabIndex = 3;
    toolTip.SetToolTip(txtAreaCode, "Eigene Ortsvorwahl ohne führende 0, für Nummern ohne Vorwahl");
    //
    // lblInternationalPrefix
    //
    lblInternationalPrefix.AutoSize = true;
    lblInternationalPrefix.Location = new Point(12, 55);
    lblInternationalPrefix.Name = "lblInternationalPrefix";
    lblInternationalPrefix.Size = new Size(123, 15);
    lblInternationalPrefix.TabIndex = 4;
    lblInternationalPrefix.Text = "&Präfix international:";
    //
    // txtInternationalPrefix
    //
    txtInternationalPrefix.Location = new Point(190, 52);
    txtInternationalPrefix.Name = "txtInternationalPrefix";
    txtInternationalPrefix.PlaceholderText = "00";
    txtInternationalPrefix.Size = new Size(70, 23);
    txtInternationalPrefix.TabIndex = 5;
    toolTip.SetToolTip(txtInternationalPrefix, "Präfix für Auslandsgespräche, z. B. 00");
    //
    // lblTrunkPrefix
    //
    lblTrunkPrefix.AutoSize = true;
    lblTrunkPrefix.Location = new Point(300, 55);
    lblTrunkPrefix.Name = "lblTrunkPrefix";
    lblTrunkPrefix.Size = new Size(164, 15);
    lblTrunkPrefix.TabIndex = 6;
    lblTrunkPrefix.Text = "&Verkehrsausscheidungsziffer:";
    //
    // txtTrunkPrefix
    //
    txtTrunkPrefix.Location = new Point(480, 52);
    txtTrunkPrefix.Name = "txtTrunkPrefix";
    txtTrunkPrefix.PlaceholderText = "0";
    txtTrunkPrefix.Size = new Size(70, 23);
    txtTrunkPrefix.TabIndex = 7;
    toolTip.SetToolTip(txtTrunkPrefix, "Ziffer vor der Ortsvorwahl, z. B. 0");
    //
    // chkExtensions
    //
    chkExtensions.AutoSize = true;
    chkExtensions.Location = new Point(15, 84);
    chkExtensions.Name = "chkExtensions";
    chkExtensions.Size = new Size(420, 19);
    chkExtensions.TabIndex = 8;
    chkExtensions.Text = "&Durchwahlen der Stammnummer zuordnen (…-12 findet den Eintrag der Zentrale)";
    chkExtensions.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(chkExtensions, "Nummern mit Durchwahl dem Eintrag der Stammnummer zuordnen");
    //
    // btnAreaCodes
    //
    btnAreaCodes.Location = new Point(12, 110);
    btnAreaCodes.Name = "btnAreaCodes";
    btnAreaCodes.Size = new Size(230, 27);
    btnAreaCodes.TabIndex = 9;
    btnAreaCodes.Text = "Ortsvorwahlen nach PLZ/O&rt…";
    btnAreaCodes.UseVisualStyleBackColor = true;
    btnAreaCodes.Click += btnAreaCodes_Click;
    toolTip.SetToolTip(btnAreaCodes, "Ortsvorwahlen festlegen, die aus PLZ oder Ort ermittelt werden");
    //
    // grpSources
    //
    grpSources.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    grpSources.Controls.Add(lvSources);
    grpSources.Controls.Add(btnSourceAdd);
    grpSources.Controls.Add(btnSourceEdit);
    grpSources.Controls.Add(btnSourceDelete);
    grpSources.Controls.Add(btnSourceUp);
    grpSources.Controls.Add(btnSourceDown);
    grpSources.Location = new Point(12, 346);
    grpSources.Name = "grpSources";
    grpSources.Size = new Size(628, 222);
    grpSources.TabIndex = 6;
    grpSources.TabStop = false;
    grpSources.Text = "Quellen (werden in dieser Reihenfolge durchsucht)";
    //
    // lvSources
    //
    lvSources.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    lvSources.CheckBoxes = true;
    lvSources.Columns.AddRange(new ColumnHeader[] { colSourceName, colSourceKind, colSourceDetails });
    lvSources.FullRowSelect = true;
    lvSources.HideSelection = false;
    lvSources.Location = new Point(12, 24);
    lvSources.MultiSelect = false;
    lvSources.Name = "lvSources";
    lvSources.ShowItemToolTips = true;
    lvSources.Size = new Size(500, 186);
    lvSources.TabIndex = 0;
    lvSources.UseCompatibleStateImageBehavior = false;
    lvSources.View = View.Details;
    lvSources.ItemChecked += lvSources_ItemChecked;
    lvSources.SelectedIndexChanged += lvSources_SelectedIndexChanged;
    lvSources.DoubleClick += lvSources_DoubleClick;
    toolTip.SetToolTip(lvSources, "Quellen, in denen nach den Nummern gesucht wird – angehakte sind aktiv");
    //
    // colSourceName
    //
    colSourceName.Name = "colSourceName";
    colSourceName.Text = "Quelle";
    colSourceName.Width = 150;
    //
    // colSourceKind
    //
    colSourceKind.Name = "colSourceKind";
    colSourceKind.Text = "Art";
    colSourceKind.Width = 90;
    //
    // colSourceDetails
    //
    colSourceDetails.Name = "colSourceDetails";
    colSourceDetails.Text = "Ort";
    colSourceDetails.Width = 240;
    //
    // btnSourceAdd
    //
    btnSourceAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    btnSourceAdd.Location = new Point(522, 24);
    btnSourceAdd.Name = "btnSourceAdd";
    btnSourceAdd.Size = new Size(94, 27);
    btnSourceAdd.TabIndex = 1;
    btnSourceAdd.Text = "&Hinzufügen…";
    btnSourceAdd.UseVisualStyleBackColor = true;
    btnSourceAdd.Click += btnSourceAdd_Click;
    toolTip.SetToolTip(btnSourceAdd, "Neue Quelle hinzufügen");
    //
    // btnSourceEdit
    //
    btnSourceEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    btnSourceEdit.Location = new Point(522, 57);
    btnSourceEdit.Name = "btnSourceEdit";
    btnSourceEdit.Size = new Size(94, 27);
    btnSourceEdit.TabIndex = 2;
    btnSourceEdit.Text = "Ä&ndern…";
    btnSourceEdit.UseVisualStyleBackColor = true;
    btnSourceEdit.Click += btnSourceEdit_Click;
    toolTip.SetToolTip(btnSourceEdit, "Gewählte Quelle bearbeiten");
    //
    // btnSourceDelete
    //
    btnSourceDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    btnSourceDelete.Location = new Point(522, 90);
    btnSourceDelete.Name = "btnSourceDelete";
    btnSourceDelete.Size = new Size(94, 27);
    btnSourceDelete.TabIndex = 3;
    btnSourceDelete.Text = "&Entfernen";
    btnSourceDelete.UseVisualStyleBackColor = true;
    btnSourceDelete.Click += btnSourceDelete_Click;
    toolTip.SetToolTip(btnSourceDelete, "Gewählte Quelle entfernen");
    //
    // btnSourceUp
    //
    btnSourceUp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    btnSourceUp.Location = new Point(522, 131);
    btnSourceUp.Name = "btnSourceUp";
    btnSourceUp.Size = new Size(94, 27);
    btnSourceUp.TabIndex = 4;
    btnSourceUp.Text = "Nach o&ben";
    btnSourceUp.UseVisualStyleBackColor = true;
    btnSourceUp.Click += btnSourceUp_Click;
    toolTip.SetToolTip(btnSourceUp, "Gewählte Quelle früher durchsuchen");
    //
    // btnSourceDown
    //
    btnSourceDown.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    btnSourceDown.Location = new Point(522, 164);
    btnSourceDown.Name = "btnSourceDown";
    btnSourceDown.Size = new Size(94, 27);
    btnSourceDown.TabIndex = 5;
    btnSourceDown.Text = "Nach &unten";
    btnSourceDown.UseVisualStyleBackColor = true;
    btnSourceDown.Click += btnSourceDown_Click;
    toolTip.SetToolTip(btnSourceDown, "Gewählte Quelle später durchsuchen");
    //
    // grpTest
    //
    grpTest.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    grpTest.Controls.Add(lblTest);
    grpTest.Controls.Add(txtTest);
    grpTest.Controls.Add(btnTest);
    grpTest.Controls.Add(txtTestResult);
    grpTest.Location = new Point(12, 574);
    grpTest.Name = "grpTest";
    grpTest.Size = new Size(628, 150);
    grpTest.TabIndex = 7;
    grpTest.TabStop = false;
    grpTest.Text = "Testen";
    //
    // lblTest
    //
    lblTest.AutoSize = true;
    lblTest.Location = new Point(12, 26);
    lblTest.Name = "lblTest";
    lblTest.Size = new Size(106, 15);
    lblTest.TabIndex = 0;
    lblTest.Text = "&Text oder Nummer:";
    //
    // txtTest
    //
    txtTest.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    txtTest.Location = new Point(130, 23);
    txtTest.Name = "txtTest";
    txtTest.PlaceholderText = "+43 1 234 56 78";
    txtTest.Size = new Size(382, 23);
    txtTest.TabIndex = 1;
    txtTest.KeyDown += txtTest_KeyDown;
    toolTip.SetToolTip(txtTest, "Text oder Telefonnummer zum Ausprobieren – Eingabe startet die Suche");
    //
    // btnTest
    //
    btnTest.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    btnTest.Location = new Point(522, 21);
    btnTest.Name = "btnTest";
    btnTest.Size = new Size(94, 27);
    btnTest.TabIndex = 2;
    btnTest.Text = "&Suchen";
    btnTest.UseVisualStyleBackColor = true;
    btnTest.Click += btnTest_Click;
    toolTip.SetToolTip(btnTest, "In den Quellen nach Namen zu den Nummern im Text suchen");
    //
    // txtTestResult
    //
    txtTestResult.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    txtTestResult.Location = new Point(12, 56);
    txtTestResult.Multiline = true;
    txtTestResult.Name = "txtTestResult";
    txtTestResult.ReadOnly = true;
    txtTestResult.ScrollBars = ScrollBars.Vertical;
    txtTestResult.Size = new Size(604, 82);
    txtTestResult.TabIndex = 3;
    toolTip.SetToolTip(txtTestResult, "Ergebnis der Probesuche");
    //
    // btnOk
    //
    btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    btnOk.Location = new Point(456, 734);
    btnOk.Name = "btnOk";
    btnOk.Size = new Size(88, 27);
    btnOk.TabIndex = 8;
    btnOk.Text = "OK";
    btnOk.UseVisualStyleBackColor = true;
    btnOk.Click += btnOk_Click;
    toolTip.SetToolTip(btnOk, "Regel speichern und schließen");
    //
    // btnCancel
    //
    btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    btnCancel.DialogResult = DialogResult.Cancel;
    btnCancel.Location = new Point(552, 734);
    btnCancel.Name = "btnCancel";
    btnCancel.Size = new Size(88, 27);
    btnCancel.TabIndex = 9;
    btnCancel.Text = "Abbrechen";
    btnCancel.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(btnCancel, "Schließen, ohne zu speichern");
    //
    // PhoneLookupRuleDialog
    //
    AutoScaleDimensions = new SizeF(7F, 15F);
    AutoScaleMode = AutoScaleMode.Font;
    CancelButton = btnCancel;
    ClientSize = new Size(652, 772);
    Controls.Add(lblName);
    Controls.Add(txtName);
    Controls.Add(lblAccount);
    Controls.Add(cboAccount);
    Controls.Add(grpConditions);
    Controls.Add(grpDialing);
    Controls.Add(grpSources);
    Controls.Add(grpTest);
    Controls.Add(btnOk);
    Controls.Add(btnCancel);
    MinimizeBox = false;
    MinimumSize = new Size(620, 740);
    Name = "PhoneLookupRuleDialog";
    ShowInTaskbar = false;
    StartPosition = FormStartPosition.CenterParent;
    Text = "Namen zu Telefonnummern finden";
    Load += PhoneLookupRuleDialog_Load;
    grpConditions.ResumeLayout(false);
    grpConditions.PerformLayout();
    grpDialing.ResumeLayout(false);
    grpDialing.PerformLayout();
    grpSources.ResumeLayout(false);
    grpTest.ResumeLayout(false);
    grpTest.PerformLayout();
    ResumeLayout(false);
    PerformLayout();
  }

  /// <summary>
  /// The designer fields are marked null! because InitializeComponent, called from the constructor,
  /// assigns each of them before any handler can run.
  /// </summary>
  private Label lblName = null!;
  private TextBox txtName = null!;
  private Label lblAccount = null!;
  private ComboBox cboAccount = null!;
  private GroupBox grpConditions = null!;
  private CheckBox chkFrom = null!;
  private TextBox txtFrom = null!;
  private CheckBox chkTo = null!;
  private TextBox txtTo = null!;
  private CheckBox chkSubject = null!;
  private TextBox txtSubject = null!;
  private CheckBox chkBody = null!;
  private TextBox txtBody = null!;
  private CheckBox chkAttachments = null!;
  private CheckBox chkHighImportance = null!;
  private GroupBox grpDialing = null!;
  private Label lblCountryCode = null!;
  private TextBox txtCountryCode = null!;
  private Label lblAreaCode = null!;
  private TextBox txtAreaCode = null!;
  private Label lblInternationalPrefix = null!;
  private TextBox txtInternationalPrefix = null!;
  private Label lblTrunkPrefix = null!;
  private TextBox txtTrunkPrefix = null!;
  private CheckBox chkExtensions = null!;
  private Button btnAreaCodes = null!;
  private GroupBox grpSources = null!;
  /// <summary>
  /// List of sources in search order, with checkboxes for turning each one on or off; the Tag of
  /// each item holds its PhoneSource.
  /// </summary>
  private ListView lvSources = null!;
  private ColumnHeader colSourceName = null!;
  private ColumnHeader colSourceKind = null!;
  private ColumnHeader colSourceDetails = null!;
  private Button btnSourceAdd = null!;
  private Button btnSourceEdit = null!;
  private Button btnSourceDelete = null!;
  private Button btnSourceUp = null!;
  private Button btnSourceDown = null!;
  private GroupBox grpTest = null!;
  private Label lblTest = null!;
  private TextBox txtTest = null!;
  private Button btnTest = null!;
  private TextBox txtTestResult = null!;
  private Button btnOk = null!;
  private Button btnCancel = null!;
  /// <summary>
  /// Shared tooltip provider that holds the hint texts for all controls set in InitializeComponent.
  /// </summary>
  private ToolTip toolTip = null!;

  #endregion
}
