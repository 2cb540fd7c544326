/*
 * Builds the cells of one title row in the salutation window and defines the two row models that
 * cells bind to and that report edits back. BuildTitleRowCells lays out a grid with a language
 * picker, three text boxes and two check boxes, using binding paths taken from SalutationTitleRow.
 * Each row model calls an edit callback supplied by its creator. SalutationNameRow raises
 * PropertyChanged after calling it. SalutationTitleRow's bound setters only call the callback,
 * while SetLang raises the notification for Lang without calling it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class SalutationDataWindow : Window
{
    private static Grid BuildTitleRowCells()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,25*,25*,25*,12*,13*")
        };

        // No column is set, so the picker sits in column 0; it is hidden when ShowLanguage is
        // false.
        var language = new ComboBox { Width = 76, Margin = new Thickness(0, 0, 4, 0) };
        language.Bind(Visual.IsVisibleProperty, new Binding(nameof(SalutationTitleRow.ShowLanguage)));
        language.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(SalutationTitleRow.Languages)));
        // TwoWay sends the picked item through the Lang setter, which drops null and unchanged
        // values.
        language.Bind(SelectingItemsControl.SelectedItemProperty,
            new Binding(nameof(SalutationTitleRow.Lang)) { Mode = BindingMode.TwoWay });
        grid.Children.Add(language);

        grid.Children.Add(CreateTextCell(1, nameof(SalutationTitleRow.Title)));
        grid.Children.Add(CreateTextCell(2, nameof(SalutationTitleRow.Male)));
        grid.Children.Add(CreateTextCell(3, nameof(SalutationTitleRow.Female)));
        grid.Children.Add(CreateCheckCell(4, nameof(SalutationTitleRow.Ignore)));
        grid.Children.Add(CreateCheckCell(5, nameof(SalutationTitleRow.Keep)));

        return grid;
    }

    private static TextBox CreateTextCell(int column, string path)
    {
        var box = new TextBox { Margin = new Thickness(0, 0, 4, 0) };
        Grid.SetColumn(box, column);
        // LostFocus means the model setter, and so the edit callback, runs once when focus leaves
        // the box, not on every keystroke.
        box.Bind(TextBox.TextProperty, new Binding(path)
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
        });
        return box;
    }

    private static CheckBox CreateCheckCell(int column, string path)
    {
        var check = new CheckBox();
        Grid.SetColumn(check, column);
        check.Bind(ToggleButton.IsCheckedProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        return check;
    }
}

public sealed class SalutationNameRow : INotifyPropertyChanged
{
    private readonly Action<SalutationNameRow> _changed;
    private int _genderIndex;

    public SalutationNameRow(string name, IReadOnlyList<string> genders, int genderIndex,
        Action<SalutationNameRow> changed)
    {
        Name = name;
        Genders = genders;
        _genderIndex = genderIndex;
        _changed = changed;
    }

    public string Name { get; }
    public IReadOnlyList<string> Genders { get; }

    public int GenderIndex
    {
        get => _genderIndex;
        set
        {
            // Out-of-range or unchanged values are ignored; with three genders, -1 and 3 are both
            // rejected, and neither the callback nor the notification fires.
            if (value < 0 || value >= Genders.Count || value == _genderIndex) return;
            _genderIndex = value;
            _changed(this);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GenderIndex)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}

public sealed class SalutationTitleRow : INotifyPropertyChanged
{
    private readonly Action<SalutationTitleRow> _changed;
    private string _lang;
    private string _title = string.Empty;
    private string _male = string.Empty;
    private string _female = string.Empty;
    private bool _ignore;
    private bool _keep;

    public SalutationTitleRow(IReadOnlyList<string> languages, bool showLanguage,
        Action<SalutationTitleRow> changed)
    {
        Languages = languages;
        ShowLanguage = showLanguage;
        _changed = changed;
    }

    public IReadOnlyList<string> Languages { get; }
    public bool ShowLanguage { get; }

    public bool IsNew { get; set; }
    public (string Lang, string Title)? Original { get; set; }

    internal void Load(string lang, string title, string male, string female, bool ignore, bool keep)
    {
        // Fields are written directly, so filling a row raises no callback and no notification and
        // is not counted as an edit.
        _lang = lang;
        _title = title;
        _male = male;
        _female = female;
        _ignore = ignore;
        _keep = keep;
    }

    /// <summary>
    /// Updates the binding without calling the edit callback, the reverse of the Lang setter.
    /// </summary>
    internal void SetLang(string lang)
    {
        _lang = lang;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Lang)));
    }

    public string Lang
    {
        get => _lang;
        set
        {
            // A null selection is dropped. Valid changes call the callback but raise no
            // PropertyChanged.
            if (value == null || value == _lang) return;
            _lang = value;
            _changed(this);
        }
    }

    public string Title
    {
        get => _title;
        // Null input is stored as an empty string, so these fields stay non-null after an edit.
        set => Set(ref _title, value ?? string.Empty);
    }

    public string Male
    {
        get => _male;
        set => Set(ref _male, value ?? string.Empty);
    }

    public string Female
    {
        get => _female;
        set => Set(ref _female, value ?? string.Empty);
    }

    public bool Ignore
    {
        get => _ignore;
        set => Set(ref _ignore, value);
    }

    public bool Keep
    {
        get => _keep;
        set => Set(ref _keep, value);
    }

    private void Set<TValue>(ref TValue field, TValue value)
    {
        // Equal values return early, so re-setting the same value calls no callback. This helper
        // never raises PropertyChanged.
        if (EqualityComparer<TValue>.Default.Equals(field, value)) return;
        field = value;
        _changed(this);
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
