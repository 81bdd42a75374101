namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

/// <summary>
/// A list of tag combinations. With multitenancy each user is a tenant and TenantId is that user's
/// id; without, it is null.
/// </summary>
public record TagCombinationList(int Id, int? TenantId);
