/*
 * Defines one fixed, ascending set of eight duration values, shared across all window instances.
 */
using Avalonia.Controls;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MeetingSuggestionWindow : Window
{
    /// <summary>
    /// Readonly fixes only the array reference; its elements stay writable.
    /// </summary>
    private static readonly int[] DurationValues = { 15, 30, 45, 60, 90, 120, 180, 240 };
}
