using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// The user that work runs for, with its operations and its settings scope. IUserContextScopeFactory
/// makes one current for an async flow; the user and token accessors and the settings answer from
/// it while it is.
/// </summary>
public record UserContext(ServerUser User, AuthorizationToken Token, SettingsScope Scope)
{
    internal static readonly AsyncLocal<UserContext?> Ambient = new();

    public static UserContext? Current => Ambient.Value;
}
