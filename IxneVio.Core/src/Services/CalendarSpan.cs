namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Which time span the calendar module's scheduling grid and period navigation cover.</summary>
public enum CalendarSpan
{
    /// <summary>One day.</summary>
    Day,

    /// <summary>Monday through Friday.</summary>
    WorkWeek,

    /// <summary>Monday through Sunday.</summary>
    Week,

    /// <summary>A whole month, as a simple month grid.</summary>
    Month
}
