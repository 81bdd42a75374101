using Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;

/// <summary>
/// OrderBy is stable, so two leaves on one date yield the earlier in the array; no later leave
/// gives null.
/// </summary>
public static class PersonalReportHelper
{
    /// <summary>
    /// The first leave after today among the summaries, if any.
    /// </summary>
    public static PersonalReportLeave? GetUpcomingUserLeave(DayWorkSummary[] summaries, DateOnly today, ITranslation translation) =>
        summaries.Where(summary => summary.Date > today && summary.Leave != null).OrderBy(summary => summary.Date)
            .Select(summary => new PersonalReportLeave(summary.Date, summary.Leave!)).FirstOrDefault();
}
