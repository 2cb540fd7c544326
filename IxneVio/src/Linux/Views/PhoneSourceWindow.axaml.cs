/*
 * Edits one phone-number source in an Avalonia window and closes with true after a valid OK or
 * false on Cancel. The constructor wires the handlers, and Load fills the controls from the given
 * source. UpdateKind shows only the fields that the selected kind uses. Current builds a fresh
 * PhoneSource from the controls, and two callers use it. TestAsync reads the source in the
 * background and previews the numbers. OkAsync validates the input and copies the values onto the
 * original object. The field _test links successive test runs with the window's Closed event so
 * that a stale run cannot write results.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Bearbeitung einer Nummernquelle. Die Felder der Maske wechseln mit der Art der Quelle:
/// CSV und Excel brauchen eine Datei bzw. ein Tabellenblatt, SQL Server und ODBC eine
/// Verbindungszeichenfolge und eine Tabelle oder Abfrage, MongoDB eine Datenbank und eine
/// Collection. In allen Fällen wird angegeben, welche Spalten die Nummern und welche den
/// angezeigten Namen liefern. Über „Testen“ lässt sich die Quelle lesen und die erste
/// Fassung der Nummern ansehen, ehe der Eintrag gespeichert wird.
/// </summary>
public partial class PhoneSourceWindow : Window
{
    /// <summary>
    /// Runs only InitializeComponent. With this constructor no handlers are attached and _source
    /// and _session stay null, so Load returns at once and OK does nothing.
    /// </summary>
    public PhoneSourceWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to this() first so that the named controls exist before handlers are attached to them
    /// and Load writes into them.
    /// </summary>
    public PhoneSourceWindow(
        PhoneSource source, ProfileSession session, PhoneLookupSettings settings) : this()
    {
        _source = source;
        _session = session;
        _settings = settings;
        UiText.Apply(this);

        // Load raises SelectionChanged when it sets ItemsSource and SelectedItem. The _loading
        // flag suppresses UpdateKind until all boxes are filled, and Load then calls it once
        // itself.
        KindBox.SelectionChanged += (_, _) => { if (!_loading) UpdateKind(); };
        BrowseButton.Click += async (_, _) => await BrowseAsync();
        TestButton.Click += async (_, _) => await TestAsync();
        OkButton.Click += async (_, _) => await OkAsync();
        CancelButton.Click += (_, _) => Close(false);
        // Cancelling a running test on close makes TestAsync drop its result instead of writing
        // into a closed window.
        Closed += (_, _) => _test?.Cancel();

        // Load runs before the window opens, so the title and field visibility are already correct
        // when it first appears.
        Load();
        Opened += (_, _) => NameBox.Focus();
    }

    private readonly PhoneSource? _source;
    private readonly ProfileSession? _session;

    /// <summary>
    /// The default instance only covers the parameterless constructor. The full constructor
    /// replaces it with the caller's settings.
    /// </summary>
    private readonly PhoneLookupSettings _settings = new();
    private bool _loading;
    /// <summary>
    /// The token source of the most recent test run. A new run or closing the window cancels the
    /// previous one.
    /// </summary>
    private CancellationTokenSource? _test;

    /// <summary>
    /// These localized labels are compared with DelimiterBox.Text in Current, so they must match
    /// the entries that Load puts into the list.
    /// </summary>
    private static string AutoDelimiter => WelnoTix.Localization.L.T("Automatisch");
    private static string TabDelimiter => WelnoTix.Localization.L.T("Tabulator");

    /// <summary>
    /// Falls back to Csv when nothing is selected, for example before Load has filled the list.
    /// </summary>
    private PhoneSourceKind Kind => (KindBox.SelectedItem as KindChoice)?.Kind ?? PhoneSourceKind.Csv;

    private static string Trimmed(TextBox box) => (box.Text ?? string.Empty).Trim();

    private void Load()
    {
        if (_source is not { } s)
            return;
        _loading = true;
        try
        {
            // Offers only the kinds that have a reader, plus the source's own kind. An existing
            // entry of an unsupported kind therefore still appears selected instead of silently
            // switching to another kind.
            var kinds = Enum.GetValues<PhoneSourceKind>()
                .Where(k => PhoneSourceReaders.IsSupported(k) || k == s.Kind)
                .Select(k => new KindChoice(k, PhoneSourceReaders.KindName(k)))
                .ToList();
            KindBox.ItemsSource = kinds;
            KindBox.SelectedItem = kinds.FirstOrDefault(k => k.Kind == s.Kind) ?? kinds[0];
            DelimiterBox.ItemsSource = new[] { AutoDelimiter, ";", ",", TabDelimiter, "|" };

            // An entry with empty name, path and table is treated as new. Otherwise the title
            // shows the source name as built by PhoneLookup.SourceName.
            Title = s.Name.Length == 0 && s.Path.Length == 0 && s.Table.Length == 0
                ? WelnoTix.Localization.L.T("Neue Quelle")
                : WelnoTix.Localization.L.T("Quelle – ") + PhoneLookup.SourceName(s);
            NameBox.Text = s.Name;
            PathBox.Text = s.Path;
            // Maps the stored delimiter to a display value. An empty string shows the Automatic
            // label, a real tab or the two characters backslash-t show the Tab label, and anything
            // else such as ";" is shown as it is.
            DelimiterBox.Text = s.Delimiter switch { "" => AutoDelimiter, "\t" or "\\t" => TabDelimiter, _ => s.Delimiter };
            HeaderCheck.IsChecked = s.HasHeader;
            SheetBox.Text = s.Sheet;
            // Die Verbindungszeichenfolge steht verschlüsselt im Eintrag; hier lässt sie sich
            // nur entschlüsseln, wenn sie auf demselben Gerät und vom selben Benutzer
            // gespeichert wurde. Sonst bleibt das Feld leer.
            ConnectionBox.Text = SecretProtector.Unprotect(s.ProtectedConnectionString);
            DatabaseBox.Text = s.Database;
            TableBox.Text = s.Table;
            FilterBox.Text = s.Filter;
            NumbersBox.Text = s.NumberFields;
            DisplayBox.Text = s.DisplayFormat;
            AreaFieldsBox.Text = s.AreaFields;
            CountryCodeBox.Text = s.CountryCode;
            AreaCodeBox.Text = s.AreaCode;
            // A stored value that is non-empty but decrypts to an empty string means decryption
            // failed, so the user is told to re-enter it.
            if (s.ProtectedConnectionString.Length > 0 && string.IsNullOrEmpty(ConnectionBox.Text))
                TestResultBox.Text = WelnoTix.Localization.L.T("Die Verbindungszeichenfolge wurde auf einem anderen Gerät oder von einem anderen Benutzer gespeichert und muss neu eingegeben werden.");
        }
        finally
        {
            // Resetting in finally keeps the kind handler working even if filling a control
            // throws.
            _loading = false;
        }
        // Called explicitly because the SelectionChanged raised during loading was ignored.
        UpdateKind();
    }

    /// <summary>Blendet die je nach Art der Quelle benötigten Felder ein.</summary>
    private void UpdateKind()
    {
        var kind = Kind;
        // These two groupings are repeated in Current and OkAsync, and all three must stay in
        // agreement.
        var hasPath = kind is PhoneSourceKind.Csv or PhoneSourceKind.Excel;
        var hasConnection = kind is PhoneSourceKind.MongoDb or PhoneSourceKind.SqlServer or PhoneSourceKind.Odbc;

        PathLabel.IsVisible = PathBox.IsVisible = BrowseButton.IsVisible = hasPath;
        DelimiterLabel.IsVisible = DelimiterBox.IsVisible = kind == PhoneSourceKind.Csv;
        HeaderCheck.IsVisible = hasPath;
        SheetLabel.IsVisible = SheetBox.IsVisible = kind == PhoneSourceKind.Excel;
        ConnectionLabel.IsVisible = ConnectionBox.IsVisible = hasConnection;
        DatabaseLabel.IsVisible = DatabaseBox.IsVisible = kind == PhoneSourceKind.MongoDb;
        TableLabel.IsVisible = TableBox.IsVisible = hasConnection;
        FilterLabel.IsVisible = FilterBox.IsVisible = kind == PhoneSourceKind.MongoDb;

        TableLabel.Text = kind == PhoneSourceKind.MongoDb ? WelnoTix.Localization.L.T("Collection:") : WelnoTix.Localization.L.T("Tabelle oder Abfrage:");
        TableBox.PlaceholderText = kind == PhoneSourceKind.MongoDb
            ? WelnoTix.Localization.L.T("z. B. kontakte")
            : "z. B. dbo.Kunden oder SELECT Name, Telefon FROM …";
        ConnectionBox.PlaceholderText = kind switch
        {
            PhoneSourceKind.MongoDb => "mongodb://server:27017/datenbank",
            PhoneSourceKind.SqlServer => WelnoTix.Localization.L.T("Server=server;Database=crm;Integrated Security=true;TrustServerCertificate=true"),
            PhoneSourceKind.Odbc => WelnoTix.Localization.L.T("DSN=Kunden oder Driver={…};Server=…;Database=…"),
            _ => string.Empty
        };

        // Contacts defaults go only into empty boxes, so the user's own input is never
        // overwritten. The defaults remain if the user then switches to another kind.
        if (kind == PhoneSourceKind.Contacts)
        {
            if (Trimmed(NumbersBox).Length == 0)
                NumbersBox.Text = "Telefon, Mobil, Privat, Fax";
            if (Trimmed(DisplayBox).Length == 0)
                DisplayBox.Text = "{Name} ({Firma})";
            if (Trimmed(AreaFieldsBox).Length == 0)
                AreaFieldsBox.Text = "PLZ, Ort";
        }

        // The hint text is a kind-specific sentence followed by three general sentences about
        // number columns, the name template and area codes.
        HintText.Text = (kind switch
        {
            PhoneSourceKind.Csv or PhoneSourceKind.Excel =>
                WelnoTix.Localization.L.T("Spalten über den Namen aus der Kopfzeile, die Nummer (1, 2, …) oder den Buchstaben (A, B, …) angeben. "),
            PhoneSourceKind.MongoDb =>
                WelnoTix.Localization.L.T("Felder auch verschachtelt („kontakt.telefon“) oder in Arrays („telefone.nummer“) angeben. "),
            PhoneSourceKind.SqlServer or PhoneSourceKind.Odbc =>
                WelnoTix.Localization.L.T("Spaltennamen der Tabelle bzw. Abfrage angeben. Die Daten werden beim ersten Anzeigen gelesen und 15 Minuten zwischengespeichert. "),
            PhoneSourceKind.Contacts =>
                "Spalten: " + string.Join(", ", ContactsPhoneSourceReader.Columns) + ". ",
            _ => string.Empty
        }) + WelnoTix.Localization.L.T("Mehrere Nummernspalten mit Komma trennen. Der Name ist eine Spalte oder eine Vorlage mit {Spalte}. ")
        + WelnoTix.Localization.L.T("Mit Spalten für PLZ/Ort bekommen Nummern ohne Vorwahl die Ortsvorwahl aus der Liste der Regel („Ortsvorwahlen nach PLZ/Ort“). ")
        + WelnoTix.Localization.L.T("Die Vorwahlen der Quelle nur angeben, wenn die Nummern darin aus einem anderen Land bzw. Ort stammen als in der Regel eingestellt.");
    }

    private async Task BrowseAsync()
    {
        // The first filter depends on the kind. Patterns are listed in both cases so files with
        // upper-case extensions are also offered.
        var excel = Kind == PhoneSourceKind.Excel;
        var options = new FilePickerOpenOptions
        {
            Title = WelnoTix.Localization.L.T("Quelldatei auswählen"),
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                excel
                    ? new FilePickerFileType(WelnoTix.Localization.L.T("Excel-Arbeitsmappen (*.xlsx;*.xlsm)")) { Patterns = new[] { "*.xlsx", "*.xlsm", "*.XLSX", "*.XLSM" } }
                    : new FilePickerFileType(WelnoTix.Localization.L.T("CSV-Dateien (*.csv;*.txt)")) { Patterns = new[] { "*.csv", "*.txt", "*.CSV", "*.TXT" } },
                new FilePickerFileType(WelnoTix.Localization.L.T("Alle Dateien")) { Patterns = new[] { "*" } }
            }
        };
        var current = Trimmed(PathBox);
        // Starts the picker in the folder of the current path, but only if that folder still
        // exists.
        var folder = current.Length > 0 ? Path.GetDirectoryName(current) : null;
        if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            options.SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(folder);

        var files = await StorageProvider.OpenFilePickerAsync(options);
        // Returns without changes when the picker is cancelled or the chosen item has no local
        // path.
        var path = files.Count > 0 ? files[0].TryGetLocalPath() : null;
        if (string.IsNullOrEmpty(path))
            return;
        PathBox.Text = path;
        // Suggests the file name without extension as the source name, but only when no name has
        // been entered yet.
        if (Trimmed(NameBox).Length == 0)
            NameBox.Text = Path.GetFileNameWithoutExtension(path);
    }

    /// <summary>Die aktuellen Eingaben als Quelle; Kennung und Aktiv-Schalter kommen vom bestehenden Eintrag.</summary>
    private PhoneSource Current()
    {
        var kind = Kind;
        var hasPath = kind is PhoneSourceKind.Csv or PhoneSourceKind.Excel;
        var hasConnection = kind is PhoneSourceKind.MongoDb or PhoneSourceKind.SqlServer or PhoneSourceKind.Odbc;
        // The delimiter is normalized as follows. Empty or Automatic becomes "", the Tab label
        // becomes a tab character, and any other text is cut to its first character, so ";;"
        // becomes ";".
        var delimiter = (DelimiterBox.Text ?? string.Empty).Trim();
        var normalizedDelimiter = delimiter.Length == 0 || delimiter == AutoDelimiter
            ? string.Empty
            : delimiter == TabDelimiter ? "\t" : delimiter.Substring(0, 1);
        // Fields that the chosen kind does not use are stored empty, so switching kind does not
        // keep stale values. Id and Enabled come from the existing entry, or a new id and true
        // when there is none.
        return new PhoneSource
        {
            Id = _source?.Id ?? WelnoTix.MailClient.IxneVio.Model.StoreItem.NewId(),
            Enabled = _source?.Enabled ?? true,
            Name = Trimmed(NameBox),
            Kind = kind,
            Path = hasPath ? Trimmed(PathBox) : string.Empty,
            Delimiter = kind == PhoneSourceKind.Csv ? normalizedDelimiter : string.Empty,
            HasHeader = HeaderCheck.IsChecked == true,
            Sheet = kind == PhoneSourceKind.Excel ? Trimmed(SheetBox) : string.Empty,
            ProtectedConnectionString = hasConnection ? SecretProtector.Protect(Trimmed(ConnectionBox)) : string.Empty,
            Database = kind == PhoneSourceKind.MongoDb ? Trimmed(DatabaseBox) : string.Empty,
            Table = hasConnection ? Trimmed(TableBox) : string.Empty,
            Filter = kind == PhoneSourceKind.MongoDb ? Trimmed(FilterBox) : string.Empty,
            NumberFields = Trimmed(NumbersBox),
            DisplayFormat = Trimmed(DisplayBox),
            AreaFields = Trimmed(AreaFieldsBox),
            CountryCode = Trimmed(CountryCodeBox),
            AreaCode = Trimmed(AreaCodeBox)
        };
    }

    private async Task TestAsync()
    {
        // Cancels a still-running test before starting a new one, so only the latest run reports.
        _test?.Cancel();
        var cts = _test = new CancellationTokenSource();
        var source = Current();
        // Without number or name columns, a non-Contacts source is read with column 1 as both
        // number and name. This still lists the available columns, and the output then asks for
        // the columns instead of counting numbers.
        var fieldsMissing = PhoneSourceFields.NumberFields(source).Count == 0
            || PhoneSourceFields.TemplateFields(source).Count == 0;
        if (fieldsMissing && source.Kind != PhoneSourceKind.Contacts)
        {
            source.NumberFields = "1";
            source.DisplayFormat = "{1}";
        }

        // The button stays disabled and the wait cursor shown until the finally block of this same
        // run restores them.
        TestButton.IsEnabled = false;
        var previous = Cursor;
        Cursor = new Cursor(StandardCursorType.Wait);
        TestResultBox.Text = WelnoTix.Localization.L.T("Quelle wird gelesen…");
        try
        {
            // Requires the full constructor. The parameterless one leaves _session null.
            var session = _session!;
            // Reading runs on the thread pool so the window stays responsive. The token is passed
            // both to the reader and to Task.Run.
            var data = await Task.Run(() => PhoneSourceReaders.ReadAsync(session, source, cts.Token), cts.Token);
            // A run cancelled while reading discards its data, because the window was closed or a
            // newer test replaced it.
            if (cts.IsCancellationRequested)
                return;

            var output = new System.Text.StringBuilder();
            // Lists the non-empty column names, or "(keine)" when the reader found no columns at
            // all.
            output.AppendLine(WelnoTix.Localization.L.T("Spalten: ") + (data.Columns.Count == 0
                ? "(keine)"
                : string.Join(", ", data.Columns.Where(c => c.Length > 0))));
            if (fieldsMissing && source.Kind != PhoneSourceKind.Contacts)
            {
                output.AppendLine(WelnoTix.Localization.L.T("Bitte die Spalten mit den Nummern und für den Namen angeben und erneut testen."));
            }
            else
            {
                // sourceDialing combines the settings with the source's own codes, while country
                // comes from the settings alone. A number counts as valid when Normalize returns
                // non-null under the dialing that areaCodes.Apply derives for its record.
                var sourceDialing = PhoneDialing.From(_settings, source);
                var country = PhoneDialing.From(_settings, null).CountryCode;
                var areaCodes = PhoneAreaCodes.Parse(_settings.AreaCodes);
                var valid = data.Records.Sum(r => r.Numbers.Count(n =>
                    PhoneNumbers.Normalize(n, areaCodes.Apply(sourceDialing, r, country)) is not null));
                output.Append(WelnoTix.Localization.L.T("{0} Einträge mit {1} gültigen Nummern", data.Records.Count, valid));
                // Counts the records whose postcode or town changed the dialing, meaning an area
                // code was taken from the area-code list.
                if (source.AreaFields.Length > 0)
                    output.Append(WelnoTix.Localization.L.T(", Ortsvorwahl aus PLZ/Ort bei {0} Einträgen", data.Records.Count(r => areaCodes.Apply(sourceDialing, r, country) != sourceDialing)));
                output.AppendLine(".");
                // Previews at most the first eight records so the result box stays short.
                foreach (var record in data.Records.Take(8))
                {
                    var dialing = areaCodes.Apply(sourceDialing, record, country);
                    output.Append(record.Name);
                    // Shows the record's area values in brackets and, when they changed the
                    // dialing, the derived area code with a leading 0.
                    if (record.Area is { Count: > 0 })
                        output.Append(" [").Append(string.Join(" ", record.Area.Where(a => a.Length > 0)))
                            .Append(dialing != sourceDialing ? " → 0" + dialing.AreaCode : string.Empty).Append(']');
                    output.Append(": ");
                    // Each number is shown as original → normalized display, or marked invalid
                    // when Normalize returns null.
                    output.AppendLine(string.Join(", ", record.Numbers.Select(n =>
                    {
                        var normalized = PhoneNumbers.Normalize(n, dialing);
                        return normalized is null
                            ? WelnoTix.Localization.L.T("{0} (ungültig)", n)
                            : n + " → " + PhoneNumbers.Display(normalized);
                    })));
                }
            }
            // TrimEnd removes the line break left by the last AppendLine.
            TestResultBox.Text = output.ToString().TrimEnd();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any read error is shown as its message in the result box instead of a dialog.
            TestResultBox.Text = ex.Message;
        }
        finally
        {
            // Only the run that still owns _test restores the button and cursor, so a replaced run
            // cannot re-enable the button while a newer one is reading.
            if (_test == cts)
            {
                TestButton.IsEnabled = true;
                Cursor = previous;
            }
        }
    }

    /// <summary>
    /// Shows the message in a dialog titled like the window, then moves focus to the field that
    /// needs input.
    /// </summary>
    private async Task WarnAsync(string message, Control focus)
    {
        await Dialogs.InfoAsync(this, Title ?? WelnoTix.Localization.L.T("Quelle"), message);
        focus.Focus();
    }

    private async Task OkAsync()
    {
        // Without a source to write into, OK neither saves nor closes.
        if (_source is null)
            return;
        var kind = Kind;
        // Checks run in order: file, connection string, table or collection, number columns, name.
        // The first failure warns, focuses its field and leaves the window open.
        if (kind is PhoneSourceKind.Csv or PhoneSourceKind.Excel && Trimmed(PathBox).Length == 0)
        {
            await WarnAsync(WelnoTix.Localization.L.T("Bitte die Datei auswählen."), PathBox);
            return;
        }
        if (kind is PhoneSourceKind.MongoDb or PhoneSourceKind.SqlServer or PhoneSourceKind.Odbc)
        {
            if (Trimmed(ConnectionBox).Length == 0)
            {
                await WarnAsync(WelnoTix.Localization.L.T("Bitte die Verbindungszeichenfolge angeben."), ConnectionBox);
                return;
            }
            if (Trimmed(TableBox).Length == 0)
            {
                await WarnAsync(
                    kind == PhoneSourceKind.MongoDb ? WelnoTix.Localization.L.T("Bitte die Collection angeben.") : WelnoTix.Localization.L.T("Bitte die Tabelle oder Abfrage angeben."),
                    TableBox);
                return;
            }
        }
        if (Trimmed(NumbersBox).Length == 0)
        {
            await WarnAsync(WelnoTix.Localization.L.T("Bitte die Spalten mit den Telefonnummern angeben (mit „Testen / Spalten“ werden die vorhandenen angezeigt)."),
                NumbersBox);
            return;
        }
        if (Trimmed(DisplayBox).Length == 0)
        {
            await WarnAsync(WelnoTix.Localization.L.T("Bitte angeben, welche Spalten den angezeigten Namen bilden."), DisplayBox);
            return;
        }
        // Values are copied onto the caller's object rather than returning the new one, so Id and
        // Enabled stay unchanged. An empty name is replaced by the kind's display name.
        var updated = Current();
        _source.Name = updated.Name.Length > 0 ? updated.Name : PhoneSourceReaders.KindName(kind);
        _source.Kind = updated.Kind;
        _source.Path = updated.Path;
        _source.Delimiter = updated.Delimiter;
        _source.HasHeader = updated.HasHeader;
        _source.Sheet = updated.Sheet;
        _source.ProtectedConnectionString = updated.ProtectedConnectionString;
        _source.Database = updated.Database;
        _source.Table = updated.Table;
        _source.Filter = updated.Filter;
        _source.NumberFields = updated.NumberFields;
        _source.DisplayFormat = updated.DisplayFormat;
        _source.AreaFields = updated.AreaFields;
        _source.CountryCode = updated.CountryCode;
        _source.AreaCode = updated.AreaCode;
        Close(true);
    }

    /// <param name="Kind">Art der Quelle</param>
    /// <param name="Text">Anzeige in der Auswahl</param>
    private sealed record KindChoice(PhoneSourceKind Kind, string Text)
    {
        /// <summary>
        /// Returns Text, so the kind list shows the localized name rather than the record's default
        /// text.
        /// </summary>
        public override string ToString() => Text;
    }
}
