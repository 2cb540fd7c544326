// Stand-in for the NuGet package Microsoft.Identity.Web.GraphServiceClient (its AddMicrosoftGraph extension), which
// the package registry here does not serve. It registers a GraphServiceClient that calls Graph with the signed-in
// user's token from Microsoft.Identity.Web (IAuthorizationHeaderProvider), as the package does.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Microsoft.Identity.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Microsoft.Identity.Web;

public static class MicrosoftGraphExtensions
{
    /// <summary>
    /// Registers a scoped <see cref="GraphServiceClient"/> for <paramref name="graphBaseUrl"/> that asks for
    /// <paramref name="defaultScopes"/> on behalf of the signed-in user.
    /// </summary>
    public static MicrosoftIdentityAppCallsWebApiAuthenticationBuilder AddMicrosoftGraph(
        this MicrosoftIdentityAppCallsWebApiAuthenticationBuilder builder,
        string graphBaseUrl,
        IEnumerable<string> defaultScopes)
    {
        string[] scopes = defaultScopes.ToArray();
        builder.Services.AddScoped(serviceProvider => new GraphServiceClient(
            new BaseBearerTokenAuthenticationProvider(new UserTokenProvider(
                serviceProvider.GetRequiredService<IAuthorizationHeaderProvider>(), scopes, new Uri(graphBaseUrl).Host)),
            graphBaseUrl));
        return builder;
    }

    private sealed class UserTokenProvider(IAuthorizationHeaderProvider headers, string[] scopes, string host) : IAccessTokenProvider
    {
        public AllowedHostsValidator AllowedHostsValidator { get; } = new([host]);

        public async Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
        {
            if (!AllowedHostsValidator.IsUrlHostValid(uri))
            {
                return string.Empty;
            }

            // The header reads "Bearer <token>"; the Graph client adds the scheme itself.
            string header = await headers.CreateAuthorizationHeaderForUserAsync(scopes, cancellationToken: cancellationToken);
            int space = header.IndexOf(' ');
            return space < 0 ? header : header[(space + 1)..];
        }
    }
}
