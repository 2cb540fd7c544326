/*
 * Edits one phone-book source in a WinForms dialog. Load copies the given PhoneSource into the
 * controls, and the kind combo drives UpdateKind so only that kind's fields are shown. Current
 * builds a fresh PhoneSource from the controls. The test button reads that built source on a pool
 * thread and reports columns, counts and normalised numbers using the rule's dialling settings;
 * _test ensures only the newest test writes its result. OK checks the required fields, copies
 * Current's values onto the original instance and sets DialogResult, while _loading must stay set
 * during Load so the kind change event does not run UpdateKind early.
 */
using System.Data;
using System.Text;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Dialog zum Anlegen und Bearbeiten einer Telefonbuch-Quelle (Datei oder Datenbank).</summary>
public class PhoneSourceDialog : Form
{
    /// <summary>
    /// Texts of the automatic and tab entries in the delimiter combo; Load maps stored values to
    /// them and Current maps them back, so both directions must compare against these same texts.
    /// </summary>
    private static string AutoDelimiter => L.T("Automatisch");
    private static string TabDelimiter => L.T("Tabulator");

    /// <summary>
    /// The source being edited; it is null only with the design-time constructor, where Load and OK
    /// return at once. OK writes into this instance and never replaces it.
    /// </summary>
    private readonly PhoneSource? _source;
    /// <summary>
    /// Profile session handed to PhoneSourceReaders.ReadAsync when the test reads the source.
    /// </summary>
    private readonly ProfileSession _session;
    /// <summary>
    /// Default rules until the full constructor replaces them; the test uses them for dialling
    /// codes and the postcode/city area-code list.
    /// </summary>
    private readonly PhoneLookupSettings _settings = new();   // Standardregeln als Vorbelegung
    /// <summary>
    /// True only while Load fills the controls; cboKind_SelectedIndexChanged checks it and skips
    /// UpdateKind.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Token source of the newest test, replaced on every test click and cancelled by the next test
    /// or by closing the form; the test's finally block compares against it to decide which run
    /// restores the button.
    /// </summary>
    private CancellationTokenSource? _test;

    /// <summary>Entwurfskonstruktor.</summary>
    public PhoneSourceDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>Erstellt den Dialog für eine Quelle mit dem Client-Profil.</summary>
    public PhoneSourceDialog(PhoneSource source, ProfileSession session, PhoneLookupSettings settings) : this()
    {
        // The constructor chains to the design-time one, so the controls exist before these fields
        // are set; the passed settings replace the default _settings.
        _source = source;
        _session = session;
        _settings = settings;
    }

    /// <summary>
    /// The dialog's single source of truth for the kind; UpdateKind, Current and OK all read the
    /// combo through this.
    /// </summary>
    private PhoneSourceKind Kind => DialogHelper.SelectedValue<PhoneSourceKind>(cboKind);

    /// <summary>
    /// Handler wired to Load in InitializeComponent. It adds only the kinds PhoneSourceReaders
    /// supports, selects the stored kind and copies each stored setting into its control.
    /// </summary>
    private void PhoneSourceDialog_Load(object? sender, EventArgs e)
    {
        // The design-time constructor leaves _source null; then nothing is filled and OK does
        // nothing.
        if (_source is null) return;
        var source = _source;
        // Set while the form is filled so the kind combo's change event does not run UpdateKind
        // against half-loaded fields; it is called once after the finally instead.
        _loading = true;
        try
        {
            // Each entry pairs a display name with the enum value, which Kind later reads back
            // through DialogHelper.
            foreach (var kind in Enum.GetValues<PhoneSourceKind>().Where(PhoneSourceReaders.IsSupported))
                cboKind.Items.Add(new ComboEntry<PhoneSourceKind>(PhoneSourceReaders.KindName(kind), kind));
            DialogHelper.SelectValue(cboKind, source.Kind);

            // A source whose name, path and table are all empty counts as new and gets the
            // new-source title; any other source is titled through PhoneLookup.SourceName.
            Text = source.Name.Length == 0 && source.Path.Length == 0 && source.Table.Length == 0 ? L.T("Neue Quelle") : L.T("Quelle – ") + PhoneLookup.SourceName(source);
            txtName.Text = source.Name;
            txtPath.Text = source.Path;
            // An empty stored delimiter shows the automatic entry, and both a real tab and the
            // two-character text backslash-t show the tab entry; any other value is shown as
            // stored. Current turns the tab entry back into a real tab only.
            cboDelimiter.Text = source.Delimiter switch
            {
                "" => AutoDelimiter,
                "\t" or "\\t" => TabDelimiter,
                _ => source.Delimiter,
            };
            chkHeader.Checked = source.HasHeader;
            txtSheet.Text = source.Sheet;
            // The connection string is stored protected; the control only holds the unprotected
            // text, and Current protects it again whenever it builds a source.
            txtConnection.Text = SecretProtector.Unprotect(source.ProtectedConnectionString);
            txtDatabase.Text = source.Database;
            txtTable.Text = source.Table;
            txtFilter.Text = source.Filter;
            txtNumbers.Text = source.NumberFields;
            txtDisplay.Text = source.DisplayFormat;
            txtAreaFields.Text = source.AreaFields;
            txtCountryCode.Text = source.CountryCode;
            txtAreaCode.Text = source.AreaCode;
            // Unprotect gives an empty text when the stored secret cannot be read here, so a
            // non-empty stored value with an empty result tells the user to enter it again.
            if (source.ProtectedConnectionString.Length > 0 && txtConnection.Text.Length == 0)
                txtTestResult.Text = L.T("Die Verbindungszeichenfolge wurde auf einem anderen Gerät oder von einem anderen Benutzer gespeichert und muss neu eingegeben werden.");
        }
        finally
        {
            _loading = false;
        }
        UpdateKind();
        ActiveControl = txtName;
    }

