/*
 * Decides which operations a user may perform on a leave, given whether the leave exists yet, its
 * approval status and the caller's rights. Get turns the operations that GetCore yields lazily
 * into a set. GetCore first narrows edit authorization, then handles three cases: a new leave,
 * leaves where no approval is required, and each approval status.
 */
namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// Returns allowed leave operations for the current user against a leave.
/// </summary>
public static class AllowedLeaveOperations
{
    /// <summary>
    /// Gets allowed leave operations for the current user against a leave.
    /// </summary>
    public static IReadOnlySet<LeaveOperation> Get(int currentUserId, int leaveUserId, LeaveApprovalStatus? leaveApprovalStatus, bool isCurrentUserAuthorizedForEditLeave, bool canSkipApproval, bool approvalRequired)
    {
        return GetCore(currentUserId, leaveUserId, leaveApprovalStatus, isCurrentUserAuthorizedForEditLeave, canSkipApproval, approvalRequired).ToHashSet();
    }

    private static IEnumerable<LeaveOperation> GetCore(int currentUserId, int leaveUserId, LeaveApprovalStatus? leaveApprovalStatus, bool isCurrentUserAuthorizedForEditLeave, bool canSkipApproval, bool approvalRequired)
    {
        // An authorized user acting on their own leave keeps authorization only when
        // canSkipApproval is true. Otherwise they fall back to owner rights: with approval
        // required, their own approved leave yields RequestDelete rather than Delete.
        isCurrentUserAuthorizedForEditLeave = isCurrentUserAuthorizedForEditLeave && (canSkipApproval || currentUserId != leaveUserId);

        // A null status means the leave does not exist yet, so Create is the only possible result.
        if (leaveApprovalStatus == null)
        {
            // We are creating a new leave.
            if (currentUserId == leaveUserId || isCurrentUserAuthorizedForEditLeave)
                yield return LeaveOperation.Create;

            yield break;
        }

        // We are updating an existing leave.
        if (!approvalRequired)
        {
            if (currentUserId == leaveUserId || isCurrentUserAuthorizedForEditLeave)
            {
                yield return LeaveOperation.Update;
                yield return LeaveOperation.Delete;
            }

            yield break;
        }

        // Statuses not listed below yield no operations.
        switch (leaveApprovalStatus)
        {
            case LeaveApprovalStatus.Approved:
            case LeaveApprovalStatus.NotRequired:
                if (isCurrentUserAuthorizedForEditLeave)
                {
                    // Update needs both authorization and ownership. An authorized user viewing
                    // someone else's approved leave gets only Delete.
                    if (currentUserId == leaveUserId)
                        yield return LeaveOperation.Update;

                    yield return LeaveOperation.Delete;
                }
                else if (currentUserId == leaveUserId)
                    yield return LeaveOperation.RequestDelete;
                break;

            case LeaveApprovalStatus.Pending:
                // While a leave is pending, an authorized user decides on it and the owner may
                // withdraw it.
                if (isCurrentUserAuthorizedForEditLeave)
                {
                    yield return LeaveOperation.Approve;
                    yield return LeaveOperation.Deny;
                }
                else if (currentUserId == leaveUserId)
                    yield return LeaveOperation.Delete;
                break;

            case LeaveApprovalStatus.DeleteRequested:
                if (isCurrentUserAuthorizedForEditLeave)
                {
                    yield return LeaveOperation.ApproveDelete;
                    yield return LeaveOperation.DenyDelete;
                }
                else if (currentUserId == leaveUserId)
                    yield return LeaveOperation.CancelDelete;
                break;
        }
    }
}
