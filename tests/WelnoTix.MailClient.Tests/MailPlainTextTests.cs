/*
 * Covers the HTML-to-text conversion for mail bodies and the check that decides whether text
 * counts as HTML. Head content, scripts and comments vanish, while paragraphs and breaks become
 * lines. List items get bullets, table cells are joined by tabs, and entities are decoded.
 */
namespace WelnoTix.MailClient.Tests;

public class MailPlainTextTests
{
    [Fact]
    public void HtmlBecomesReadableText()
    {
        string html = "<html><head><style>p{color:red}</style><title>T</title></head><body>\r\n"
                      + "<p>Hallo&nbsp;Anna,</p>\n<p>Zeile 1<br>Zeile 2</p><ul><li>eins</li><li>zwei</li></ul>"
                      + "<table><tr><td>A</td><td>B</td></tr></table>"
                      + "<p><a href=\"https://example.test/x\">Seite</a> oder <a href=\"mailto:info@example.test\">info@example.test</a> &lt;b&gt;</p>"
                      + "<script>alert(1)</script><!-- verborgen --></body></html>";

        string expected = string.Join(Environment.NewLine,
            "Hallo Anna,", "Zeile 1", "Zeile 2", "• eins", "• zwei", "A\tB",
            "Seite <https://example.test/x> oder info@example.test <b>");
        Assert.Equal(expected, MailPlainText.FromHtml(html));
    }

    /// <summary>
    /// Stray angle brackets or an unknown tag such as bx are not enough; only recognised tags like
    /// b or br make text HTML, and null is not HTML.
    /// </summary>
    [Theory]
    [InlineData("a < b und c > d", false)]
    [InlineData("Text mit <bx> Klammer", false)]
    [InlineData("ein <b>fetter</b> Text", true)]
    [InlineData("Zeile<br/>Zeile", true)]
    [InlineData(null, false)]
    public void IsHtmlNeedsRealTags(string? text, bool expected) => Assert.Equal(expected, MailPlainText.IsHtml(text));

    [Fact]
    public void PlainTextKeepsItsLines()
    {
        Assert.Equal("a" + Environment.NewLine + "b" + Environment.NewLine + "c < d", MailPlainText.FromHtml("a\r\nb\rc < d\n"));
        Assert.Equal("", MailPlainText.FromHtml("  "));
    }
}
