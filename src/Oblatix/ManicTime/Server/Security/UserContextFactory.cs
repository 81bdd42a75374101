using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Makes the context that the server's own work for a user (such as the scheduled report mails) runs
/// in: the user's settings scope, with no operations.
/// </summary>
public class UserContextFactory
{
    public Task<UserContext> CreateAsync(ServerUser user, CancellationToken cancellationToken) => Task.FromResult(new UserContext(
        user,
        AuthorizationToken.NotSet,
        SettingsScopes.User(user.UserId)));
}
