using Avalonia.Controls;
using Avalonia.LogicalTree;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

public sealed class LanguageSwitchTests : IDisposable
{
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    /// <summary>
    /// After switching to English every entry of the main window's menu bar reads differently from the German one,
    /// starting with "_File" (the language list itself shows each language's own name and is left out).
    /// </summary>
    [Fact]
    public async Task Main_menu_is_English_after_switching_language()
    {
        UseFolder(_folder);
        try
        {
            var (german, english) = await TestAppBuilder.Session.Dispatch(() =>
            {
                var german = MenuHeaders(new MainWindow());
                L.SetLanguage("en");
                return OpenMainWindowAsync(DefaultProfile(), new MainWindow(), async (window, session) =>
                {
                    await window.AttachAsync(session, offerAccounts: false);
                    return (german, MenuHeaders(window));
                });
            }, CancellationToken.None);

            Assert.Equal(["_File", "_View", "_Tools", "_Help"], english.Take(4));
            Assert.Equal(german.Count, english.Count);
            Assert.All(german.Zip(english), pair => Assert.NotEqual(pair.First, pair.Second));
        }
        finally
        {
            L.SetLanguage("de");
        }
    }

    /// <summary>The headers of the menu bar: the top entries first, then every entry below them in order.</summary>
    static List<string> MenuHeaders(MainWindow window)
    {
        var top = window.GetLogicalDescendants().OfType<Menu>().First().Items.OfType<MenuItem>().ToList();
        return top.Select(i => (string)i.Header!)
            .Concat(top.SelectMany(i => i.GetLogicalDescendants().OfType<MenuItem>())
                .Where(i => i.Parent is not MenuItem { Name: "MenuLanguage" })
                .Select(i => (string)i.Header!))
            .ToList();
    }
}
