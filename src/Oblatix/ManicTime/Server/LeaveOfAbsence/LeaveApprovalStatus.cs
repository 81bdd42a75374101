namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// Where a leave stands in its approval: NotRequired when no approval was asked for, Denied after
/// a Deny.
/// </summary>
public enum LeaveApprovalStatus
{
    Approved,
    NotRequired,
    Pending,
    DeleteRequested,
    Denied
}
