using System.Collections.Generic;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>One record of a phone source: its numbers, its display name and, if configured, its area code values.</summary>
public sealed record PhoneRecord(IReadOnlyList<string> Numbers, string Name, IReadOnlyList<string>? Area = null);
