/*
 * Keeps a working copy of the profile's options in private fields and shows it in a tabbed dialog.
 * The session constructor wires each button to a sub-dialog or color picker; a sub-dialog's result
 * replaces its field only when it is non-null, so cancelling one keeps the earlier value. Loading
 * is started by the Opened event through LoadAsync, OK runs SaveAsync, and Cancel closes the
 * window with the result false.
 */
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Controls.Primitives;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Window with the tabbed user options (mail, compose, calendar, server, colors).</summary>
public partial class OptionsWindow : Window {
    private readonly ProfileSession _session;
    private AppOptions _options = new();
    private List<string> _imageSenders = new();
    /// <summary>
    /// Hex color text; empty means no custom color, and the swatch then uses the theme's Accent
    /// brush.
    /// </summary>
    private string _unreadBarColor = string.Empty;
    private readonly List<(DayOfWeek day, string label, TextBox box)> _workHours = new();

    /// <summary>
    /// Each array lists its values in the same order as the items of its combo box, which are
    /// indexed with SelectedIndex.
    /// </summary>
    private static readonly int[] ReminderValues = [0, 5, 10, 15, 30, 60, 120, 1440];
    private static readonly int[] DurationValues = [15, 30, 45, 60, 90, 120];
    private static readonly int[] SlotValues = [15, 30, 60];
    private Dictionary<string, int> _markReadByMailbox = new();
    private MeetingSuggestionOptions _meetingSuggestions;
    /// <summary>
    /// Null until the user edits that list in its dialog; the click handler then seeds the dialog
    /// from defaults (SnoozeTimes.Of, TrustedSchemes, BuildShortcuts).
    /// </summary>
    private List<int>? _snoozeMinutes;
    private List<string>? _linkProtocols;
    private ShortcutMap? _shortcuts;
    private ColorSettings _colors = new();
    private readonly List<ColorRow> _colorRows = new();
    private bool _saving, _colorsUpdating;
    private int _schemeIndex;

    /// <summary>Initializes a new window.</summary>
    public OptionsWindow() {
        InitializeComponent();
    }

    /// <summary>Paints the preview swatch of the unread bar color button.</summary>
    private void UpdateUnreadBarColorButton() {
        // Math.Max turns a SelectedIndex of -1 (no item selected) into 0, so the button stays
        // enabled unless the item at index 2 is chosen: -1 becomes 0 and enables it, 2 disables
        // it.
        UnreadBarColorButton.IsEnabled = Math.Max(0, UnreadMarkerBox.SelectedIndex) != 2;
        // Text that is empty or fails to parse also falls back to the Accent brush.
        IBrush swatch = _unreadBarColor.Length > 0
            && Avalonia.Media.Color.TryParse(_unreadBarColor, out var c)
                ? new SolidColorBrush(c)
                : AppTheme.Brush("Accent");
        UnreadBarColorButton.Content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6,
            Children = {
                new Border { Width = 12, Height = 12, Background = swatch,
                    BorderBrush = AppTheme.Brush("BorderStrong"), BorderThickness = new(1),
                    VerticalAlignment = VerticalAlignment.Center },
                new TextBlock { Text = L.T("Balkenfarbe…"), VerticalAlignment = VerticalAlignment.Center }
            } };
    }

    /// <summary>Initializes the options window bound to the profile.</summary>
    public OptionsWindow(ProfileSession session) : this() {
        // Assigned only here; a window made with the parameterless constructor leaves it unset.
        _session = session;
        UiText.Apply(this);
        MarkReadBox.SelectionChanged += (_, _) => UpdateEnabled();
        ImageSendersButton.Click += async (_, _) => await EditImageSendersAsync();
        MarkReadMailboxesButton.Click += async (_, _) => await EditMarkReadMailboxesAsync();
        UnreadMarkerBox.SelectionChanged += (_, _) => UpdateUnreadBarColorButton();
        // The picker starts at 0 when no valid color is stored. The callback maps an ARGB value of
        // 0 back to an empty string, so choosing 0 resets the bar to the accent color.
        UnreadBarColorButton.Click += (_, _) => ColorChoice.Show(UnreadBarColorButton, this,
            _unreadBarColor.Length > 0 && Avalonia.Media.Color.TryParse(_unreadBarColor, out var c)
                ? ColorChoice.ToArgb(c) : 0,
            L.T("Akzentfarbe des Farbschemas"), argb => {
                var col = Colors2.FromArgb(argb);
                // Only R, G and B go into the hex text, so the alpha of the picked color is not
                // stored.
                _unreadBarColor = argb == 0 ? string.Empty
                    : Services.ColorThemes.ToHex(col.R, col.G, col.B);
                UpdateUnreadBarColorButton();
                return Task.CompletedTask;
            });
        LinkProtocolsButton.Click += async (_, _) => {
            var result = await new LinkProtocolsWindow(_linkProtocols
                ?? ExternalLinks.TrustedSchemes.ToList()).ShowDialog<List<string>?>(this);
            // A null result means the dialog was cancelled, so the previous list is kept.
            if (result != null) _linkProtocols = result;
        };
        ShortcutsButton.Click += async (_, _) => {
            var result = await new ShortcutsWindow(_shortcuts ?? _options.BuildShortcuts())
                .ShowDialog<ShortcutMap?>(this);
            if (result != null) _shortcuts = result;
        };
        MeetingSuggestionsButton.Click += async (_, _) => await EditMeetingSuggestionsAsync();
        SetUpColors();
        SnoozeTimesButton.Click += async (_, _) => {
            var result = await new SnoozeTimesWindow(_snoozeMinutes
                ?? Services.SnoozeTimes.Of(_options)).ShowDialog<List<int>?>(this);
            if (result != null) _snoozeMinutes = result;
        };
        OkButton.Click += async (_, _) => await SaveAsync();
        // Closes without saving; the dialog result is false.
        CancelButton.Click += (_, _) => Close(false);
        // Fields are filled asynchronously once the window opens, not in the constructor.
        Opened += async (_, _) => await LoadAsync();
    }
}
