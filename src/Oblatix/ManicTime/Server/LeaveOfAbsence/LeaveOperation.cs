namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// What a user may do with a leave.
/// </summary>
public enum LeaveOperation
{
    Create,
    Update,
    Delete,
    RequestDelete,
    Approve,
    Deny,
    ApproveDelete,
    DenyDelete,
    CancelDelete
}
