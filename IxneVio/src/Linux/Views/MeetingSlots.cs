using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>One row of the suggestion list: the slot plus whether it is ticked.</summary>
public sealed class SlotEntry : Observable
{
    private bool _isChecked = true;

    /// <summary>
    /// Rows start ticked unless the caller passes false.
    /// </summary>
    public SlotEntry(MeetingSlot slot, bool isChecked = true)
    {
        Slot = slot;
        _isChecked = isChecked;
    }

    public MeetingSlot Slot { get; }
    /// <summary>
    /// Formatted anew on every read, but Slot never changes after construction, so the text needs
    /// no change notification.
    /// </summary>
    public string Text => MeetingSuggestions.Format(Slot);

    public bool IsChecked
    {
        get => _isChecked;
        set => Set(ref _isChecked, value);
    }
}

/// <summary>One place the meeting can be: on site or via an online provider.</summary>
public sealed record OnlineChoice(OnlineMeetingProvider Provider, string Text)
{
    /// <summary>
    /// A list control with no item template shows ToString, so this returns the readable label
    /// instead of the record's generated member listing.
    /// </summary>
    public override string ToString() => Text;

    /// <summary>Every provider, starting with on site.</summary>
    public static List<OnlineChoice> All() =>
        Enum.GetValues<OnlineMeetingProvider>()
            .Select(p => p == OnlineMeetingProvider.None
                ? new OnlineChoice(p, L.T("Vor Ort"))
                : new OnlineChoice(p, OnlineMeetings.ChoiceText(p)))
            .ToList();

    /// <summary>Falls back to the first entry for an unknown provider.</summary>
    public static OnlineChoice Find(IReadOnlyList<OnlineChoice> items,
        OnlineMeetingProvider provider) => items.FirstOrDefault(c => c.Provider == provider)
                                           ?? items[0];
}
