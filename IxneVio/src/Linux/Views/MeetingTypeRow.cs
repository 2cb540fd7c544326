/*
 * A bindable row of the meeting-type editor whose edits are reported to the owner. Each setter of
 * a text field or of the kind stores the value and raises the change notice through Set. It then
 * calls the callback with the row. CanDelete is only display state and does not call back.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    /// <summary>
    /// Eine bearbeitbare Zeile der Termintyp-Liste; jede Änderung wird gemeldet.
    /// </summary>
    public sealed class MeetingTypeRow : Observable
    {
        private readonly Action<MeetingTypeRow> _changed;
        private OnlineChoice _kind;
        private bool _canDelete;
        private string _name = string.Empty;
        private string _location = string.Empty;
        private string _duration = string.Empty;
        private string _before = string.Empty;
        private string _after = string.Empty;

        public MeetingTypeRow(IReadOnlyList<string> locations, IReadOnlyList<OnlineChoice> kinds,
            Action<MeetingTypeRow> changed)
        {
            Locations = locations;
            Kinds = kinds;
            // The first kind becomes the default, so kinds must not be empty.
            _kind = kinds[0];
            _changed = changed;
        }

        /// <summary>Die Serverbezeichnung eines angelegten Typs, leer bei einer neuen Zeile.</summary>
        public string Id { get; init; }
        public IReadOnlyList<string> Locations { get; }
        public IReadOnlyList<OnlineChoice> Kinds { get; }

        public OnlineChoice Kind
        {
            get => _kind;
            set
            {
                // Null is ignored rather than stored, so IsEmpty can read Kind.Provider.
                if (value == null || _kind == value) return;
                Set(ref _kind, value);
                _changed(this);
            }
        }
        public string Name { get => _name; set => Change(ref _name, value); }
        public string Location { get => _location; set => Change(ref _location, value); }
        public string Duration { get => _duration; set => Change(ref _duration, value); }
        public string Before { get => _before; set => Change(ref _before, value); }
        public string After { get => _after; set => Change(ref _after, value); }
        public bool CanDelete { get => _canDelete; set => Set(ref _canDelete, value); }

        /// <summary>
        /// A row counts as empty when every text is blank or whitespace and no online provider is
        /// chosen.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(Name) && string.IsNullOrWhiteSpace(Location)
            && Kind.Provider == OnlineMeetingProvider.None && string.IsNullOrWhiteSpace(Duration)
            && string.IsNullOrWhiteSpace(Before) && string.IsNullOrWhiteSpace(After);

        private void Change(ref string field, string? value, [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        {
            // A null from the binding is stored as an empty string, so an unchanged value makes no
            // notice and no callback.
            if (value == null) value = string.Empty;
            if (field == value) return;
            // The caller's property name is passed on, so the change notice names the right
            // property.
            Set(ref field, value, name);
            _changed(this);
        }
    }
}
