/*
 * Asks the user for missing template variables and lets them edit data lines for repeated blocks.
 * The constructor adds one label and text box per name to a grid and copies each block. It also
 * hides the sections and grid rows that have nothing to show. Choosing a block, or adding or
 * removing a line, rebuilds the line editor from that block's Lines, and every text box writes its
 * edits straight back into its line. OK closes the window with the plain values and the copied
 * blocks as the result, while Cancel closes it with null.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Avalonia;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Fragt fehlende Template-Variablen in einem Dialog ab. Für wiederholte Blöcke lassen sich
/// Datenzeilen ergänzen oder entfernen.
/// </summary>
public partial class MissingVariablesWindow : Window
{
    /// <summary>
    /// Each name is paired with its text box in the order the names were passed in, and the first
    /// box gets focus when the window opens.
    /// </summary>
    private readonly List<(string Name, TextBox Value)> _values = new();
    private readonly List<TemplateBlock> _blocks = new();

    // Für den Designer ohne Kontext.
    public MissingVariablesWindow() => InitializeComponent();

    public MissingVariablesWindow(IReadOnlyList<string> names, IReadOnlyList<TemplateBlock> blocks)
        : this()
    {
        UiText.Apply(this);
        foreach (var name in names)
        {
            VariablesGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var label = new TextBlock { Text = name, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Margin = new Avalonia.Thickness(0, 0, 8, 0), TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis };
            ToolTip.SetTip(label, "{{" + name + "}}");
            var box = new TextBox { Margin = new Avalonia.Thickness(0, 2) };
            Grid.SetRow(label, VariablesGrid.RowDefinitions.Count - 1);
            Grid.SetRow(box, VariablesGrid.RowDefinitions.Count - 1);
            Grid.SetColumn(box, 1);
            VariablesGrid.Children.Add(label);
            VariablesGrid.Children.Add(box);
            _values.Add((name, box));
        }

        // Each block is rebuilt from its name, a list copy of its variables and its separator; its
        // Lines are not taken over from the input.
        foreach (var block in blocks)
            _blocks.Add(new TemplateBlock { Name = block.Name, Variables = block.Variables.ToList(), Separator = block.Separator });
        var hasValues = _values.Count > 0;
        var hasBlocks = _blocks.Count > 0;
        VariablesCaption.IsVisible = VariablesBorder.IsVisible = hasValues;
        RepeatedHeader.IsVisible = LinesBorder.IsVisible = hasBlocks;
        // Rows 1 and 3 of the body grid hold the variables and lines sections, and a zero height
        // collapses an empty one so the other gets the space; with no names, only row 3 keeps its
        // star height.
        BodyGrid.RowDefinitions[1].Height = hasValues ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        BodyGrid.RowDefinitions[3].Height = hasBlocks ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

        BlockBox.ItemsSource = _blocks.Select(b => b.Name).ToList();
        BlockBox.SelectionChanged += (_, _) => ShowLines();
        AddLineButton.Click += (_, _) =>
        {
            var block = CurrentBlock;
            if (block is null)
                return;
            // A new line maps every variable of the block to an empty string with ordinal,
            // case-sensitive keys, and the editor is redrawn to show it.
            block.Lines.Add(block.Variables.ToDictionary(v => v, _ => string.Empty, System.StringComparer.Ordinal));
            ShowLines();
        };
        // Setting index 0 raises SelectionChanged, which draws the first block's lines; without
        // blocks the index is never set and CurrentBlock stays null.
        if (hasBlocks)
            BlockBox.SelectedIndex = 0;

        OkButton.Click += (_, _) => Close(Result());
        CancelButton.Click += (_, _) => Close(null);
        Opened += (_, _) =>
        {
            if (_values.Count > 0)
                _values[0].Value.Focus();
        };
    }

    /// <summary>
    /// Null when nothing is selected (index -1) or the index lies outside the copied blocks.
    /// </summary>
    private TemplateBlock? CurrentBlock =>
        BlockBox.SelectedIndex >= 0 && BlockBox.SelectedIndex < _blocks.Count ? _blocks[BlockBox.SelectedIndex] : null;

    /// <summary>Blendet die ausgefüllten Datenzeilen des gerade gewählten Blocks ein.</summary>
    private void ShowLines()
    {
        // Each call rebuilds the whole editor, and without a current block the panel simply stays
        // empty.
        LinesPanel.Children.Clear();
        var block = CurrentBlock;
        if (block is null)
            return;

        // Überschrift der Variablen dieses Blocks.
        var headers = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 4 };
        foreach (var variable in block.Variables)
            headers.Children.Add(new TextBlock { Text = variable, Width = 150, FontWeight = Avalonia.Media.FontWeight.SemiBold, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis });
        LinesPanel.Children.Add(headers);

        foreach (var line in block.Lines)
        {
            var row = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 4 };
            foreach (var variable in block.Variables)
            {
                // A variable missing from the line shows as empty text.
                var box = new TextBox { Width = 150, Text = line.TryGetValue(variable, out var v) ? v : string.Empty };
                var name = variable;
                // Every change is written into this line's dictionary under the column's variable,
                // so the edits are already in place when Result runs.
                box.TextChanged += (_, _) => line[name] = box.Text ?? string.Empty;
                row.Children.Add(box);
            }
            var remove = new Button { Classes = { "ribbonsmall" }, Content = new SymbolIcon { Symbol = Symbol.Delete, FontSize = 14 } };
            ToolTip.SetTip(remove, L.T("Entfernen"));
            remove.Click += (_, _) =>
            {
                // Drops this line object from the block and redraws, so its boxes disappear too.
                block.Lines.Remove(line);
                ShowLines();
            };
            row.Children.Add(remove);
            LinesPanel.Children.Add(row);
        }
    }

    private MissingVariablesResult Result()
    {
        var result = new MissingVariablesResult();
        // Empty boxes yield empty strings rather than null, and the blocks go out with the lines
        // edited in this dialog.
        foreach (var (name, box) in _values)
            result.Values[name] = box.Text ?? string.Empty;
        result.Blocks.AddRange(_blocks);
        return result;
    }
}
