using UglyToad.PdfPig;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Services;

namespace IxneVio.Linux.Tests;

/// <summary>The help files ship with the program, each where its reader looks for it.</summary>
public sealed class HelpFilesTests
{
    [Fact]
    public void Each_help_file_is_found_where_its_reader_looks()
    {
        // F1: the help database beside the program, with a topic for the main window.
        var db = HelpContext.Database;
        Assert.NotNull(db);
        Assert.NotEmpty(HelpRtf.Parse(db.GetRtf("MainForm", "de")));
        Assert.NotNull(db.Find("MainForm#calendarModule"));

        // Hilfe → Handbuch and „Erste Schritte“: real PDF documents.
        foreach (var name in new[] { HelpFiles.HandbookName, HelpFiles.FirstStepsName })
        {
            using var pdf = PdfDocument.Open(HelpFiles.HandbookFile(name));
            Assert.Contains("IxneVio", pdf.GetPage(1).Text);
        }

        // About → „Lizenzen Dritter“.
        Assert.Contains("Avalonia", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "THIRD-PARTY-NOTICES.txt")));
    }
}
