namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>How a <see cref="MailRibbonGroup"/> is laid out when the ribbon runs out of width.</summary>
internal enum MailRibbonGroupMode
{
    /// <summary>Large buttons with their texts.</summary>
    Normal,

    /// <summary>Small buttons, texts dropped where they do not fit.</summary>
    Compact,

    /// <summary>One button that opens the group's commands.</summary>
    Collapsed,
}
