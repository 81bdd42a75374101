using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// A member whose work time on the day was below the expected work time; Difference is negative.
/// </summary>
public record TeamReportUserWorkTimeViolations(string DisplayName, TimeSpanSeconds ActualWorkTime, TimeSpanSeconds ExpectedWorkTime)
{
    public TimeSpanSeconds Difference => ActualWorkTime - ExpectedWorkTime;
}
