/*
 * Implements a dialog that edits a MailListOptions. The constructor copies layout, preview,
 * grouping and columns into the controls and wires the buttons. OK builds a new options object and
 * returns it through Close, while Cancel closes with null. The column rows live in _columns, and
 * their CheckBoxes are what ColumnList displays: FillColumns rebuilds the rows, MoveSelected
 * reorders them, and UpdateButtons keeps Up, Down and Preview enabled to match the selection and
 * layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.MailClient.IxneVio.Services;
using static WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

////-----------------------------------------
/// <summary>
/// Formular zum Anpassen der Nachrichtenlisten-Ansicht - Darstellung, Gruppierung, Vorschau, Spaltenliste.
/// </summary>
////-----------------------------------------
public partial class MailListViewWindow : Window
{
  /// <summary>
  /// Only Sort and Descending are read back from this field, and they are copied unchanged into the
  /// result.
  /// </summary>
  private readonly MailListOptions _options = new();
  private readonly List<ColumnEntry> _columns = [];

  ////-----------------------------------------
  /// <summary>
  /// Parameterloser Konstruktor - für die XAML-Infrastruktur.
  /// </summary>
  ////-----------------------------------------
  public MailListViewWindow() => InitializeComponent();

  ////-----------------------------------------
  /// <summary>
  /// Eine Zeile der Spaltenliste, das angehakte Kästchen mit der Breite je Spalte.
  /// </summary>
  ////-----------------------------------------
  private sealed class ColumnEntry
  {
    public required MailListColumn Column { get; init; }
    public required int Width { get; init; }
    public CheckBox Box { get; } = new();
  }

  ////-----------------------------------------
  /// <summary>
  /// Ein Dialog zum Anpassen der Nachrichtenlisten-Ansicht. Eingestellt werden Darstellung, Vorschau, Gruppierung und Spalten.
  /// </summary>
  ////-----------------------------------------
  public MailListViewWindow(MailListOptions options) : this()
  {
    _options = options;

    UiText.Apply(this);

    CompactRadio.IsChecked = options.Layout is MailListLayout.Compact;
    SingleLineRadio.IsChecked = options.Layout is MailListLayout.SingleLine;
    AutomaticRadio.IsChecked = options.Layout is MailListLayout.Automatic;
    PreviewBox.IsChecked = options.ShowPreview;
    GroupsBox.IsChecked = options.ShowGroups;
    FillColumns(options.Columns);

    // The radios re-run UpdateButtons because checking the single-line layout disables the preview
    // box.
    foreach (var radio in new[] { CompactRadio, SingleLineRadio, AutomaticRadio })
      radio.IsCheckedChanged += (_, _) => UpdateButtons();

    ColumnList.SelectionChanged += (_, _) => UpdateButtons();
    UpButton.Click += (_, _) => MoveSelected(-1);
    DownButton.Click += (_, _) => MoveSelected(1);

    ResetButton.Click += (_, _) =>
    {
      // Only the columns are reset; the layout, preview and group settings stay as they are, and
      // the selection returns to the first row.
      FillColumns(MailListOptions.DefaultColumns());
      UpdateButtons();
    };

    OkButton.Click += async (_, _) => await OkAsync();
    CancelButton.Click += (_, _) => Close(null);

    UpdateButtons();
  }

  private void FillColumns(IEnumerable<MailListColumnSetting> visible)
  {
    _columns.Clear();

    // A repeated column keeps only its first setting and position, so [Subject 200, From 120,
    // Subject 50] becomes Subject 200, From 120.
    var shown = visible.GroupBy(c => c.Column).Select(g => g.First()).ToList();

    foreach (var setting in shown)
      _columns.Add(new ColumnEntry()
      {
        Column = setting.Column,
        Width = setting.Width,
      });

    // Each enum value not passed in is appended unchecked at its default width, so hidden columns
    // can still be switched on.
    foreach (var column in Enum.GetValues<MailListColumn>().Where(c => shown.All(s => s.Column != c)))
      _columns.Add(new ColumnEntry()
      {
        Column = column,
        Width = MailListOptions.DefaultWidth(column),
      });

    foreach (var entry in _columns)
    {
      entry.Box.Content = MessageRows.ColumnName(entry.Column);
      entry.Box.IsChecked = shown.Any(s => s.Column == entry.Column);
    }

    ShowColumns(0);
  }

  private void ShowColumns(int selected)
  {
    ColumnList.ItemsSource = _columns.Select(c => c.Box).ToList();
    // An empty list yields index -1, which disables both move buttons.
    ColumnList.SelectedIndex = _columns.Count > 0 ? Math.Clamp(selected, 0, _columns.Count - 1) : -1;
  }

  private void UpdateButtons()
  {
    var index = ColumnList.SelectedIndex;
    UpButton.IsEnabled = index > 0;
    // With five rows, index 0 enables only Down and index 4 enables only Up.
    DownButton.IsEnabled = index >= 0 && index < _columns.Count - 1;
    PreviewBox.IsEnabled = !SingleLineRadio.IsChecked.GetValueOrDefault();
  }

  private void MoveSelected(int direction)
  {
    var index = ColumnList.SelectedIndex;
    var target = index + direction;

    if (index < 0 || target < 0 || target >= _columns.Count) return;

    (_columns[index], _columns[target]) = (_columns[target], _columns[index]);
    // ShowColumns then assigns a list in the new order and selects the moved row, so repeated
    // clicks keep moving the same column.
    ColumnList.ItemsSource = null;
    ShowColumns(target);
  }

  private async Task OkAsync()
  {
    // The checked rows, in list order, become the column order, and each keeps the width it was
    // loaded with.
    var visible = _columns.Where(c => c.Box.IsChecked.GetValueOrDefault()).Select(c => new MailListColumnSetting()
    {
      Column = c.Column,
      Width = c.Width,
    }).ToList();

    // The dialog stays open until at least one column is checked.
    if (visible.Count == 0)
    {
      await Dialogs.InfoAsync(this, Title ?? string.Empty, T("Bitte mindestens eine Spalte anzeigen."));
      return;
    }

    // SingleLine wins over Automatic, and Compact is used when neither is checked.
    Close(new MailListOptions()
    {
      Layout = SingleLineRadio.IsChecked.GetValueOrDefault() ? MailListLayout.SingleLine : AutomaticRadio.IsChecked.GetValueOrDefault() ? MailListLayout.Automatic : MailListLayout.Compact,
      ShowPreview = PreviewBox.IsChecked.GetValueOrDefault(),
      ShowGroups = GroupsBox.IsChecked.GetValueOrDefault(),
      Columns = visible,
      Sort = _options.Sort,
      Descending = _options.Descending,
    });
  }
}
