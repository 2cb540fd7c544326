/*
 * Checks the database-free service helpers by calling their static entry points with fixed inputs
 * and asserting exact outputs. The areas covered are recurrence expansion, salutation parsing and
 * building, meeting-link detection, rule matching, template filling, compose text search and
 * insertions, help RTF parsing and simple HTML preparation. Each test builds its own inputs, with
 * no store and no session.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace IxneVio.Core.Tests.Services;

/// <summary>The database-free rules of the core services: recurrence, salutations, meeting links, rules, templates, compose helpers.</summary>
public sealed class ServiceRuleTests
{
    /// <summary>
    /// Five daily occurrences minus the exception on day 2 leave days 0, 1, 3 and 4. The excluded
    /// day still uses up one of the Count of 5, so the series does not grow to day 5.
    /// </summary>
    [Fact]
    public void Recurrence_DailySeriesHonoursCountExceptionAndRange()
    {
        var start = new DateTime(2025, 1, 6, 9, 0, 0, DateTimeKind.Utc);
        var ev = new CalendarEvent
        {
            StartUtc = start, EndUtc = start.AddHours(1),
            Recurrence = new RecurrencePattern { Frequency = RecurrenceFrequency.Daily, Count = 5 },
            ExceptionDatesUtc = { start.AddDays(2) },
        };
        // The window opens a day before the start and runs 30 days, so only Count and the
        // exception limit the result here.
        var all = RecurrenceExpander.Expand(ev, start.AddDays(-1), start.AddDays(30)).Select(o => o.StartUtc).ToList();
        Assert.Equal([start, start.AddDays(1), start.AddDays(3), start.AddDays(4)], all);
        // the range cuts, the count still runs from the series start
        Assert.Equal([start.AddDays(4)], RecurrenceExpander.Expand(ev, start.AddDays(4), start.AddDays(30)).Select(o => o.StartUtc));
    }

    [Fact]
    public void Salutation_PersonFromDisplayName_BuildsFormalAndInformalAndFallsBackForUnknownLanguage()
    {
        var data = new SalutationData
        {
            Names = new(StringComparer.OrdinalIgnoreCase) { ["Anna"] = "F" },
            Titles = [new TitleEntry { Title = "Dr.", Male = "Doktor", Female = "Doktorin" }],
        };
        // The display name splits into title, given name and surname, and the angle-bracket
        // address is dropped. The gender comes from the Names table, whose comparer ignores case.
        var person = Salutations.FromDisplayName("Dr. Anna Huber <anna@example.org>", data);
        Assert.Equal(("Dr.", "Anna", "Huber", NameGender.Female), (person.Title, person.GivenName, person.Surname, person.Gender));
        // Anna is marked F, so the formal German form takes the title's female word and the female
        // greeting.
        Assert.Equal("Sehr geehrte Frau Doktorin Huber!", Salutations.Build(AddressForm.Sie, person, data, "de"));
        Assert.Equal("Liebe Anna!", Salutations.Build(AddressForm.Du, person, data, "de"));
        // the title list holds "Dr." for German only, so English keeps it as written
        Assert.Equal("Dear Dr. Huber,", Salutations.Build(AddressForm.Sie, person, data, "en"));
        // an unknown language gets the German templates; without any name the nameless one
        Assert.Equal("Liebe Anna!", Salutations.Build(AddressForm.Du, person, data, "xx"));
        // An empty person has no name, so the formal greeting without a name is expected.
        Assert.Equal("Sehr geehrte Damen und Herren!", Salutations.Build(AddressForm.Sie, new SalutationPerson(), data, "xx"));
        // L.Find gives null for an unknown language, while L.For still yields a translator that
        // returns the source text unchanged.
        Assert.Null(L.Find("xx"));
        Assert.Equal("Betreff", L.For("xx").T("Betreff"));
    }

    [Fact]
    public void Salutation_HistoryGreetingsDecideFormNameAndLanguage()
    {
        var data = new SalutationData { Titles = [new TitleEntry { Title = "Dr.", Male = "Doktor" }] };
        // The greeting is found after leading line breaks and yields form, gender, title and
        // surname. A text with no greeting line gives null.
        var sie = Salutations.FindGreeting("\r\nSehr geehrter Herr Dr. Maier,\r\nanbei die Unterlagen.", data)!;
        Assert.Equal((AddressForm.Sie, NameGender.Male, "Dr.", "Maier"), (sie.Form, sie.Gender, sie.Title, sie.Name));
        Assert.Null(Salutations.FindGreeting("Anbei die Rechnung.", data));

        var t = new DateTime(2025, 3, 1, 0, 0, 0, DateTimeKind.Utc);
        // The first argument marks own mails. The two own greetings differ, formal on day 0 and
        // informal on day 5, and the expected form is Du.
        List<HistoryMail> mails =
        [
            new(true, t, "Sehr geehrter Herr Dr. Maier,\nbitte um Rückmeldung."),
            new(true, t.AddDays(5), "Lieber Max,\nwie besprochen, danke dir und viele Grüße"),
            new(false, t.AddDays(6), "Hallo Anna,\ndanke für die Unterlagen, ich melde mich."),
        ];
        var result = Salutations.Analyze(mails, data);
        Assert.Equal(AddressForm.Du, result.Form);
        // LastOwnGreeting comes from the day-5 own mail, and LastTheirGreeting from the day-6 mail
        // of the other side.
        Assert.Equal(("Max", NameGender.Male), (result.LastOwnGreeting!.Name, result.LastOwnGreeting.Gender));
        Assert.Equal("Anna", result.LastTheirGreeting!.Name);
        Assert.Equal("de", Salutations.DetectLanguage(mails));
        // An empty history gives no language and an Unknown form.
        Assert.Null(Salutations.DetectLanguage([]));
        Assert.Equal(AddressForm.Unknown, Salutations.Analyze([], data).Form);
    }

    [Fact]
    public void MeetingLinks_FirstLinkInFirstTextWinsAndIsDecoded()
    {
        // The body holds a Zoom anchor whose href has an HTML-encoded ampersand, followed by a
        // plain Teams URL.
        var body = "<p>Einwahl: <a href=\"https://zoom.us/j/123?pwd=a&amp;b=1\">Zoom</a> oder "
                   + "https://teams.microsoft.com/l/meetup-join/19%3a1</p>";
        // Only the first link is returned, with &amp; turned back into &.
        Assert.Equal((OnlineMeetingProvider.Zoom, "https://zoom.us/j/123?pwd=a&b=1"), OnlineMeetings.Detect("", body));
        // The location holds no link, so the body's Meet URL decides the provider.
        Assert.Equal(OnlineMeetingProvider.GoogleMeet, OnlineMeetings.Detect("Ort", "https://meet.google.com/abc-defg-hij").Provider);
        // A URL of no known provider gives None with an empty string, and a null body is accepted.
        Assert.Equal((OnlineMeetingProvider.None, ""), OnlineMeetings.Detect("https://example.org/j/1", null!));
    }

    [Fact]
    public void Rule_ConditionsMustAllMatch_AndARuleWithoutConditionsNeverMatches()
    {
        var item = new MailItem
        {
            FromName = "Buchhaltung", FromAddress = "rechnung@lieferant.example", Subject = "Ihre Rechnung 4711",
            To = [new AddressInfo { Name = "Anna", Address = "anna@example.org" }], Importance = Importance.High,
        };
        // SubjectContains "rechnung" matches "Rechnung" in the subject, so the comparison ignores
        // case. Every set condition holds for this item.
        var rule = new MailRule { FromContains = "lieferant.example", SubjectContains = "rechnung", ToContains = "anna@" };
        Assert.True(RuleEngine.Matches(rule, item));
        // The item has no attachments, so this one extra condition makes the whole rule fail.
        rule.OnlyWithAttachments = true;
        Assert.False(RuleEngine.Matches(rule, item));
        // A rule with no condition set matches nothing unless AllMessages is set.
        Assert.False(RuleEngine.Matches(new MailRule(), item));
        Assert.True(RuleEngine.Matches(new MailRule { AllMessages = true }, item));
    }

    [Fact]
    public void Template_VariablesAndRepeatedBlocksAreFilled_UnknownOnesStay()
    {
        // The part between the BEGIN and END comments is repeated once per block line. {{Fehlt}}
        // has no value anywhere.
        const string text = "Hallo {{Name}}!\n<!-- {{BEGIN:Pos}} -->- {{Artikel}} ({{Name}})\n<!-- {{END:Pos}} -->{{Fehlt}}";
        // Artikel, which is used only inside the block, is not listed, and Name is listed once
        // even though it also appears in the block.
        Assert.Equal(["Name", "Fehlt"], TemplateVariables.VariableNames(text));
        var block = TemplateVariables.BlockNames(text).Single();
        Assert.Equal("Pos", block.Name);
        Assert.Equal(["Artikel", "Name"], block.Variables);
        // The first line has no Name, so the global value fills it. The second line brings its own
        // Name.
        block.Lines = [new() { ["Artikel"] = "Tee" }, new() { ["Artikel"] = "Brot", ["Name"] = "Becker" }];
        var filled = TemplateVariables.Replace(text, new Dictionary<string, string> { ["Name"] = "Anna & Co" }, [block], encode: true);
        // With encode set, values are HTML-encoded (& becomes &amp;). The block markers disappear,
        // and the unknown variable stays as written.
        Assert.Equal("Hallo Anna &amp; Co!\n- Tee (Anna &amp; Co)\n- Brot (Becker)\n{{Fehlt}}", filled);
    }

    [Fact]
    public void ComposeTextSearch_FindsWholeWordsAcrossNbspWrapsAndReplaces()
    {
        // The second match is joined by a no-break space and written in lower case. Testlauf is
        // not a whole word, so it never matches.
        const string text = "Ein Test, ein\u00A0test und Testlauf.";
        var query = new TextSearchQuery("ein test", MatchCase: false, WholeWord: true);
        var first = TextSearch.Find(text, query, 0, 0, false, out var start, out var length);
        Assert.Equal((new TextSearchResult(0, 2, false), 0, 8), (first, start, length));
        // Starting from the second match (offset 10, length 8), the next find goes back to offset
        // 0 and the third value turns true.
        var wrapped = TextSearch.Find(text, query, 10, 8, false, out start, out _);
        Assert.Equal((new TextSearchResult(0, 2, true), 0), (wrapped, start));
        Assert.True(TextSearch.IsMatch("Ein Test", query));
        Assert.False(TextSearch.IsMatch("xEin Test", query));
        // Both whole-word matches are replaced, and count reports 2.
        Assert.Equal("X, X und Testlauf.", TextSearch.ReplaceAll(text, query, "X", out var count));
        Assert.Equal(2, count);
        // ParseResult reads the three values from a quoted slash-separated string, with 1 for
        // true. A JSON null gives None.
        Assert.Equal(new TextSearchResult(2, 17, true), TextSearch.ParseResult("\"2/17/1\""));
        Assert.Equal(TextSearchResult.None, TextSearch.ParseResult("null"));
        Assert.EndsWith("window.dcFind.find(\"a\\u0022b\",false,true)", TextSearch.FindCall(new TextSearchQuery("a\"b", false, false), true));
    }

    [Fact]
    public void ComposeInsertions_TagsAreCleanedAndUnsafeInputRefused()
    {
        // Surrounding spaces are trimmed, the inner space becomes an underscore and the
        // exclamation mark is dropped.
        Assert.Equal("<a id=\"Kapitel_1\" name=\"Kapitel_1\"></a>", ComposeInsertions.Bookmark(" Kapitel 1! ", out var cleaned));
        Assert.Equal("Kapitel_1", cleaned);
        // A name with nothing usable left gives no bookmark.
        Assert.Null(ComposeInsertions.Bookmark("!!", out _));
        Assert.Null(ComposeInsertions.ImageFromUrl("javascript:alert(1)"));
        Assert.Equal("<img src=\"https://example.org/a.png?x=1&amp;y=2\" style=\"max-width:100%\">", ComposeInsertions.ImageFromUrl("example.org/a.png?x=1&y=2"));
        // Plain text is HTML-encoded with line breaks as <br>. HTML keeps only the body content
        // and drops the script.
        Assert.Equal("Hallo<br>&lt;b&gt;", ComposeInsertions.TextFromFile("a.txt", "Hallo\n<b>"));
        Assert.Equal("<p>x</p>", ComposeInsertions.TextFromFile("a.html", "<html><body><p>x</p><script>y</script></body></html>"));
        // Whitespace-only text gives no drop cap.
        Assert.Null(ComposeInsertions.DropCap("   "));
    }

    [Fact]
    public void HelpRtf_WindowsCharactersAndUnicodeFallbacksAreReadOnce()
    {
        var run = HelpRtf.Parse("{\\rtf1\\ansi \\'84Gr\\'fc\\'dfe\\'93 \\u8364\\'80 5\\par}").Single().Runs.Single();
        Assert.Equal("\u201EGrüße\u201C € 5", run.Text);
    }

    [Fact]
    public void SimpleHtml_ColoursCellsAndKeepsBodyText()
    {
        const string text = "<p>Background: the project started in May.</p>";
        // A paragraph that begins with "Background:" must pass through unchanged, so only style
        // attributes are rewritten, not body text.
        Assert.Equal(text, SimpleHtml.Prepare(text));
        // The background shorthand keeps only its colour, written as background-color; the image
        // URL is dropped.
        Assert.Equal("<td style=\"color:red;background-color:#0f62fe\">", SimpleHtml.Prepare("<td style=\"color:red;background:#0f62fe url(x.png)\">"));

        // Each cell takes the bgcolor of its nearest row. "in" gets the nested row's green, and C
        // gets the outer red again once the inner table has closed.
        var html = SimpleHtml.Prepare("<table><tr bgcolor=\"#ff0000\"><td>A</td><td><table><tr bgcolor=\"#00ff00\"><td>in</td></tr></table></td><td>C</td></tr></table>");
        Assert.Contains("<td style=\"background-color:#00ff00\">in", html);
        Assert.Contains("<td style=\"background-color:#ff0000\">C", html);
    }
}
