/*
 * Tests the importer against two small SQLite files in a temp folder, and against a folder of .htm
 * signatures. The database test reads all items, matches incoming items by name, imports the
 * selected ones and reads the snippets back. The signature test scans one .htm file with its image
 * folder and checks the cleaned, self-contained body.
 */
using System.Text;
using Microsoft.Data.Sqlite;
using WelnoTix.EmClient.Importer.Model;
using WelnoTix.EmClient.Importer.Sources;
using WelnoTix.EmClient.Importer.Target;

namespace WelnoTix.Libraries.Tests;

public class ImporterTests
{
    [Fact]
    public void EmClientDatabaseReadsMatchesAndImports()
    {
        var folder = Directory.CreateTempSubdirectory("emclient").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
        // Row type 0 reads as Signature and type 1 as Snippet. "Zentral" is the only row with a
        // non-null dataSource and is later matched as Locked.
        Execute(Path.Combine(folder, "snippets.dat"),
            "CREATE TABLE Snippets (id INTEGER PRIMARY KEY, uniqueId TEXT, type INTEGER, name TEXT, body TEXT, styles TEXT, dataSource INTEGER)",
            "INSERT INTO Snippets VALUES (1, 'u1', 0, 'Gruß', '<p>Alt<img src=\"a.png\"></p>', '', NULL)",
            "INSERT INTO Snippets VALUES (2, 'u2', 1, 'Zentral', '<p>Server</p>', '', 3)");
        Execute(Path.Combine(folder, "templates.dat"),
            "CREATE TABLE Templates (id INTEGER PRIMARY KEY, uniqueId TEXT, name TEXT, subject TEXT)",
            "CREATE TABLE TemplateContent (parentId INTEGER, body TEXT, styles TEXT)",
            "INSERT INTO Templates VALUES (7, 'u7', 'Angebot', 'Ihr Angebot')",
            "INSERT INTO TemplateContent VALUES (7, '<p>Angebot</p>', 'p{}')");

        var database = new EmClientDatabase(folder);
        var all = database.ReadAll();
        // The image count is 1 for "Gruß" because of its one img tag, and 0 for the others.
        Assert.Equal(["Gruß:Signature:1", "Zentral:Snippet:0", "Angebot:Template:0"],
            all.Select(i => $"{i.Name}:{i.Kind}:{i.ImageCount}"));
        // The template's subject comes from Templates, and its body from TemplateContent through
        // parentId.
        Assert.Equal("Ihr Angebot", all[2].Subject);

        var items = new List<ImportItem>
        {
            new() { Name = "Neu", Kind = ItemKind.Signature, SourceLabel = "t", Body = "<p>x</p>" },
            new() { Name = "gruß", Kind = ItemKind.Signature, SourceLabel = "t", Body = "<p>Neu</p>" },
            new() { Name = "Zentral", Kind = ItemKind.Snippet, SourceLabel = "t" },
        };
        database.MatchAgainstExisting(items);
        // Name matching ignores case: "gruß" finds "Gruß" and is Exists. "Zentral" is Locked, and
        // only the New item starts selected.
        Assert.Equal([ItemStatus.New, ItemStatus.Exists, ItemStatus.Locked], items.Select(i => i.Status));
        Assert.Equal([true, false, false], items.Select(i => i.Selected));
        // The locked item stays not importable even though Selected is set on it next.
        Assert.False(items[2].IsImportable);

        items[1].Selected = items[2].Selected = true;
        var report = database.Import(items);
        // "Neu" is inserted and "gruß" updates row 1. The locked "Zentral" counts as neither
        // inserted, updated nor failed. snippets.dat is copied into the report's backup folder.
        Assert.Equal((1, 1, 0), (report.Inserted, report.Updated, report.Failed));
        Assert.True(File.Exists(Path.Combine(report.BackupFolder!, "snippets.dat")));
        // Ordered by id: row 1 now holds the new body, row 2 is unchanged, and the inserted row
        // comes last.
        Assert.Equal(["<p>Neu</p>", "<p>Server</p>", "<p>x</p>"],
            database.ReadSnippets().OrderBy(e => e.Id).Select(e => e.Body));
    }

    [Fact]
    public void OutlookSignaturesBecomeMailHtmlWithEmbeddedImages()
    {
        var folder = Directory.CreateTempSubdirectory("signatures").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "Büro-Dateien"));
        // These four bytes, written as image001.png, are expected base64-encoded in the body.
        File.WriteAllBytes(Path.Combine(folder, "Büro-Dateien", "image001.png"), [0x89, 0x50, 0x4E, 0x47]);
        // Registers the code-page encodings so that GetEncoding(1252) works on .NET.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        File.WriteAllBytes(Path.Combine(folder, "Büro.htm"), Encoding.GetEncoding(1252).GetBytes(
            "<html><head><meta http-equiv=Content-Type content=\"text/html; charset=windows-1252\">" +
            "<style><!-- p.MsoNormal {margin:0cm;} --></style></head><body lang=DE>" +
            "<p class=MsoNormal>Grüße<o:p></o:p></p><!--[if gte vml 1]><v:shape/><![endif]-->" +
            "<img width=10 src=\"B%C3%BCro-Dateien/image001.png\"></body></html>"));
        // A file starting with ~ is skipped, which is why Scan yields a single item.
        File.WriteAllText(Path.Combine(folder, "~Büro.htm"), "<p>Arbeitsdatei</p>");

        var item = Assert.Single(OutlookSignatureSource.Scan(folder));
        Assert.Equal(("Büro", ItemKind.Signature, null), (item.Name, item.Kind, item.Error));
        Assert.Equal("p.MsoNormal {margin:0cm;}", item.Styles);
        // The head, the o:p tags and the conditional comment are gone. The percent-encoded src is
        // resolved into the image folder and inlined as a data URL.
        Assert.Equal("<p class=MsoNormal>Grüße</p><img width=10 src=\"data:image/png;base64,iVBORw==\">", item.Body);
        Assert.Equal(1, item.ImageCount);
    }

    private static void Execute(string path, params string[] statements)
    {
        // Pooling=False makes disposing the connection release the database file instead of
        // keeping it in a pool.
        using var connection = new SqliteConnection($"Data Source={path};Pooling=False");
        connection.Open();
        foreach (var sql in statements)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }
    }
}
