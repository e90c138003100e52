// Stand-in for Auth0.OidcClient: the client of the Auth0 sign-in service. That service is not reachable from the
// phone, so every sign-in fails plainly (a LoginResult with an error), and logging out has no session to end.
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;

namespace Auth0.OidcClient;

public class Auth0ClientOptions
{
    public string Domain { get; set; }
    public string ClientId { get; set; }
    public string RedirectUri { get; set; }
    public string PostLogoutRedirectUri { get; set; }
    public string Scope { get; set; }
}

public class Auth0Client
{
    public Auth0Client(Auth0ClientOptions options) { }

    public Task<LoginResult> LoginAsync() =>
        Task.FromResult(new LoginResult("Single sign-on is not available on this phone; sign in with user name and password."));

    public Task<BrowserResultType> LogoutAsync() => Task.FromResult(BrowserResultType.Success);
}
