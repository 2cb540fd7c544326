/*
 * Handles editing meeting types and reading the suggestion form in the meeting suggestion window.
 * EditTypesAsync shows the type editor as a dialog and puts the returned list into _types. It
 * refills the type box, keeping the chosen type, and saves the list into the stored app options
 * unless the window only edits settings. ReadOptionsAsync checks the form and collects all
 * controls into one MeetingSuggestionOptions, or warns and returns null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    public partial class MeetingSuggestionWindow : Window
    {
        /// <summary>
        /// A list entry with an Id and a shown Text; ToString returns Text so the entry shows its
        /// label without a template. In the target box, ReadOptionsAsync reads an empty Id as not
        /// entering the meeting.
        /// </summary>
        private sealed record Choice(string Id, string Text)
        {
            public override string ToString() => Text;
        }

        /// <summary>Eine Listenzeile: Haken zum Auswählen, daneben die Beschriftung.</summary>
        private static IDataTemplate CheckRowTemplate { get; } = new FuncDataTemplate<object>((_, _) => new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            Children =
            {
                new CheckBox
                {
                    // Zero width and padding keep the box tight beside its label. The two-way
                    // binding writes the tick back, so items need a settable IsSelected and a
                    // Text.
                    MinWidth = 0,
                    Padding = new Thickness(0),
                    VerticalAlignment = VerticalAlignment.Center,
                    [!ToggleButton.IsCheckedProperty] = new Binding("IsSelected") { Mode = BindingMode.TwoWay }
                },
                new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    [!TextBlock.TextProperty] = new Binding("Text")
                }
            }
        });

        private async Task EditTypesAsync()
        {
            if (_session == null || !_loaded)
                return;

            var types = await new MeetingTypesWindow(_types, _locations).ShowDialog<List<MeetingType>?>(this);
            // Null means the dialog was closed without accepting, so the current types stay.
            if (types == null)
                return;

            // The selected Id is read before _types is replaced, so FillTypes can select the same
            // type in the new list; with no selection it is empty.
            var keep = (TypeBox.SelectedItem as MeetingType)?.Id ?? string.Empty;
            _types = types;
            FillTypes(keep);

            // Die Liste gehört den Einstellungen — sofort festhalten, je Konto-Datenkern.
            if (_settingsOnly)
                return;

            try
            {
                var options = await AppOptions.LoadAsync(_session.Store);
                // Loading the options first keeps the other stored settings; only the type list is
                // replaced, with a clone of each type.
                options.MeetingSuggestions.Types = _types.Select(t => t.Clone()).ToList();
                await options.SaveAsync(_session.Store);
            }
            catch (Exception ex)
            {
                await Dialogs.ErrorAsync(this, L.T("Termintypen speichern"), ex);
            }
        }

        private async Task<MeetingSuggestionOptions?> ReadOptionsAsync()
        {
            var boxes = DayBoxes;
            if (!boxes.Any(b => b.IsChecked == true))
            {
                await WarnAsync(L.T("Bitte mindestens einen Wochentag auswählen."), MondayBox);
                return null;
            }

            // SelectedIndex is -1 when nothing is chosen, which is clamped to the first duration.
            // A window shorter than one meeting is refused, e.g. 30 minutes between the times
            // against a 45-minute duration.
            var duration = DurationValues[Math.Max(0, DurationBox.SelectedIndex)];
            if (Minutes(ToTime) - Minutes(FromTime) < duration)
            {
                await WarnAsync(L.T("Zwischen „von“ und „bis“ muss mindestens die Dauer eines Termins liegen."), ToTime);
                return null;
            }

            var target = TargetBox.SelectedItem as Choice;
            // Empty number boxes fall back to 0 days ahead, a 1-day range and 1 suggestion. Day
            // box index d is cast to DayOfWeek, so DayBoxes must start with Sunday.
            var options = new MeetingSuggestionOptions
            {
                CalendarIds = _busy.Where(b => b.Item1.IsChecked == true).Select(b => b.Item2).ToList(),
                DoNotEnter = target == null || target.Id.Length == 0,
                TargetCalendarId = target?.Id ?? string.Empty,
                StartDays = (int)(StartBox.Value ?? 0),
                RangeDays = (int)(RangeBox.Value ?? 1),
                Count = (int)(CountBox.Value ?? 1),
                DurationMinutes = duration,
                Hours = _hours,
                Days = Enumerable.Range(0, 7).Where(d => boxes[d].IsChecked == true).Select(d => (DayOfWeek)d).ToList(),
                FromMinutes = Minutes(FromTime),
                ToMinutes = Minutes(ToTime),
                Locations = _locations.ToList(),
                Types = _types.Select(t => t.Clone()).ToList(),
                TypeId = (TypeBox.SelectedItem as MeetingType)?.Id ?? string.Empty,
                BeforeMinutes = (int)(BeforeBox.Value ?? 0),
                AfterMinutes = (int)(AfterBox.Value ?? 0),
                Location = LocationText,
                Online = (OnlineBox.SelectedItem as OnlineChoice)?.Provider ?? OnlineMeetingProvider.None,
                IntroText = CustomText(IntroBox, MeetingSuggestions.DefaultIntro),
                OutroText = CustomText(OutroBox, MeetingSuggestions.DefaultOutro)
            };
            return options;
        }
    }
}
