/*
 * Shows sender entries in an observable collection bound to the list, removes the selected ones
 * via the button or the Delete key, and closes with a copy of the remaining entries on OK or null
 * on Cancel.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Pflege der Liste vertrauter Bild-Absender: Einträge sehen und entfernen.
/// Hinzugefügt wird über die Hinweisleiste im Lesebereich. Liefert die
/// bearbeitete Liste (oder null bei Abbrechen) zurück.
/// </summary>
public partial class ImageSendersWindow : Window
{
    private readonly ObservableCollection<string> _senders = new();

    public ImageSendersWindow()
    {
        InitializeComponent();
    }

    public ImageSendersWindow(IEnumerable<string> senders) : this()
    {
        UiText.Apply(this);
        foreach (var sender in senders)
            _senders.Add(sender);

        SenderList.ItemsSource = _senders;
        SenderList.SelectionChanged += (_, _) => UpdateEnabled();
        SenderList.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Delete && RemoveButton.IsEnabled)
                Remove();
        };

        RemoveButton.Click += (_, _) => Remove();
        // ToList hands the caller a copy of the remaining entries.
        OkButton.Click += (_, _) => Close(_senders.ToList());
        CancelButton.Click += (_, _) => Close(null);

        UpdateEnabled();
    }

    private void UpdateEnabled()
    {
        // A null SelectedItems yields null, which compares false and disables the button.
        RemoveButton.IsEnabled = SenderList.SelectedItems?.Count > 0;
    }

    private void Remove()
    {
        var anchor = SenderList.SelectedIndex;
        // The snapshot is needed because removing entries changes SelectedItems while it is being
        // enumerated.
        foreach (var sender in (SenderList.SelectedItems?.Cast<string>() ?? Enumerable.Empty<string>()).ToList())
            _senders.Remove(sender);

        if (_senders.Count > 0)
            SenderList.SelectedIndex = Math.Clamp(anchor, 0, _senders.Count - 1);

        UpdateEnabled();
    }
}
