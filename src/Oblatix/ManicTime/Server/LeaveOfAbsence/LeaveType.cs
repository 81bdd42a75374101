namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// A type of leave of absence. With multitenancy each user is a tenant and TenantId is that user's id;
/// without, it is null.
/// </summary>
public record LeaveType(int Id, int? TenantId);
