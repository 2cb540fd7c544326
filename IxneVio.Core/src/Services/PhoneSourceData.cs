using System.Collections.Generic;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>What a phone source delivered: the column names and the records built from its rows.</summary>
public sealed record PhoneSourceData(IReadOnlyList<string> Columns, IReadOnlyList<PhoneRecord> Records);
