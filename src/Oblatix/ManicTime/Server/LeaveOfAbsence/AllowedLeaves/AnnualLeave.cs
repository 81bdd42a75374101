using Oblatix.ManicTime.Server.LeaveOfAbsence.AnnualLeaveDays;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;

/// <summary>
/// A user's annual leave allowance for one year. A new one has Id 0 until it is saved.
/// </summary>
public record AnnualLeave(int Id, int UserId, int Year, int NumberOfDays, AnnualLeaveCarryOver CarryOver)
{
    public static AnnualLeave CreateNew(int userId, int year, int numberOfDays, AnnualLeaveCarryOver carryOver) => new(0, userId, year, numberOfDays, carryOver);
}