    private void cboKind_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (_loading) return;
        UpdateKind();
    }

    /// <summary>Blendet die Felder passend zur gewählten Quellenart ein bzw. aus.</summary>
    private void UpdateKind()
    {
        // file covers the two file kinds (path, browse, header) and relational the three database
        // kinds (connection, table). Contacts is in neither, so for it only name, kind, mappings,
        // dialling codes, hint and test stay visible.
        var kind = Kind;
        var file = kind is PhoneSourceKind.Csv or PhoneSourceKind.Excel;
        var relational = kind is PhoneSourceKind.MongoDb or PhoneSourceKind.SqlServer or PhoneSourceKind.Odbc;
        // Layout is suspended while many rows change visibility, so the table lays out once at
        // ResumeLayout.
        tlpFields.SuspendLayout();
        lblPath.Visible = txtPath.Visible = btnBrowse.Visible = file;
        lblDelimiter.Visible = cboDelimiter.Visible = kind == PhoneSourceKind.Csv;
        chkHeader.Visible = file;
        lblSheet.Visible = txtSheet.Visible = kind == PhoneSourceKind.Excel;
        lblConnection.Visible = txtConnection.Visible = relational;
        lblDatabase.Visible = txtDatabase.Visible = kind == PhoneSourceKind.MongoDb;
        lblTable.Visible = txtTable.Visible = relational;
        lblFilter.Visible = txtFilter.Visible = kind == PhoneSourceKind.MongoDb;
        // One table row serves MongoDB as the collection and SQL Server or ODBC as table or query,
        // so its label and placeholder switch with the kind.
        lblTable.Text = kind == PhoneSourceKind.MongoDb ? L.T("&Collection:") : L.T("Tabelle oder &Abfrage:");
        txtTable.PlaceholderText = kind == PhoneSourceKind.MongoDb ? L.T("z. B. kontakte") : "z. B. dbo.Kunden oder SELECT Name, Telefon FROM …";
        txtConnection.PlaceholderText = kind switch
        {
            PhoneSourceKind.MongoDb => "mongodb://server:27017/datenbank",
            PhoneSourceKind.SqlServer => L.T("Server=server;Database=crm;Integrated Security=true;TrustServerCertificate=true"),
            PhoneSourceKind.Odbc => L.T("DSN=Kunden oder Driver={…};Server=…;Database=…"),
            _ => string.Empty,
        };
        // Shared contacts get default column names only where the user left a field blank, so
        // switching kinds never overwrites an entered mapping.
        if (kind == PhoneSourceKind.Contacts)
        {
            if (txtNumbers.Text.Trim().Length == 0) txtNumbers.Text = "Telefon, Mobil, Privat, Fax";
            if (txtDisplay.Text.Trim().Length == 0) txtDisplay.Text = "{Name} ({Firma})";
            if (txtAreaFields.Text.Trim().Length == 0) txtAreaFields.Text = "PLZ, Ort";
        }
        // The hint is a kind-specific sentence followed by the sentences common to all kinds; each
        // kind part ends with a space so the joined text reads as one paragraph.
        lblHint.Text = (kind switch
        {
            PhoneSourceKind.Csv or PhoneSourceKind.Excel => L.T("Spalten über den Namen aus der Kopfzeile, die Nummer (1, 2, …) oder den Buchstaben (A, B, …) angeben. "),
            PhoneSourceKind.MongoDb => L.T("Felder auch verschachtelt („kontakt.telefon“) oder in Arrays („telefone.nummer“) angeben. "),
            PhoneSourceKind.SqlServer or PhoneSourceKind.Odbc => L.T("Spaltennamen der Tabelle bzw. Abfrage angeben. Die Daten werden beim ersten Anzeigen gelesen und 15 Minuten zwischengespeichert. "),
            PhoneSourceKind.Contacts => "Spalten: " + string.Join(", ", ContactsPhoneSourceReader.Columns) + ". ",
            _ => string.Empty,
        }) + L.T("Mehrere Nummernspalten mit Komma trennen. Der Name ist eine Spalte oder eine Vorlage mit {Spalte}. ")
          + L.T("Mit Spalten für PLZ/Ort bekommen Nummern ohne Vorwahl die Ortsvorwahl aus der Liste der Regel („Ortsvorwahlen nach PLZ/Ort“). ")
          + L.T("Die Vorwahlen der Quelle nur angeben, wenn die Nummern darin aus einem anderen Land bzw. Ort stammen als in der Regel eingestellt.");
        // ResumeLayout(true) performs the pending layout now, so rows hidden above collapse at
        // once.
        tlpFields.ResumeLayout(true);
    }

    /// <summary>
    /// The file filter follows the current kind, Excel or CSV, and the dialog starts at the path
    /// already entered.
    /// </summary>
    private void btnBrowse_Click(object? sender, EventArgs e)
    {
        using var dialog = new OpenFileDialog
        {
            Title = L.T("Quelldatei auswählen"),
            Filter = Kind == PhoneSourceKind.Excel ? L.T("Excel-Arbeitsmappen (*.xlsx;*.xlsm)|*.xlsx;*.xlsm|Alle Dateien (*.*)|*.*") : L.T("CSV-Dateien (*.csv;*.txt)|*.csv;*.txt|Alle Dateien (*.*)|*.*"),
            FileName = txtPath.Text,
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        txtPath.Text = dialog.FileName;
        // The file name without extension is offered as the name only when the user has not typed
        // one.
        if (txtName.Text.Trim().Length == 0)
            txtName.Text = Path.GetFileNameWithoutExtension(dialog.FileName);
    }

    /// <summary>
    /// Builds a new source from the fields; settings that do not belong to the chosen kind are
    /// stored empty, so a source switched from a file to a database keeps no stale path, sheet or
    /// delimiter.
    /// </summary>
    private PhoneSource Current()
    {
        var kind = Kind;
        var file = kind is PhoneSourceKind.Csv or PhoneSourceKind.Excel;
        var relational = kind is PhoneSourceKind.MongoDb or PhoneSourceKind.SqlServer or PhoneSourceKind.Odbc;
        var delimiterText = cboDelimiter.Text.Trim();
        // Empty text or the localised "automatic" entry stores an empty delimiter; the localised
        // tab entry stores a real tab character; any other text keeps only its first character, so
        // ";;" becomes ";".
        var delimiter = delimiterText.Length == 0 || delimiterText == AutoDelimiter ? string.Empty : delimiterText == TabDelimiter ? "\t" : delimiterText[..1];
        // HasHeader, the mappings and both dialling codes are kept for every kind, unlike the
        // kind-specific settings. Id and Enabled come from the edited source, or a new id and
        // enabled when there is none.
        return new PhoneSource
        {
            Id = _source?.Id ?? StoreItem.NewId(),
            Enabled = _source?.Enabled ?? true,
            Name = txtName.Text.Trim(),
            Kind = kind,
            Path = file ? txtPath.Text.Trim() : string.Empty,
            Delimiter = kind == PhoneSourceKind.Csv ? delimiter : string.Empty,
            HasHeader = chkHeader.Checked,
            Sheet = kind == PhoneSourceKind.Excel ? txtSheet.Text.Trim() : string.Empty,
            ProtectedConnectionString = relational ? SecretProtector.Protect(txtConnection.Text.Trim()) : string.Empty,
            Database = kind == PhoneSourceKind.MongoDb ? txtDatabase.Text.Trim() : string.Empty,
            Table = relational ? txtTable.Text.Trim() : string.Empty,
            Filter = kind == PhoneSourceKind.MongoDb ? txtFilter.Text.Trim() : string.Empty,
            NumberFields = txtNumbers.Text.Trim(),
            DisplayFormat = txtDisplay.Text.Trim(),
            AreaFields = txtAreaFields.Text.Trim(),
            CountryCode = txtCountryCode.Text.Trim(),
            AreaCode = txtAreaCode.Text.Trim(),
        };
    }

    /// <summary>
    /// Tests the source built from the current unsaved fields, so a mapping can be tried before OK;
    /// the column-1 mapping below changes only that built copy, never _source.
    /// </summary>
    private async void btnTest_Click(object? sender, EventArgs e)
    {
        // Cancel a still-running test first, so only the newest test may write its result; older
        // runs see their token cancelled and return without touching the UI.
        _test?.Cancel();
        // cts is kept in a local so the code after the await checks its own run even after a newer
        // click has replaced _test.
        var cts = _test = new CancellationTokenSource();
        var source = Current();
        // Missing means no number column or no field in the name template; Contacts sources never
        // get the column-1 mapping below.
        var fieldsMissing = PhoneSourceFields.NumberFields(source).Count == 0 || PhoneSourceFields.TemplateFields(source).Count == 0;
        // Without number or name columns the test still reads the source, mapping column 1 as both
        // number and name, so the user can see which columns exist; the message below then asks
        // for the real mapping.
        if (fieldsMissing && source.Kind != PhoneSourceKind.Contacts) { source.NumberFields = "1"; source.DisplayFormat = "{1}"; }
        btnTest.Enabled = false;
        UseWaitCursor = true;
        txtTestResult.Text = L.T("Quelle wird gelesen…");
        try
        {
            // The read runs on the thread pool so a slow source does not block the UI thread; the
            // same token goes to Task.Run and to the reader, and a cancellation from either ends
            // in the OperationCanceledException handler.
            var data = await Task.Run(() => PhoneSourceReaders.ReadAsync(_session, source, cts.Token), cts.Token);
            // Checked again after the await: the form may have been closed or a newer test started
            // while the source was read on the pool thread.
            if (IsDisposed || cts.IsCancellationRequested) return;
            var text = new StringBuilder();
            // Empty column names are left out of the list; the none text appears only when the
            // reader reports no columns at all.
            text.AppendLine(L.T("Spalten: ") + (data.Columns.Count == 0 ? "(keine)" : string.Join(", ", data.Columns.Where(c => c.Length > 0))));
            if (fieldsMissing && source.Kind != PhoneSourceKind.Contacts)
            {
                text.AppendLine(L.T("Bitte die Spalten mit den Nummern und für den Namen angeben und erneut testen."));
            }
            else
            {
                // Dialling settings built from the rule together with this source; each record may
                // then change them through the postcode/city list.
                var sourceDialing = PhoneDialing.From(_settings, source);
                // Passing no source yields the rule's own dialling settings, whose country code is
                // the fallback for postcode/city lookup.
                var country = PhoneDialing.From(_settings, null).CountryCode;
                var areaCodes = PhoneAreaCodes.Parse(_settings.AreaCodes);
                // A number counts as usable only if it normalises with the dialling rules for its
                // own record, i.e. after any area code taken from postcode/city has been applied.
                var usable = data.Records.Sum(r => r.Numbers.Count(n => PhoneNumbers.Normalize(n, areaCodes.Apply(sourceDialing, r, country)) != null));
                // usable counts numbers, not records: three records with two valid numbers each
                // give 6.
                text.Append(L.T("{0} Einträge mit {1} gültigen Nummern", data.Records.Count, usable));
                // Counts records whose postcode/city lookup produced dialling settings different
                // from sourceDialing; the part is added only when area columns are mapped.
                if (source.AreaFields.Length > 0)
                    text.Append(L.T(", Ortsvorwahl aus PLZ/Ort bei {0} Einträgen", data.Records.Count(r => areaCodes.Apply(sourceDialing, r, country) != sourceDialing)));
                text.AppendLine(".");
                // Only the first 8 records are listed, to keep the result box short for large
                // sources.
                foreach (var record in data.Records.Take(8))
                {
                    // Each listed record gets its own dialling settings, so the same raw number
                    // can normalise differently in two records.
                    var dialing = areaCodes.Apply(sourceDialing, record, country);
                    text.Append(record.Name);
                    // Area values are shown in brackets, plus the derived area code with a leading
                    // 0 when the lookup changed it; area values 12345 and Ort with derived code
                    // 123 give [12345 Ort → 0123].
                    if (record.Area is { Count: > 0 })
                        text.Append(" [").Append(string.Join(" ", record.Area.Where(a => a.Length > 0))).Append(dialing != sourceDialing ? " → 0" + dialing.AreaCode : string.Empty).Append(']');
                    text.Append(": ");
                    text.AppendLine(string.Join(", ", record.Numbers.Select(n =>
                    {
                        // Numbers that do not normalise are still listed, marked invalid, rather
                        // than dropped.
                        var normalized = PhoneNumbers.Normalize(n, dialing);
                        return normalized is null ? L.T("{0} (ungültig)", n) : n + " → " + PhoneNumbers.Display(normalized);
                    })));
                }
            }
            // TrimEnd drops the line break left by the last AppendLine.
            txtTestResult.Text = text.ToString().TrimEnd();
        }
        catch (OperationCanceledException) { return; }
        catch (Exception exception)
        {
            // A read error is shown as its message in the result box; nothing is written once the
            // form is disposed.
            if (!IsDisposed) txtTestResult.Text = exception.Message;
        }
        finally
        {
            // Only the run that still owns _test restores the button and cursor; an older,
            // cancelled run must not re-enable them while the newer test is busy.
            if (!IsDisposed && _test == cts) { btnTest.Enabled = true; UseWaitCursor = false; }
        }
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Stops a running test so it does not outlive the form; the test checks IsDisposed and its
        // token before touching controls.
        _test?.Cancel();
        base.OnFormClosed(e);
    }

    /// <summary>
    /// Validates only what the chosen kind needs; DialogResult is set only after every check
    /// passes, so a failed check leaves the dialog open. Sheet, database, filter, area fields and
    /// the dialling codes may stay empty.
    /// </summary>
    private void btnOk_Click(object? sender, EventArgs e)
    {
        if (_source is null) return;
        var kind = Kind;
        // Checks run in field order and stop at the first gap, focusing that control.
        if ((kind == PhoneSourceKind.Csv || kind == PhoneSourceKind.Excel) && txtPath.Text.Trim().Length == 0) { DialogHelper.Warn(this, L.T("Bitte die Datei auswählen."), txtPath); return; }
        if ((kind == PhoneSourceKind.MongoDb || kind == PhoneSourceKind.SqlServer || kind == PhoneSourceKind.Odbc))
        {
            if (txtConnection.Text.Trim().Length == 0) { DialogHelper.Warn(this, L.T("Bitte die Verbindungszeichenfolge angeben."), txtConnection); return; }
            if (txtTable.Text.Trim().Length == 0) { DialogHelper.Warn(this, kind == PhoneSourceKind.MongoDb ? L.T("Bitte die Collection angeben.") : L.T("Bitte die Tabelle oder Abfrage angeben."), txtTable); return; }
        }
        if (txtNumbers.Text.Trim().Length == 0) { DialogHelper.Warn(this, L.T("Bitte die Spalten mit den Telefonnummern angeben (mit „Testen / Spalten“ werden die vorhandenen angezeigt)."), txtNumbers); return; }
        if (txtDisplay.Text.Trim().Length == 0) { DialogHelper.Warn(this, L.T("Bitte angeben, welche Spalten den angezeigten Namen bilden."), txtDisplay); return; }
        // Fields are copied onto the existing instance rather than replacing it, so the caller's
        // reference, Id and Enabled flag stay unchanged.
        var current = Current();
        // current serves only as a carrier of the field values; its Id and Enabled are not copied
        // back.
        var source = _source;
        // An empty name falls back to the kind's display name, so a source is never listed without
        // a name.
        source.Name = current.Name.Length > 0 ? current.Name : PhoneSourceReaders.KindName(kind);
        source.Kind = current.Kind;
        source.Path = current.Path;
        source.Delimiter = current.Delimiter;
        source.HasHeader = current.HasHeader;
        source.Sheet = current.Sheet;
        source.ProtectedConnectionString = current.ProtectedConnectionString;
        source.Database = current.Database;
        source.Table = current.Table;
        source.Filter = current.Filter;
        source.NumberFields = current.NumberFields;
        source.DisplayFormat = current.DisplayFormat;
        source.AreaFields = current.AreaFields;
        source.CountryCode = current.CountryCode;
        source.AreaCode = current.AreaCode;
        // Setting DialogResult closes the modal dialog with OK; Cancel closes through its own
        // DialogResult without touching the source.
        DialogResult = DialogResult.OK;
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        // components holds the tooltip; the controls are disposed by base.Dispose together with
        // the form.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a 17-row table of label, field and extra column, where only the last row takes the
    /// remaining height for the test result, plus a bottom panel with OK and Cancel. It wires the
    /// Load, kind change, browse, test and OK handlers; Cancel only carries its DialogResult.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.toolTip = new ToolTip(this.components);
        this.tlpFields = new TableLayoutPanel();
        this.lblName = new Label();
        this.txtName = new TextBox();
        this.lblKind = new Label();
        this.cboKind = new ComboBox();
        this.lblPath = new Label();
        this.txtPath = new TextBox();
        this.btnBrowse = new Button();
        this.lblDelimiter = new Label();
        this.cboDelimiter = new ComboBox();
        this.chkHeader = new CheckBox();
        this.lblSheet = new Label();
        this.txtSheet = new TextBox();
        this.lblConnection = new Label();
        this.txtConnection = new TextBox();
        this.lblDatabase = new Label();
        this.txtDatabase = new TextBox();
        this.lblTable = new Label();
        this.txtTable = new TextBox();
        this.lblFilter = new Label();
        this.txtFilter = new TextBox();
        this.lblNumbers = new Label();
        this.txtNumbers = new TextBox();
        this.lblDisplay = new Label();
        this.txtDisplay = new TextBox();
        this.lblAreaFields = new Label();
        this.txtAreaFields = new TextBox();
        this.lblDialing = new Label();
        this.flowDialing = new FlowLayoutPanel();
        this.lblCountryCode = new Label();
        this.txtCountryCode = new TextBox();
        this.lblAreaCode = new Label();
        this.txtAreaCode = new TextBox();
        this.lblHint = new Label();
        this.btnTest = new Button();
        this.txtTestResult = new TextBox();
        this.panelButtons = new Panel();
        this.btnOk = new Button();
        this.btnCancel = new Button();
        this.tlpFields.SuspendLayout();
        this.flowDialing.SuspendLayout();
        this.panelButtons.SuspendLayout();
        this.SuspendLayout();
        // 
        // tlpFields
        // 
        this.tlpFields.ColumnCount = 3;
        this.tlpFields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        this.tlpFields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        this.tlpFields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        this.tlpFields.Controls.Add(this.lblName, 0, 0);
        this.tlpFields.Controls.Add(this.txtName, 1, 0);
        this.tlpFields.Controls.Add(this.lblKind, 0, 1);
        this.tlpFields.Controls.Add(this.cboKind, 1, 1);
        this.tlpFields.Controls.Add(this.lblPath, 0, 2);
        this.tlpFields.Controls.Add(this.txtPath, 1, 2);
        this.tlpFields.Controls.Add(this.btnBrowse, 2, 2);
        this.tlpFields.Controls.Add(this.lblDelimiter, 0, 3);
        this.tlpFields.Controls.Add(this.cboDelimiter, 1, 3);
        this.tlpFields.Controls.Add(this.chkHeader, 1, 4);
        this.tlpFields.Controls.Add(this.lblSheet, 0, 5);
        this.tlpFields.Controls.Add(this.txtSheet, 1, 5);
        this.tlpFields.Controls.Add(this.lblConnection, 0, 6);
        this.tlpFields.Controls.Add(this.txtConnection, 1, 6);
        this.tlpFields.Controls.Add(this.lblDatabase, 0, 7);
        this.tlpFields.Controls.Add(this.txtDatabase, 1, 7);
        this.tlpFields.Controls.Add(this.lblTable, 0, 8);
        this.tlpFields.Controls.Add(this.txtTable, 1, 8);
        this.tlpFields.Controls.Add(this.lblFilter, 0, 9);
        this.tlpFields.Controls.Add(this.txtFilter, 1, 9);
        this.tlpFields.Controls.Add(this.lblNumbers, 0, 10);
        this.tlpFields.Controls.Add(this.txtNumbers, 1, 10);
        this.tlpFields.Controls.Add(this.lblDisplay, 0, 11);
        this.tlpFields.Controls.Add(this.txtDisplay, 1, 11);
        this.tlpFields.Controls.Add(this.lblAreaFields, 0, 12);
        this.tlpFields.Controls.Add(this.txtAreaFields, 1, 12);
        this.tlpFields.Controls.Add(this.lblDialing, 0, 13);
        this.tlpFields.Controls.Add(this.flowDialing, 1, 13);
        this.tlpFields.Controls.Add(this.lblHint, 0, 14);
        this.tlpFields.Controls.Add(this.btnTest, 0, 15);
        this.tlpFields.Controls.Add(this.txtTestResult, 0, 16);
        this.tlpFields.Dock = DockStyle.Fill;
        this.tlpFields.Location = new Point(0, 0);
        this.tlpFields.Name = "tlpFields";
        this.tlpFields.Padding = new Padding(9, 9, 9, 0);
        this.tlpFields.RowCount = 17;
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.tlpFields.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        this.tlpFields.Size = new Size(620, 560);
        this.tlpFields.TabIndex = 0;
        this.tlpFields.SetColumnSpan(this.txtName, 2);
        this.tlpFields.SetColumnSpan(this.cboKind, 2);
        this.tlpFields.SetColumnSpan(this.cboDelimiter, 2);
        this.tlpFields.SetColumnSpan(this.chkHeader, 2);
        this.tlpFields.SetColumnSpan(this.txtSheet, 2);
        this.tlpFields.SetColumnSpan(this.txtConnection, 2);
        this.tlpFields.SetColumnSpan(this.txtDatabase, 2);
        this.tlpFields.SetColumnSpan(this.txtTable, 2);
        this.tlpFields.SetColumnSpan(this.txtFilter, 2);
        this.tlpFields.SetColumnSpan(this.txtNumbers, 2);
        this.tlpFields.SetColumnSpan(this.txtDisplay, 2);
        this.tlpFields.SetColumnSpan(this.txtAreaFields, 2);
        this.tlpFields.SetColumnSpan(this.flowDialing, 2);
        this.tlpFields.SetColumnSpan(this.lblHint, 3);
        this.tlpFields.SetColumnSpan(this.btnTest, 3);
        this.tlpFields.SetColumnSpan(this.txtTestResult, 3);
        // 
        // lblName
        // 
        this.lblName.Anchor = AnchorStyles.Left;
        this.lblName.AutoSize = true;
        this.lblName.Location = new Point(12, 16);
        this.lblName.Name = "lblName";
        this.lblName.Size = new Size(42, 15);
        this.lblName.TabIndex = 0;
        this.lblName.Text = "&Name:";
        // 
        // txtName
        // 
        this.txtName.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.txtName.Location = new Point(160, 12);
        this.txtName.Name = "txtName";
        this.txtName.PlaceholderText = "z. B. Kundenliste, CRM";
        this.txtName.Size = new Size(448, 23);
        this.txtName.TabIndex = 1;
        this.toolTip.SetToolTip(this.txtName, "Name, unter dem die Quelle in der Liste steht");
        // 
        // lblKind
        // 
        this.lblKind.Anchor = AnchorStyles.Left;
        this.lblKind.AutoSize = true;
        this.lblKind.Location = new Point(12, 45);
        this.lblKind.Name = "lblKind";
        this.lblKind.Size = new Size(27, 15);
        this.lblKind.TabIndex = 2;
        this.lblKind.Text = "&Art:";
        // 
        // cboKind
        // 
        this.cboKind.Anchor = AnchorStyles.Left;
        this.cboKind.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cboKind.Location = new Point(160, 41);
        this.cboKind.Name = "cboKind";
        this.cboKind.Size = new Size(220, 23);
        this.cboKind.TabIndex = 3;
        this.cboKind.SelectedIndexChanged += new EventHandler(this.cboKind_SelectedIndexChanged);
        this.toolTip.SetToolTip(this.cboKind, "Art der Quelle: Datei oder Datenbank");
        // 
        // lblPath
        // 
        this.lblPath.Anchor = AnchorStyles.Left;
        this.lblPath.AutoSize = true;
        this.lblPath.Location = new Point(12, 75);
        this.lblPath.Name = "lblPath";
        this.lblPath.Size = new Size(34, 15);
        this.lblPath.TabIndex = 4;
        this.lblPath.Text = "&Datei:";
        // 
        // txtPath
        // 
        this.txtPath.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.txtPath.Location = new Point(160, 71);
        this.txtPath.Name = "txtPath";
        this.txtPath.Size = new Size(354, 23);
        this.txtPath.TabIndex = 5;
        this.toolTip.SetToolTip(this.txtPath, "Pfad der Datei mit den Telefonnummern");
        // 
        // btnBrowse
        // 
        this.btnBrowse.Location = new Point(520, 70);
        this.btnBrowse.Name = "btnBrowse";
        this.btnBrowse.Size = new Size(88, 25);
        this.btnBrowse.TabIndex = 6;
        this.btnBrowse.Text = "Du&rchsuchen…";
        this.btnBrowse.UseVisualStyleBackColor = true;
        this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
        this.toolTip.SetToolTip(this.btnBrowse, "Datei auswählen");
        // 
        // lblDelimiter
        // 
        this.lblDelimiter.Anchor = AnchorStyles.Left;
        this.lblDelimiter.AutoSize = true;
        this.lblDelimiter.Location = new Point(12, 105);
        this.lblDelimiter.Name = "lblDelimiter";
        this.lblDelimiter.Size = new Size(71, 15);
        this.lblDelimiter.TabIndex = 7;
        this.lblDelimiter.Text = "&Trennzeichen:";
        // 
        // cboDelimiter
        // 
        this.cboDelimiter.Anchor = AnchorStyles.Left;
        this.cboDelimiter.Items.AddRange(new object[] { "Automatisch", ";", ",", "Tabulator", "|" });
        this.cboDelimiter.Location = new Point(160, 101);
        this.cboDelimiter.Name = "cboDelimiter";
        this.cboDelimiter.Size = new Size(140, 23);
        this.cboDelimiter.TabIndex = 8;
        this.toolTip.SetToolTip(this.cboDelimiter, "Zeichen, das die Spalten in der Datei trennt");
        // 
        // chkHeader
        // 
        this.chkHeader.Anchor = AnchorStyles.Left;
        this.chkHeader.AutoSize = true;
        this.chkHeader.Location = new Point(160, 130);
        this.chkHeader.Name = "chkHeader";
        this.chkHeader.Size = new Size(220, 19);
        this.chkHeader.TabIndex = 9;
        this.chkHeader.Text = "&Erste Zeile enthält die Spaltennamen";
        this.chkHeader.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.chkHeader, "Ankreuzen, wenn die erste Zeile Spaltennamen statt Daten enthält");
        // 
        // lblSheet
        // 
        this.lblSheet.Anchor = AnchorStyles.Left;
        this.lblSheet.AutoSize = true;
        this.lblSheet.Location = new Point(12, 160);
        this.lblSheet.Name = "lblSheet";
        this.lblSheet.Size = new Size(75, 15);
        this.lblSheet.TabIndex = 10;
        this.lblSheet.Text = "Tabellen&blatt:";
        // 
        // txtSheet
        // 
        this.txtSheet.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.txtSheet.Location = new Point(160, 156);
        this.txtSheet.Name = "txtSheet";
        this.txtSheet.PlaceholderText = "leer = erstes Tabellenblatt";
        this.txtSheet.Size = new Size(448, 23);
        this.txtSheet.TabIndex = 11;
        this.toolTip.SetToolTip(this.txtSheet, "Name des Tabellenblatts, leer = erstes Blatt");
        // 
        // lblConnection
        // 
        this.lblConnection.Anchor = AnchorStyles.Left;
        this.lblConnection.AutoSize = true;
        this.lblConnection.Location = new Point(12, 190);
        this.lblConnection.Name = "lblConnection";
        this.lblConnection.Size = new Size(142, 15);
        this.lblConnection.TabIndex = 12;
        this.lblConnection.Text = "&Verbindungszeichenfolge:";
        // 
        // txtConnection
        // 
        this.txtConnection.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.txtConnection.Location = new Point(160, 186);
        this.txtConnection.Name = "txtConnection";
        this.txtConnection.Size = new Size(448, 23);
        this.txtConnection.TabIndex = 13;
        this.toolTip.SetToolTip(this.txtConnection, "Verbindungszeichenfolge zur Datenbank");
        // 
        // lblDatabase
        // 
        this.lblDatabase.Anchor = AnchorStyles.Left;
        this.lblDatabase.AutoSize = true;
        this.lblDatabase.Location = new Point(12, 219);
        this.lblDatabase.Name = "lblDatabase";
        this.lblDatabase.Size = new Size(63, 15);
        this.lblDatabase.TabIndex = 14;
        this.lblDatabase.Text = "Daten&bank:";
        // 
        // txtDatabase
        // 
        this.txtDatabase.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.txtDatabase.Location = new Point(160, 215);
        this.txtDatabase.Name = "txtDatabase";
        this.txtDatabase.PlaceholderText = "leer = aus der Verbindungszeichenfolge";
        this.txtDatabase.Size = new Size(448, 23);
        this.txtDatabase.TabIndex = 15;
        this.toolTip.SetToolTip(this.txtDatabase, "Name der Datenbank");
        // 
        // lblTable
        // 
        this.lblTable.Anchor = AnchorStyles.Left;
        this.lblTable.AutoSize = true;
        this.lblTable.Location = new Point(12, 258);
        this.lblTable.Name = "lblTable";
        this.lblTable.Size = new Size(117, 15);
        this.lblTable.TabIndex = 16;
        this.lblTable.Text = "Tabelle oder &Abfrage:";
        // 
        // txtTable
        // 
        this.txtTable.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.txtTable.Location = new Point(160, 244);
        this.txtTable.Multiline = true;
        this.txtTable.Name = "txtTable";
        this.txtTable.ScrollBars = ScrollBars.Vertical;
        this.txtTable.Size = new Size(448, 44);
        this.txtTable.TabIndex = 17;
        this.toolTip.SetToolTip(this.txtTable, "Tabelle, Sammlung oder Abfrage mit den Telefonnummern");
        // 
        // lblFilter
        // 
        this.lblFilter.Anchor = AnchorStyles.Left;
        this.lblFilter.AutoSize = true;
        this.lblFilter.Location = new Point(12, 298);
        this.lblFilter.Name = "lblFilter";
        this.lblFilter.Size = new Size(76, 15);
        this.lblFilter.TabIndex = 18;
        this.lblFilter.Text = "&Filter (JSON):";
        // 
        // txtFilter
        // 
        this.txtFilter.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.txtFilter.Location = new Point(160, 294);
        this.txtFilter.Name = "txtFilter";
        this.txtFilter.PlaceholderText = "leer = alle Dokumente, z. B. { \"aktiv\": true }";
        this.txtFilter.Size = new Size(448, 23);
        this.txtFilter.TabIndex = 19;
        this.toolTip.SetToolTip(this.txtFilter, "Optionaler Filter als JSON, z. B. nur aktive Einträge");
        // 
        // lblNumbers
        // 
        this.lblNumbers.Anchor = AnchorStyles.Left;
        this.lblNumbers.AutoSize = true;
        this.lblNumbers.Location = new Point(12, 327);
        this.lblNumbers.Name = "lblNumbers";
        this.lblNumbers.Size = new Size(116, 15);
        this.lblNumbers.TabIndex = 20;
        this.lblNumbers.Text = "Spalten mit N&ummern:";
        // 
        // txtNumbers
        // 
        this.txtNumbers.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.txtNumbers.Location = new Point(160, 323);
        this.txtNumbers.Name = "txtNumbers";
        this.txtNumbers.PlaceholderText = "z. B. Telefon, Mobil, Fax";
        this.txtNumbers.Size = new Size(448, 23);
        this.txtNumbers.TabIndex = 21;
        this.toolTip.SetToolTip(this.txtNumbers, "Spalten, die Telefonnummern enthalten, mit Komma getrennt");
        // 
        // lblDisplay
        // 
        this.lblDisplay.Anchor = AnchorStyles.Left;
        this.lblDisplay.AutoSize = true;
        this.lblDisplay.Location = new Point(12, 356);
        this.lblDisplay.Name = "lblDisplay";
        this.lblDisplay.Size = new Size(102, 15);
        this.lblDisplay.TabIndex = 22;
        this.lblDisplay.Text = "Angezeigter Na&me:";
        // 
        // txtDisplay
        // 
        this.txtDisplay.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.txtDisplay.Location = new Point(160, 352);
        this.txtDisplay.Name = "txtDisplay";
        this.txtDisplay.PlaceholderText = "Spalte oder Vorlage, z. B. {Vorname} {Nachname} ({Firma})";
        this.txtDisplay.Size = new Size(448, 23);
        this.txtDisplay.TabIndex = 23;
        this.toolTip.SetToolTip(this.txtDisplay, "Name, der zur Nummer angezeigt wird – Spalte oder Vorlage");
        // 
        // lblAreaFields
        // 
        this.lblAreaFields.Anchor = AnchorStyles.Left;
        this.lblAreaFields.AutoSize = true;
        this.lblAreaFields.Location = new Point(12, 385);
        this.lblAreaFields.Name = "lblAreaFields";
        this.lblAreaFields.Size = new Size(116, 15);
        this.lblAreaFields.TabIndex = 29;
        this.lblAreaFields.Text = "Spalten für &PLZ/Ort:";
        // 
        // txtAreaFields
        // 
        this.txtAreaFields.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.txtAreaFields.Location = new Point(160, 381);
        this.txtAreaFields.Name = "txtAreaFields";
        this.txtAreaFields.PlaceholderText = "z. B. PLZ, Ort – Ortsvorwahl für Nummern ohne Vorwahl";
        this.txtAreaFields.Size = new Size(448, 23);
        this.txtAreaFields.TabIndex = 30;
        this.toolTip.SetToolTip(this.txtAreaFields, "Spalten mit PLZ oder Ort, um die Ortsvorwahl zu ermitteln");
        // 
        // lblDialing
        // 
        this.lblDialing.Anchor = AnchorStyles.Left;
        this.lblDialing.AutoSize = true;
        this.lblDialing.Location = new Point(12, 387);
        this.lblDialing.Name = "lblDialing";
        this.lblDialing.Size = new Size(126, 15);
        this.lblDialing.TabIndex = 24;
        this.lblDialing.Text = "Vorwahlen der Quelle:";
        // 
        // flowDialing
        // 
        this.flowDialing.Anchor = AnchorStyles.Left;
        this.flowDialing.AutoSize = true;
        this.flowDialing.Controls.Add(this.lblCountryCode);
        this.flowDialing.Controls.Add(this.txtCountryCode);
        this.flowDialing.Controls.Add(this.lblAreaCode);
        this.flowDialing.Controls.Add(this.txtAreaCode);
        this.flowDialing.Location = new Point(157, 381);
        this.flowDialing.Margin = new Padding(0);
        this.flowDialing.Name = "flowDialing";
        this.flowDialing.Size = new Size(330, 29);
        this.flowDialing.TabIndex = 25;
        this.flowDialing.WrapContents = false;
        // 
        // lblCountryCode
        // 
        this.lblCountryCode.Anchor = AnchorStyles.Left;
        this.lblCountryCode.AutoSize = true;
        this.lblCountryCode.Location = new Point(3, 7);
        this.lblCountryCode.Name = "lblCountryCode";
        this.lblCountryCode.Size = new Size(34, 15);
        this.lblCountryCode.TabIndex = 0;
        this.lblCountryCode.Text = "&Land:";
        // 
        // txtCountryCode
        // 
        this.txtCountryCode.Location = new Point(43, 3);
        this.txtCountryCode.Name = "txtCountryCode";
        this.txtCountryCode.PlaceholderText = "wie Regel";
        this.txtCountryCode.Size = new Size(80, 23);
        this.txtCountryCode.TabIndex = 1;
        this.toolTip.SetToolTip(this.txtCountryCode, "Landesvorwahl für Nummern dieser Quelle – leer = wie in der Regel");
        // 
        // lblAreaCode
        // 
        this.lblAreaCode.Anchor = AnchorStyles.Left;
        this.lblAreaCode.AutoSize = true;
        this.lblAreaCode.Location = new Point(139, 7);
        this.lblAreaCode.Margin = new Padding(13, 0, 3, 0);
        this.lblAreaCode.Name = "lblAreaCode";
        this.lblAreaCode.Size = new Size(30, 15);
        this.lblAreaCode.TabIndex = 2;
        this.lblAreaCode.Text = "&Ort:";
        // 
        // txtAreaCode
        // 
        this.txtAreaCode.Location = new Point(175, 3);
        this.txtAreaCode.Name = "txtAreaCode";
        this.txtAreaCode.PlaceholderText = "wie Regel";
        this.txtAreaCode.Size = new Size(80, 23);
        this.txtAreaCode.TabIndex = 3;
        this.toolTip.SetToolTip(this.txtAreaCode, "Ortsvorwahl für Nummern dieser Quelle – leer = wie in der Regel");
        // 
        // lblHint
        // 
        this.lblHint.AutoSize = true;
        this.lblHint.ForeColor = Color.FromArgb(104, 112, 114);
        this.lblHint.Location = new Point(12, 416);
        this.lblHint.Margin = new Padding(3, 6, 3, 6);
        this.lblHint.MaximumSize = new Size(596, 0);
        this.lblHint.Name = "lblHint";
        this.lblHint.Size = new Size(30, 15);
        this.lblHint.TabIndex = 26;
        this.lblHint.Text = "Hinweis";
        // 
        // btnTest
        // 
        this.btnTest.Anchor = AnchorStyles.Left;
        this.btnTest.Location = new Point(12, 440);
        this.btnTest.Name = "btnTest";
        this.btnTest.Size = new Size(130, 27);
        this.btnTest.TabIndex = 27;
        this.btnTest.Text = "&Testen / Spalten";
        this.btnTest.UseVisualStyleBackColor = true;
        this.btnTest.Click += new EventHandler(this.btnTest_Click);
        this.toolTip.SetToolTip(this.btnTest, "Quelle lesen und die gefundenen Spalten anzeigen");
        // 
        // txtTestResult
        // 
        this.txtTestResult.Dock = DockStyle.Fill;
        this.txtTestResult.Location = new Point(12, 473);
        this.txtTestResult.MinimumSize = new Size(0, 60);
        this.txtTestResult.Multiline = true;
        this.txtTestResult.Name = "txtTestResult";
        this.txtTestResult.ReadOnly = true;
        this.txtTestResult.ScrollBars = ScrollBars.Vertical;
        this.txtTestResult.Size = new Size(596, 84);
        this.txtTestResult.TabIndex = 28;
        this.toolTip.SetToolTip(this.txtTestResult, "Ergebnis des Tests");
        // 
        // panelButtons
        // 
        this.panelButtons.Controls.Add(this.btnOk);
        this.panelButtons.Controls.Add(this.btnCancel);
        this.panelButtons.Dock = DockStyle.Bottom;
        this.panelButtons.Location = new Point(0, 560);
        this.panelButtons.Name = "panelButtons";
        this.panelButtons.Size = new Size(620, 44);
        this.panelButtons.TabIndex = 1;
        // 
        // btnOk
        // 
        this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnOk.Location = new Point(424, 8);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new Size(88, 27);
        this.btnOk.TabIndex = 0;
        this.btnOk.Text = "OK";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new EventHandler(this.btnOk_Click);
        this.toolTip.SetToolTip(this.btnOk, "Quelle übernehmen und schließen");
        // 
        // btnCancel
        // 
        this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(520, 8);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(88, 27);
        this.btnCancel.TabIndex = 1;
        this.btnCancel.Text = "Abbrechen";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnCancel, "Schließen, ohne zu speichern");
        // 
        // PhoneSourceDialog
        // 
        this.AutoScaleDimensions = new SizeF(7F, 15F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new Size(620, 604);
        this.Controls.Add(this.tlpFields);
        this.Controls.Add(this.panelButtons);
        this.MinimizeBox = false;
        this.MinimumSize = new Size(560, 520);
        this.Name = "PhoneSourceDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Quelle";
        this.Load += new EventHandler(this.PhoneSourceDialog_Load);
        this.tlpFields.ResumeLayout(false);
        this.tlpFields.PerformLayout();
        this.flowDialing.ResumeLayout(false);
        this.flowDialing.PerformLayout();
        this.panelButtons.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Container for components that are not controls, here only the tooltip; disposed in Dispose.
    /// </summary>
    private System.ComponentModel.IContainer? components;
    private TableLayoutPanel tlpFields;
    private Label lblName;
    private TextBox txtName;
    private Label lblKind;
    /// <summary>
    /// Holds ComboEntry items of PhoneSourceKind that Kind reads back.
    /// </summary>
    private ComboBox cboKind;
    private Label lblPath;
    private TextBox txtPath;
    private Button btnBrowse;
    private Label lblDelimiter;
    /// <summary>
    /// Editable combo, so any typed text is accepted; Current keeps only its first character unless
    /// it is the automatic or tab entry.
    /// </summary>
    private ComboBox cboDelimiter;
    private CheckBox chkHeader;
    private Label lblSheet;
    private TextBox txtSheet;
    private Label lblConnection;
    /// <summary>
    /// Holds the unprotected connection string while the dialog is open; it is protected again only
    /// when Current builds a source.
    /// </summary>
    private TextBox txtConnection;
    private Label lblDatabase;
    private TextBox txtDatabase;
    private Label lblTable;
    private TextBox txtTable;
    private Label lblFilter;
    private TextBox txtFilter;
    private Label lblNumbers;
    private TextBox txtNumbers;
    private Label lblDisplay;
    private TextBox txtDisplay;
    private Label lblAreaFields;
    private TextBox txtAreaFields;
    private Label lblDialing;
    private FlowLayoutPanel flowDialing;
    private Label lblCountryCode;
    private TextBox txtCountryCode;
    private Label lblAreaCode;
    private TextBox txtAreaCode;
    private Label lblHint;
    private Button btnTest;
    /// <summary>
    /// Read-only box where Load's connection-string notice and the test results are written.
    /// </summary>
    private TextBox txtTestResult;
    private Panel panelButtons;
    private Button btnOk;
    private Button btnCancel;
    private ToolTip toolTip;
}
