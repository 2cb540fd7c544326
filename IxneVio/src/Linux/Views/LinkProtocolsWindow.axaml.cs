/*
 * Shows an editable list of protocol names: the constructor copies the given names into an
 * observable collection bound to the list, Remove deletes the selected entries, and the dialog
 * closes with the remaining names, or null on Cancel.
 */
namespace WelnoTix.MailClient.IxneVio.Linux.Views;

using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

/// <summary>Lists protocols for which the link prompt has been disabled, so the user can re-enable it.</summary>
public partial class LinkProtocolsWindow : Window
{
    public LinkProtocolsWindow()
    {
        InitializeComponent();
    }

    public LinkProtocolsWindow(IEnumerable<string> protocols) : this()
    {
        UiText.Apply(this);

        foreach (string protocol in protocols)
        {
            _protocols.Add(protocol);
        }

        ProtocolList.ItemsSource = _protocols;
        ProtocolList.SelectionChanged += (_, _) => UpdateEnabled();
        ProtocolList.KeyDown += (_, e) =>
        {
            // Delete acts only while something is selected, mirroring the button state.
            if (e.Key == Key.Delete && RemoveButton.IsEnabled)
            {
                e.Handled = true;
                Remove();
            }
        };
        RemoveButton.Click += (_, _) => Remove();
        // Closes with a new list copied from the collection.
        OkButton.Click += (_, _) => Close(_protocols.ToList());
        CancelButton.Click += (_, _) => Close(null);
        UpdateEnabled();
    }

    private readonly ObservableCollection<string> _protocols = [];

    private void UpdateEnabled()
    {
        RemoveButton.IsEnabled = ProtocolList.SelectedItems?.Count > 0;
    }

    private void Remove()
    {
        // Read before removal so selection can move to the entry that took its place.
        int index = ProtocolList.SelectedIndex;
        foreach (string protocol in (ProtocolList.SelectedItems?.OfType<string>().ToList() ?? []))
            _protocols.Remove(protocol);

        if (_protocols.Count > 0)
            ProtocolList.SelectedIndex = Math.Min(Math.Max(index, 0), _protocols.Count - 1);

        UpdateEnabled();
    }
}
