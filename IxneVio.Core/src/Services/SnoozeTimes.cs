using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The snooze durations offered, as whole minutes, stored in <see cref="AppOptions.SnoozeMinutes"/>.
/// Unset refers to <see cref="DefaultMinutes"/>; an explicit save that reproduces the default writes
/// nothing, so a later change to the default still applies.
/// </summary>
public static class SnoozeTimes
{
    /// <summary>The upper bound of an entry: 999 weeks.</summary>
    public const int MaxMinutes = 10_069_920;

    /// <summary>The shipped presets, from five minutes to one week.</summary>
    public static readonly int[] DefaultMinutes = [5, 10, 15, 30, 60, 120, 240, 1440, 10080];

    /// <summary>The display units in minutes: minute, hour, day, week.</summary>
    public static readonly int[] UnitMinutes = [1, 60, 1440, 10080];

    /// <summary>Clean up a stored value: drop non-positive and oversized entries, remove duplicates, sort ascending; empty refers to <see cref="DefaultMinutes"/>.</summary>
    public static List<int> Normalize(IEnumerable<int>? minutes)
    {
        // A null input counts as empty. Entries of zero or less, and those above MaxMinutes, are
        // dropped. The result is ascending and free of duplicates.
        var result = (minutes ?? []).Where(m => m > 0 && m <= MaxMinutes).Distinct().Order().ToList();
        // Empty input returns a new copy of the defaults, so callers never share the static array.
        return result.Count > 0 ? result : [.. DefaultMinutes];
    }

    /// <summary>The configured durations, normalised; the defaults where none are set.</summary>
    public static List<int> Of(AppOptions options) => Normalize(options.SnoozeMinutes);

    /// <summary>Write to the options dialog's draft: the shipped presets go back out as unset, so a later default change reaches them.</summary>
    public static void Set(AppOptions options, IEnumerable<int> minutes)
    {
        var normalized = Normalize(minutes);
        // The check compares normalised values, so an input of the defaults in any order, or with
        // repeats, is still stored as null.
        options.SnoozeMinutes = normalized.SequenceEqual(DefaultMinutes) ? null : normalized;
    }

    /// <summary>The largest unit that divides the minutes evenly, with the count in it; plain minutes otherwise.</summary>
    public static (int Unit, int Count) Split(int minutes)
    {
        // The loop stops before index 0, which is the fallback. For example, 2880 gives (2, 2), 90
        // gives (0, 90), and 0 gives (3, 0), because 0 divides evenly.
        for (var unit = UnitMinutes.Length - 1; unit > 0; unit--)
            if (minutes % UnitMinutes[unit] == 0)
                return (unit, minutes / UnitMinutes[unit]);
        return (0, minutes);
    }

    /// <summary>
    /// The unit index from Split chooses the wording. A count of 1 uses the singular text.
    /// </summary>
    public static string Format(int minutes)
    {
        var (unit, count) = Split(minutes);
        return unit switch
        {
            3 => count == 1 ? Localization.L.T("1 Woche") : Localization.L.T("{0} Wochen", count),
            2 => count == 1 ? Localization.L.T("1 Tag") : Localization.L.T("{0} Tage", count),
            1 => count == 1 ? Localization.L.T("1 Stunde") : Localization.L.T("{0} Stunden", count),
            _ => count == 1 ? Localization.L.T("1 Minute") : Localization.L.T("{0} Minuten", count),
        };
    }
}
