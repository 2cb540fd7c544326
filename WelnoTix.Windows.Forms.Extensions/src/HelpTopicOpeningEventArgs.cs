namespace WelnoTix.Windows.Forms.Extensions;

/// <summary>
/// Passed when a help topic is requested: set Handled if an area was opened
/// instead of the help.
/// </summary>
/// <param name="formName">The form name from the topic key.</param>
/// <param name="controlName">The control name from the topic key, possibly empty.</param>
public class HelpTopicOpeningEventArgs(string formName, string controlName) : EventArgs
{
    /// <summary>Name of the requested form.</summary>
    public string FormName { get; } = formName;

    /// <summary>Name of the requested control, or empty for the whole form.</summary>
    public string ControlName { get; } = controlName;

    /// <summary>The area was opened; the help window is not shown.</summary>
    public bool Handled { get; set; }
}
