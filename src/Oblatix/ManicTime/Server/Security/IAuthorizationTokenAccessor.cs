using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

public interface IAuthorizationTokenAccessor
{
    AuthorizationToken Token { get; }
}

/// <summary>
/// The token of the current user context, if one is current. Otherwise an administrator holds every
/// operation; other users, and callers who are not signed in, hold none.
/// </summary>
public class AuthorizationTokenAccessor(IUserAccessor userAccessor) : IAuthorizationTokenAccessor
{
    public AuthorizationToken Token => UserContext.Current?.Token ?? new(userAccessor.User?.UserType == UserType.Admin ? Enum.GetValues<Operation>().ToHashSet() : new HashSet<Operation>());
}
