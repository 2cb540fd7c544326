/*
 * Reads all rows of a SQL Server or ODBC table or query as text and passes the column names and
 * rows to PhoneSourceFields.FromTable. Register installs one instance per source kind. ReadAsync
 * validates the source and unprotects the connection string. It then picks the connection type
 * from the kind, runs either the given statement or a SELECT over the table name, and converts
 * each non-null value to text through Text.
 */
using System.Data.Odbc;
using System.Data.Common;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization;
using Microsoft.Data.SqlClient;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>Liest eine Tabelle oder Abfrage aus einer SQL-Server- oder
/// ODBC-Datenbank als Quelle für Rufnummern.</summary>
internal sealed class DbPhoneSourceReader : IPhoneSourceReader
{
    /// <summary>
    /// Used as the command timeout in seconds, so a statement that runs longer fails.
    /// </summary>
    private const int TimeoutSeconds = 60;

    /// <summary>Meldet den Leser für Datenbank- und ODBC-Quellen an.</summary>
    public static void Register()
    {
        PhoneSourceReaders.Register(PhoneSourceKind.SqlServer, new DbPhoneSourceReader());
        PhoneSourceReaders.Register(PhoneSourceKind.Odbc, new DbPhoneSourceReader());
    }

    public async Task<PhoneSourceData> ReadAsync(
        ProfileSession session, PhoneSource source, CancellationToken ct)
    {
        PhoneSourceFields.Validate(source);
        var connectionString = SecretProtector.Unprotect(source.ProtectedConnectionString);
        // An empty unprotected string stops the read before any connection is attempted.
        if (connectionString.Length == 0)
        {
            throw new InvalidOperationException(
                L.T("Es ist keine Verbindungszeichenfolge angegeben (oder sie wurde auf einem anderen Gerät gespeichert)."));
        }

        var table = source.Table.Trim();
        if (table.Length == 0)
        {
            throw new InvalidOperationException(L.T("Es ist keine Tabelle oder Abfrage angegeben."));
        }

        // Any kind other than Odbc, SqlServer included, uses SqlConnection.
        var sqlForm = source.Kind != PhoneSourceKind.Odbc;
        await using DbConnection connection = sqlForm
            ? new SqlConnection(connectionString)
            : new OdbcConnection(connectionString);

        await connection.OpenAsync(ct).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // Example: "Kontakte" becomes "SELECT * FROM Kontakte", while "select Nummer from
        // Kontakte" runs unchanged.
        command.CommandText = IsQuery(table) ? table : "SELECT * FROM " + table;
        command.CommandTimeout = TimeoutSeconds;

        await using var reader = await command.ExecuteReaderAsync(ct).ConfigureAwait(false);
        // Names come in ordinal order, and each row is filled by the same ordinals, so cells line
        // up with columns.
        var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
        var rows = new List<string?[]>();
        while (await reader.ReadAsync(ct).ConfigureAwait(false))
        {
            var row = new string?[reader.FieldCount];
            for (var i = 0; i < row.Length; i++)
            {
                // Database nulls stay null, unlike a null object passed to Text, which yields an
                // empty string.
                row[i] = reader.IsDBNull(i) ? null : Text(reader.GetValue(i));
            }

            rows.Add(row);
        }

        return PhoneSourceFields.FromTable(source, columns, rows);
    }

    /// <summary>
    /// Text that starts with "select ", "with " or "exec " in any case, or that contains a line
    /// break, counts as a statement; anything else counts as a table name.
    /// </summary>
    private static bool IsQuery(string text) =>
        text.StartsWith("select ", StringComparison.OrdinalIgnoreCase)
        || text.StartsWith("with ", StringComparison.OrdinalIgnoreCase)
        || text.StartsWith("exec ", StringComparison.OrdinalIgnoreCase)
        || text.Contains('\n');

    /// <summary>
    /// The decimal case comes before IFormattable because decimal also implements it. A decimal
    /// with no fraction prints without decimals, so 4915112345678.00m gives "4915112345678", while
    /// 1.5m stays "1.5".
    /// </summary>
    private static string Text(object? value) => value switch
    {
        double d => PhoneSourceFields.NumberText(d),
        float f => PhoneSourceFields.NumberText(f),
        decimal m => m % 1 == 0
            ? m.ToString("0", System.Globalization.CultureInfo.InvariantCulture)
            : m.ToString(System.Globalization.CultureInfo.InvariantCulture),
        IFormattable number => number.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => value?.ToString() ?? string.Empty
    };
}
