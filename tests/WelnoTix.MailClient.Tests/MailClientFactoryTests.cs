using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace WelnoTix.MailClient.Tests;

public class MailClientFactoryTests
{
    /// <summary>
    /// With Graph as the default provider in delegated mode, the IMailClient that AddMailClient hands out acts
    /// for the signed-in user, not as the app-only client that needs a client secret.
    /// </summary>
    [Fact]
    public void Delegated_graph_default_resolves_the_delegated_client()
    {
        IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["MailConfig:DefaultProvider"] = "Graph",
            ["MailConfig:Graph:AuthMode"] = "Delegated",
            ["MailConfig:Graph:TenantId"] = "contoso.test",
            ["MailConfig:Graph:ClientId"] = "00000000-0000-0000-0000-000000000001",
            ["AzureAd:Instance"] = "https://login.microsoftonline.com/",
            ["AzureAd:TenantId"] = "contoso.test",
            ["AzureAd:ClientId"] = "00000000-0000-0000-0000-000000000001",
        }).Build();

        using ServiceProvider provider = new ServiceCollection().AddMailClient(configuration).BuildServiceProvider();

        Assert.IsType<GraphMailClientDelegated>(provider.GetRequiredService<IMailClient>());
    }

    /// <summary>The app-only registration hands out the app-only client, which needs no signed-in user.</summary>
    [Fact]
    public void App_only_graph_registration_resolves_the_app_only_client()
    {
        IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["MailConfig:Graph:TenantId"] = "contoso.test",
            ["MailConfig:Graph:ClientId"] = "00000000-0000-0000-0000-000000000001",
            ["MailConfig:Graph:ClientSecret"] = "secret",
        }).Build();

        using ServiceProvider provider = new ServiceCollection().AddGraphMailClient(configuration).BuildServiceProvider();

        Assert.IsType<GraphMailClient>(provider.GetRequiredService<IMailClient>());
    }
}
