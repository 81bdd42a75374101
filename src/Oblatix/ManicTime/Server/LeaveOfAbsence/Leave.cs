using Oblatix.ManicTime.Shared;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// A leave of absence.
/// </summary>
/// <param name="Id">A unique numeric ID.</param>
/// <param name="UserId">A unique numeric ID of the user whose leave of absence this is.</param>
/// <param name="LeaveTypeId">A unique numeric ID of the <see cref="LeaveType"/> describing the type of leave of absence.</param>
/// <param name="From">A start date (inclusive).</param>
/// <param name="To">An end date (inclusive).</param>
/// <param name="ApprovalStatus">A current approval status.</param>
/// <param name="ApproverId">A unique numeric ID of the user who approved or rejected this leave of absence. Nullable.</param>
/// <param name="ApproverNotes">Notes left by the <see cref="ApproverId"/> user about their approval or rejection. Nullable.</param>
/// <param name="Timestamp">Timestamp.</param>
/// <param name="UpdatedUtcTime">Timestamp (UTC time) of the last update of this leave.</param>
/// <seealso cref="LeaveType"/>
public record Leave(int Id, int UserId, int LeaveTypeId, DateOnly From, DateOnly To, LeaveApprovalStatus ApprovalStatus, int? ApproverId, string? ApproverNotes, RandomSequence Timestamp, DateTime UpdatedUtcTime)
{
    /// <summary>
    /// Creates new <see cref="Leave"/>.
    /// </summary>
    /// <param name="userId">A unique numeric ID of the user whose leave of absence this is.</param>
    /// <param name="leaveTypeId">A unique numeric ID of the <see cref="LeaveType"/> describing the type of leave of absence.</param>
    /// <param name="from">A start date (inclusive).</param>
    /// <param name="to">An end date (inclusive).</param>
    /// <param name="approvalStatus">A current approval status.</param>
    /// <param name="approverId">A unique numeric ID of the user who approved or rejected this leave of absence. Nullable.</param>
    public static Leave CreateNew(int userId, int leaveTypeId, DateOnly from, DateOnly to, LeaveApprovalStatus approvalStatus, int? approverId) => new(0, userId, leaveTypeId, from, to, approvalStatus, approverId, null, RandomSequence.Zero, DateTime.UtcNow);
}
