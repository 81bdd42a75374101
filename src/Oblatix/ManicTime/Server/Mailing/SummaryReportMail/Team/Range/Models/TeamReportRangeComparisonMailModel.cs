using Oblatix.ManicTime.Server.Reporting.Formatting;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Range.Models;

/// <summary>
/// One period of the team's range comparison as display text; "-" where a report is missing.
/// </summary>
public record TeamReportRangeComparisonMailModel(string NoOfWorkingDays, string Overtime, string TotalHours, string ActivePercentage, string ProductivityPercentage, string RemotePercentage)
{
    /// <summary>
    /// Working days, overtime, hours and active share always come from dayWork. Productivity and
    /// remote come from their own summaries and show "-" when those or their values are null.
    /// </summary>
    public static TeamReportRangeComparisonMailModel Create(TeamPeriodSummary dayWork, TeamPeriodSummary? workplace, TeamPeriodSummary? productivity, IGlobalAppSettingsSnapshot snapshot, ITranslation translation) => new(
        dayWork.NoOfWorkingDays.ToString(),
        snapshot.FormatDuration(dayWork.Overtime),
        snapshot.FormatDuration(dayWork.WorkTime),
        $"{dayWork.ActivePct}%",
        productivity?.ProductivityPct == null ? "-" : $"{productivity.ProductivityPct}%",
        workplace?.Workplace == null ? "-" : $"{workplace.Workplace.RemotePct}% ({translation.Translate("summaryReportMail.remote")})");
}
