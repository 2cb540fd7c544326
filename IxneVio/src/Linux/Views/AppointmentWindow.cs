/*
 * Declares the fields of an Avalonia window built around a CalendarEvent, with their starting
 * values, and a parameterless constructor that only runs the generated component setup.
 */
using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AppointmentWindow : Window
{
    private readonly AppOptions _options = new();
    private readonly CalendarEvent _event = new();
    /// <summary>
    /// Entries are nullable ints, so this list can hold null alongside numbers.
    /// </summary>
    private readonly List<int?> _reminders = [];
    private readonly List<CalendarChoice> _calendarChoices = [];
    private readonly List<CalendarChoice> _extraCalendars = [];
    private readonly ProfileSession _session;
    private readonly AppointmentEditMode _mode;
    private readonly CalendarEvent _master;
    private readonly DateTime? _occurrenceStartUtc;
    private readonly bool _meeting;
    private List<MailAccount> _googleAccounts = [];
    private List<string> _categories = [];
    private List<Attendee> _savedAttendees = [];
    private bool _isNew;
    private int _shownTab = 1;
    /// <summary>
    /// Both snapshot strings start empty rather than null, so they can be read before anything
    /// assigns them.
    /// </summary>
    private string _snapshot = string.Empty;
    private string _meetingSnapshot = string.Empty;
    /// <summary>
    /// Starts at thirty minutes until other code assigns it.
    /// </summary>
    private TimeSpan _duration = TimeSpan.FromMinutes(30);
    private RecurrencePattern? _recurrence;
    private Importance _importance = Importance.Normal;
    private bool _loading = true;
    private AddressBook? _addressBook;
    /// <summary>
    /// Format "N" gives 32 hex digits without hyphens, made once per window instance.
    /// </summary>
    private readonly string _signatureId = System.Guid.NewGuid().ToString("N");
    /// <summary>
    /// Ordinal comparison makes keys case-sensitive, so "Name" and "name" are separate entries.
    /// </summary>
    private readonly Dictionary<string, string> _variables = new(StringComparer.Ordinal);
    private readonly List<TemplateBlock> _variableBlocks = [];

    private int _bodyEdits;
    private int _savedBodyEdits;
    private bool _bodyLoaded;
    private string? _currentSignature;
    private bool _updatingFont;
    private DateTime _painterClick;
    private bool _remote;
    private bool _private;
    private bool _moreCalendarsAll;
    private bool _closeConfirmed;
    private bool _busy;
    private CancellationTokenSource? _meetCts;
    private Task<bool>? _meetTask;
    private bool _meetLogin;

    public AppointmentWindow()
    {
        // Passing true has the generated method load the window's XAML markup.
        InitializeComponent(true);
    }
}
