namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AnnualLeaveDays;

/// <summary>
/// Days of the annual leave that carry over from the year before, usable until the expiry date.
/// </summary>
public record AnnualLeaveCarryOver(int Days, DateOnly? ExpirationDate)
{
    public static AnnualLeaveCarryOver Create(int? carryOverDays, DateOnly? carryOverExpDate) => new(carryOverDays ?? 0, carryOverExpDate);
}
