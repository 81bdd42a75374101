using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

public interface IAuthorizationTokenAccessor
{
    AuthorizationToken Token { get; }
}

/// <summary>
/// An administrator holds every operation; other users, and callers who are not signed in, hold
/// none.
/// </summary>
public class AuthorizationTokenAccessor(IUserAccessor userAccessor) : IAuthorizationTokenAccessor
{
    public AuthorizationToken Token => new(userAccessor.User?.UserType == UserType.Admin ? Enum.GetValues<Operation>().ToHashSet() : new HashSet<Operation>());
}
