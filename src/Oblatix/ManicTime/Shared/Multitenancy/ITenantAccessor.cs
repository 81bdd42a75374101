using Oblatix.ManicTime.Server.Security;

namespace Oblatix.ManicTime.Shared.Multitenancy;

public interface ITenantAccessor
{
    Tenant Tenant { get; }
}

/// <summary>
/// The tenant that work runs for: the user of the current user context; without one (no
/// multitenancy) the user id is null.
/// </summary>
public record Tenant(int? UserId);

public class TenantAccessor : ITenantAccessor
{
    public Tenant Tenant => new(UserContext.Current?.User.UserId);
}
