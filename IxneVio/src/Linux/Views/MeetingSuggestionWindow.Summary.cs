using Avalonia.Controls;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Dialog for the "Terminvorschläge" assistant: the user defines a time window
/// (how soon, a time range, duration, weekdays/hours, target calendar), the
/// assistant finds free slots in the selected calendars, can add a new slot,
/// lets the user preview in the calendar, delete/uncheck individual slots or
/// generate more, and finally enters each checked one as a tentative
/// ("mit Vorbehalt") appointment in the chosen calendar.
/// </summary>
public partial class MeetingSuggestionWindow : Avalonia.Controls.Window
{
}
