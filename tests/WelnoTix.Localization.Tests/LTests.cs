using WelnoTix.Localization;

namespace WelnoTix.Localization.Tests;

/// <summary>
/// Alle Tests stehen in einer Klasse, weil sie die globale Sprache umstellen; xunit führt die Tests einer
/// Klasse nacheinander aus. Nach jedem Test gilt wieder Deutsch.
/// </summary>
public sealed partial class LTests : IDisposable
{
    public void Dispose() => L.SetLanguage("de");

    [Fact]
    public void SwitchingTheLanguageChangesTranslations()
    {
        L.SetLanguage("de");
        Assert.True(L.IsGerman);
        Assert.Equal("Posteingang", L.T("Posteingang"));

        L.SetLanguage("en");
        Assert.Equal("en", L.Language);
        Assert.Equal("en-US", L.Current.Culture);
        Assert.Equal("Inbox", L.T("Posteingang"));
        Assert.Equal("Remote support with AnyDesk", L.T("Fernwartung mit {0}", "AnyDesk"));
        // Without a translation the German text stays, with its arguments filled in.
        Assert.Equal("Noch 3 Einträge", L.T("Noch {0} Einträge", 3));
        // Without arguments nothing is formatted, so template placeholders survive.
        Assert.Equal("<p>{{Anrede}},</p>", L.T("<p>{{Anrede}},</p>"));
    }

    [Fact]
    public void ContextEntryWinsOverPlainText()
    {
        L.SetLanguage("en");
        Assert.Equal("Insert", L.TC("Registerkarte", "Einfügen"));
        Assert.Equal("Paste", L.T("Einfügen"));
        Assert.Equal("Paste", L.TC("Sonstwo", "Einfügen"));
        L.SetLanguage("fr");
        Assert.Equal("De :", L.TC("Kopfblock", "Von:"));
    }

    [Fact]
    public void UnknownCodesAreNotLanguages()
    {
        Assert.Null(L.Find("xx"));
        Assert.Null(L.Find(""));
        Assert.Null(L.Find(null));
        // System culture names and other spellings find the language.
        Assert.Equal("en", L.Find("en-GB")?.Code);
        Assert.Equal("zh", L.Find("ZH")?.Code);

        L.SetLanguage("en");
        L.SetLanguage(null);
        Assert.Equal("de", L.Language);
    }

    [Fact]
    public void EveryLanguageTranslatesTheSpecialFolders()
    {
        var all = L.AllTranslations("Posteingang");
        Assert.Contains("Posteingang", all);
        Assert.Contains("Inbox", all);
        Assert.DoesNotContain("Drafts", all);
        // Each language ships its own table, so each gives its own name.
        Assert.Equal(L.Languages.Count, all.Count);
        Assert.Equal("Boîte de réception", L.For("fr").T("Posteingang"));
        Assert.Equal("de", L.Language);
    }
}
