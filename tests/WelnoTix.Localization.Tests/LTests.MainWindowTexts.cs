namespace WelnoTix.Localization.Tests;

/// <summary>Main-window texts of the mail folder tree and the dictionary offer; a part of <see cref="LTests"/>, since it switches the language.</summary>
public sealed partial class LTests
{
    /// <summary>Every offered language has a row for the favourites header and the dictionary offer (message, buttons, title).</summary>
    [Fact]
    public void MainWindowTextsTranslateInEveryLanguage()
    {
        const string offer = "Für die Rechtschreibprüfung in {0} fehlt das Wörterbuch. Es lässt sich mit diesem Befehl installieren:";
        foreach (var language in L.Languages.Where(l => l.Code != "de"))
        {
            L.SetLanguage(language.Code);
            foreach (var text in new[] { "Favoriten", "Im Terminal installieren", "Jetzt installieren", "Befehl kopieren", "Später", "Rechtschreibprüfung",
                "Das Wörterbuch konnte nicht installiert werden. Bitte den Befehl im Terminal ausführen:" })
                Assert.NotEqual(text, L.T(text));
            Assert.DoesNotContain("Wörterbuch", L.T(offer, "Deutsch"));
            Assert.Contains("Deutsch", L.T(offer, "Deutsch"));
        }
    }
}
