/*
 * Parses the server descriptions used during account setup and checks the values derived from
 * them. HarborServerInfo comes from JSON and OidcMetadata is checked against the expected issuer;
 * HarborAuth applies a description to a MailAccount and picks the newer refresh token by
 * timestamp. ServerDiscovery.ParseAutoconfig reads autoconfig XML and substitutes the login name.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;

namespace IxneVio.Core.Tests.Sync;

/// <summary>Server descriptions read during account setup (MySecureHarbor, autoconfig).</summary>
public class DiscoveryTests
{
    /// <summary>
    /// Base address that relative URLs in a description resolve against; for example,
    /// "/jmap/session" becomes the same host plus that path.
    /// </summary>
    private static readonly Uri Source = new("https://ixnevio.test/.well-known/mysecureharbor");

    [Fact]
    public void Harbor_DescriptionNeedsASecureIssuerAndConfiguresTheAccount()
    {
        var info = HarborServerInfo.Parse("""
            {"issuer":"http://127.0.0.1:8084/","nativeClientId":"ixnevio",
             "jmap":{"sessionUrl":"/jmap/session"},
             "imap":{"host":"127.0.0.1","port":1143,"security":"starttls"},"smtp":{"host":"127.0.0.1","port":1587}}
            """, Source);
        // The trailing slash of the issuer is dropped. An http issuer on the loopback address is
        // accepted here, but the http issuer on another host in the next line throws.
        Assert.Equal("http://127.0.0.1:8084", info.Issuer);
        Assert.Equal("https://ixnevio.test/jmap/session", info.JmapSessionUrl);
        Assert.Throws<FormatException>(() => HarborServerInfo.Parse("""{"issuer":"http://harbor.example","nativeClientId":"x"}""", Source));
        // Metadata whose issuer differs from the expected one is rejected.
        Assert.Throws<FormatException>(() => OidcMetadata.Parse("""{"issuer":"https://other.example"}""", info.Issuer));

        var imap = new MailAccount { EmailAddress = "alice@ixnevio.test" };
        // An empty clientId leaves nativeClientId in place, which is why HarborClientId is
        // "ixnevio" below.
        HarborAuth.Configure(imap, info, imap: true, clientId: "");
        Assert.True(HarborAuth.UsesHarbor(imap));
        // Configuring alone signs nothing in; the account only uses Harbor until a token exists.
        Assert.False(HarborAuth.IsSignedIn(imap));
        Assert.Equal((AccountKind.Imap, "127.0.0.1", 1143, ConnectionSecurity.StartTls, "ixnevio"),
            (imap.Kind, imap.IncomingHost, imap.IncomingPort, imap.IncomingSecurity, imap.HarborClientId));
        Assert.Equal(1587, imap.SmtpPort);
        var jmap = new MailAccount();
        // With imap false the account becomes a JMAP account whose IncomingHost is the resolved
        // session URL, and the given clientId "web" is used.
        HarborAuth.Configure(jmap, info, imap: false, clientId: "web");
        Assert.Equal((AccountKind.Jmap, info.JmapSessionUrl, "web"), (jmap.Kind, jmap.IncomingHost, jmap.HarborClientId));
    }

    [Fact]
    public void Harbor_NewerStoredTokenWinsOverAnEditedCopy()
    {
        // AdoptNewest takes the other token only when its HarborTokenUtc is later: the later one
        // replaces "old", and the earlier "older" is ignored.
        var edited = new MailAccount { HarborProtectedRefreshToken = "old", HarborTokenUtc = new DateTime(2025, 1, 1) };
        HarborAuth.AdoptNewest(edited, new MailAccount { HarborProtectedRefreshToken = "new", HarborTokenUtc = new DateTime(2025, 2, 1) });
        Assert.Equal("new", edited.HarborProtectedRefreshToken);
        HarborAuth.AdoptNewest(edited, new MailAccount { HarborProtectedRefreshToken = "older", HarborTokenUtc = new DateTime(2024, 1, 1) });
        Assert.Equal("new", edited.HarborProtectedRefreshToken);
    }

    [Fact]
    public void Autoconfig_ReadsServersAndLoginName()
    {
        // Both incoming servers are read, SSL maps to SslTls and STARTTLS to StartTls, and
        // %EMAILLOCALPART% becomes "alice" from the given address.
        var settings = ServerDiscovery.ParseAutoconfig("""
            <clientConfig version="1.1"><emailProvider id="ixnevio.test"><displayName>Testpost</displayName>
              <incomingServer type="pop3"><hostname>pop.ixnevio.test</hostname><port>995</port><socketType>SSL</socketType><username>%EMAILLOCALPART%</username></incomingServer>
              <incomingServer type="imap"><hostname>imap.ixnevio.test</hostname><port>143</port><socketType>STARTTLS</socketType><username>%EMAILLOCALPART%</username></incomingServer>
              <outgoingServer type="smtp"><hostname>smtp.ixnevio.test</hostname><port>587</port><socketType>STARTTLS</socketType></outgoingServer>
            </emailProvider></clientConfig>
            """, "alice@ixnevio.test");
        Assert.NotNull(settings);
        Assert.Equal(("imap.ixnevio.test", 143, ConnectionSecurity.StartTls), (settings.ImapHost, settings.ImapPort, settings.ImapSecurity));
        Assert.Equal(("pop.ixnevio.test", ConnectionSecurity.SslTls), (settings.Pop3Host, settings.Pop3Security));
        Assert.Equal(("smtp.ixnevio.test", 587), (settings.SmtpHost, settings.SmtpPort));
        Assert.Equal("alice", settings.UserName);
        // A provider with no servers yields null instead of empty settings.
        Assert.Null(ServerDiscovery.ParseAutoconfig("<clientConfig><emailProvider/></clientConfig>", "a@b.c"));
    }
}
