/*
 * Chooses the reader for a phone source by its kind and hands the read to it. A shared dictionary
 * maps each kind to one reader instance. Register adds or replaces entries, IsSupported and
 * ReadAsync look them up, and every access takes a lock on that dictionary. KindName and Describe
 * only build display text for messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Readers per kind of phone source. Further kinds (such as SQL Server or ODBC) can be added
/// with <see cref="Register"/>.
/// </summary>
public static class PhoneSourceReaders
{
    /// <summary>
    /// SQL Server and ODBC start without a reader, so IsSupported is false for them and ReadAsync
    /// throws until a reader is registered.
    /// </summary>
    private static readonly Dictionary<PhoneSourceKind, IPhoneSourceReader> Readers = new()
    {
        [PhoneSourceKind.Csv] = new CsvPhoneSourceReader(),
        [PhoneSourceKind.Excel] = new ExcelPhoneSourceReader(),
        [PhoneSourceKind.MongoDb] = new MongoPhoneSourceReader(),
        [PhoneSourceKind.Contacts] = new ContactsPhoneSourceReader()
    };

    /// <summary>
    /// Replacing an existing kind is allowed; calls to ReadAsync that start afterwards use the new
    /// reader.
    /// </summary>
    public static void Register(PhoneSourceKind kind, IPhoneSourceReader reader)
    {
        lock (Readers)
        {
            Readers[kind] = reader;
        }
    }

    public static bool IsSupported(PhoneSourceKind kind)
    {
        lock (Readers)
        {
            return Readers.ContainsKey(kind);
        }
    }

    public static Task<PhoneSourceData> ReadAsync(ProfileSession session, PhoneSource source, CancellationToken ct)
    {
        IPhoneSourceReader? reader;
        // Only the lookup is locked; the read itself runs outside the lock, so a slow source does
        // not block Register or other reads.
        lock (Readers)
        {
            Readers.TryGetValue(source.Kind, out reader);
        }

        // The method is not async, so a missing reader throws to the caller directly instead of
        // returning a faulted task.
        return (reader ?? throw new NotSupportedException(
                   L.T("Quellen der Art „{0}“ werden auf dieser Plattform nicht unterstützt.", KindName(source.Kind))))
            .ReadAsync(session, source, ct);
    }

    /// <summary>Short name of a source type for messages.</summary>
    public static string KindName(PhoneSourceKind kind) => kind switch
    {
        PhoneSourceKind.Csv => "CSV-Datei",
        PhoneSourceKind.Excel => "Excel-Datei",
        PhoneSourceKind.MongoDb => "MongoDB",
        PhoneSourceKind.SqlServer => L.T("SQL Server"),
        PhoneSourceKind.Odbc => "ODBC",
        PhoneSourceKind.Contacts => "Kontakte",
        _ => kind.ToString()
    };

    /// <summary>Where the numbers come from, for display (file and sheet, database and table, or
    /// the contacts of the profile).</summary>
    public static string Describe(PhoneSource source) => source.Kind switch
    {
        PhoneSourceKind.Csv or PhoneSourceKind.Excel =>
            source.Path + (source.Sheet.Length > 0 ? " › " + source.Sheet : string.Empty),
        PhoneSourceKind.MongoDb => (source.Database.Length > 0 ? source.Database + " › " : string.Empty) + source.Table,
        PhoneSourceKind.SqlServer or PhoneSourceKind.Odbc => source.Table,
        PhoneSourceKind.Contacts => L.T("Kontakte dieses Profils"),
        _ => string.Empty
    };
}
