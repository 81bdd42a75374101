using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

public interface IUserAccessor
{
    ServerUser User { get; }
}

/// <summary>
/// The user of the current user context, else the user that the sign-in put on the current request;
/// null when nobody is signed in.
/// </summary>
public class UserAccessor(IHttpContextAccessor httpContextAccessor) : IUserAccessor
{
    public ServerUser User => UserContext.Current?.User ?? httpContextAccessor.HttpContext?.Items[typeof(ServerUser)] as ServerUser;
}
