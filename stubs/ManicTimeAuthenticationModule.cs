// Stand-in for the sign-in service: an ASP.NET Core authentication handler for HTTP Basic
// credentials. It signs in the existing, not deleted user of the given user name and checks no
// password.
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

public class ManicTimeAuthenticationModule(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    IUserDatabase userDatabase) : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "Basic";

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!AuthenticationHeaderValue.TryParse(Request.Headers.Authorization, out var header) || header.Scheme != SchemeName || header.Parameter == null)
        {
            return AuthenticateResult.NoResult();
        }

        var username = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter)).Split(':')[0];
        var users = await userDatabase.GetAsync(UserDatabaseQuery.All, Context.RequestAborted);
        var user = users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
        if (user == null)
        {
            return AuthenticateResult.Fail("Unknown user.");
        }

        Context.Items[typeof(ServerUser)] = user;
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, username)], SchemeName);
        return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName));
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        Response.Headers.WWWAuthenticate = SchemeName;
        return base.HandleChallengeAsync(properties);
    }
}
