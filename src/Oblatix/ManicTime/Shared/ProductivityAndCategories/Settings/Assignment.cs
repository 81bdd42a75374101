namespace Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// An assignment made for a user. With multitenancy each user is a tenant and TenantId is that
/// user's id; without, it is null.
/// </summary>
public record Assignment(int Id, int UserId, int? TenantId);
