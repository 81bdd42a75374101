/*
 * Turns one period's personal report results into display strings for the summary mail. Each field
 * falls back to "-" when its source report is missing, so the template never gets null for these
 * values.
 */
using Oblatix.ManicTime.Shared.TranslationServices;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;
using System;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Range.Models
{
    public record PersonalReportComparisonMailModel
    (
        string Overtime,
        string ProductivityPercentage,
        string MostProductive,
        string ActivePercentage,
        string RemotePercentage
    )
    {
        /// <summary>
        /// Any of the three ranges may be null. Overtime hours are rounded to two decimals: 1h 20m
        /// is 1.3333… hours and prints as "1.33h". Numbers are formatted with the current culture.
        /// </summary>
        public static PersonalReportComparisonMailModel Create
        (
           PersonalDayWorkSummaryReportComparisonRange dayWorkSummary,
           PersonalWorkplaceReportComparisonRange workplace,
           PersonalProductivityAndCategoriesReportComparisonRange productivityAndCategories,
           ITranslation translation
        )
        {
            return new PersonalReportComparisonMailModel
                (
                    Overtime: dayWorkSummary == null ? "-" :
                        $"{Math.Round(dayWorkSummary.Overtime.TotalHours, 2)}h",
                    ProductivityPercentage: productivityAndCategories == null ? "-" : 
                        $"{productivityAndCategories.ProductivityPct}%",
                    MostProductive: productivityAndCategories?.MostProductive ?? "-",
                    ActivePercentage: dayWorkSummary == null ? "-" : $"{dayWorkSummary.ActivePct}%",
                    RemotePercentage: workplace?.Workplace == null ? "-" :
                        $"{workplace.Workplace.RemotePct}% ({translation.Translate("summaryReportMail.remote")})"
                );
        }
    }
}
