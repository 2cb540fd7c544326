/*
 * Wraps a mail rule as a list row that fixes its display texts at construction and reports each
 * change of the enabled flag through a callback.
 */
using System;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Eintrag in der Regel-Liste.</summary>
public sealed class RuleRow
{
    private readonly Action<RuleRow> _enabledChanged;
    private bool _enabled;

    public RuleRow(MailRule rule, string account, string summary, Action<RuleRow> enabledChanged)
    {
        Rule = rule;
        // An empty rule name shows the localized placeholder instead.
        Name = rule.Name.Length > 0 ? rule.Name : L.T("(ohne Namen)");
        Account = account;
        Summary = summary;
        // Copied once; the setter never writes back to Rule.Enabled, that is left to the callback.
        _enabled = rule.Enabled;
        _enabledChanged = enabledChanged;
    }

    public MailRule Rule { get; }
    public string Name { get; }
    public string Account { get; }
    public string Summary { get; }

    public bool Enabled
    {
        get => _enabled;
        set
        {
            // Setting the current value again returns early, so the callback runs only on a real
            // change.
            if (_enabled == value) return;
            _enabled = value;
            _enabledChanged?.Invoke(this);
        }
    }
}
