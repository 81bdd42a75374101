using Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.ManicTime.Server.Workplaces;
using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

/// <summary>
/// The work of one or more users in a day or a date range: the days on which someone worked, the
/// summed overtime and work time, and the share of the work time that was active. Productivity and
/// workplace are not defined in this server, so they stay null.
/// </summary>
public record TeamPeriodSummary(bool IsExpectedWorkTimeDefined, int NoOfWorkingDays, TimeSpanSeconds Overtime, TimeSpanSeconds WorkTime, int ActivePct)
{
    public int? ProductivityPct => null;

    public WorkplaceShare? Workplace => null;

    public static TeamPeriodSummary Create(IEnumerable<DayWorkSummary> days)
    {
        var summaries = days.ToArray();
        var workTime = summaries.Aggregate(TimeSpanSeconds.Zero, (sum, day) => sum + day.WorkTime);
        var activeTime = summaries.Aggregate(TimeSpanSeconds.Zero, (sum, day) => sum + day.ActiveTime);

        return new TeamPeriodSummary(
            summaries.Any(day => day.ExpectedWorkTime > TimeSpanSeconds.Zero),
            summaries.Where(day => day.WorkTime > TimeSpanSeconds.Zero).Select(day => day.Date).Distinct().Count(),
            summaries.Aggregate(TimeSpanSeconds.Zero, (sum, day) => sum + day.Overtime),
            workTime,
            workTime.Seconds == 0 ? 0 : (int)Math.Round(activeTime.Seconds * 100.0 / workTime.Seconds));
    }
}
