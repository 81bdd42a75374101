using Oblatix.ManicTime.Server.Reporting.Formatting;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Daily.Report.Models;

/// <summary>
/// One day of the team's daily comparison as display text; "-" for a missing day or value.
/// </summary>
public record TeamReportDailyDayComparisonMailModel(string Overtime, string TotalHours, string ActivePercentage, string ProductivityPercentage, string RemotePercentage)
{
    /// <summary>
    /// Unlike the personal model, a null day still yields a model with every field "-". ActivePct
    /// 85 gives "85%"; a null Workplace alone gives "-" for remote.
    /// </summary>
    public static TeamReportDailyDayComparisonMailModel Create(TeamPeriodSummary? day, IGlobalAppSettingsSnapshot snapshot, ITranslation translation) => new(
        day == null ? "-" : snapshot.FormatDuration(day.Overtime),
        day == null ? "-" : snapshot.FormatDuration(day.WorkTime),
        day == null ? "-" : $"{day.ActivePct}%",
        day?.ProductivityPct == null ? "-" : $"{day.ProductivityPct}%",
        day?.Workplace == null ? "-" : $"{day.Workplace.RemotePct}% ({translation.Translate("summaryReportMail.remote")})");
}
