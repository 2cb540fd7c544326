using System.Collections.Generic;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>A repeated section of a letter template: its variables, the lines between its tags, and the separator.</summary>
public sealed class TemplateBlock
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The variable names of the section.
    /// </summary>
    public List<string> Variables { get; set; } = [];
    /// <summary>
    /// One dictionary for each repetition of the section.
    /// </summary>
    public List<Dictionary<string, string>> Lines { get; set; } = [];
    /// <summary>
    /// The text placed between repetitions.
    /// </summary>
    public string Separator { get; set; } = string.Empty;
}
