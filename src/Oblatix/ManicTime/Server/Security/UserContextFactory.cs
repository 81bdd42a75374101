using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Makes the context that work for a user runs in: the user's operations (an administrator holds
/// every operation, other users none) and the user's settings scope.
/// </summary>
public class UserContextFactory
{
    public Task<UserContext> CreateAsync(ServerUser user, CancellationToken cancellationToken) => Task.FromResult(new UserContext(
        user,
        new AuthorizationToken(user.UserType == UserType.Admin ? Enum.GetValues<Operation>().ToHashSet() : new HashSet<Operation>()),
        SettingsScopes.User(user.UserId)));
}
