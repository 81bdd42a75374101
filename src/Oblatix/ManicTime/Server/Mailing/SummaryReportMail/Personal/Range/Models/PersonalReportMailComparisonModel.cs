/*
 * Builds the side-by-side comparison block of the personal summary mail. It holds translated row
 * titles, a current-range column and a previous-range column, and flags that mark where the
 * current figures beat the previous ones. Both columns are built by
 * PersonalReportComparisonMailModel.Create, so missing workplace or productivity data shows as "-"
 * in each column.
 */
using Oblatix.ManicTime.Shared.TranslationServices;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;
using System;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Range.Models
{
    public record PersonalReportMailComparisonModel
    (
        string OvertimeTitle,
        string ProductivityTitle,
        string MostProductiveTitle,
        string ActiveTitle,
        string WorkplaceTitle,
        PersonalReportComparisonMailModel Today,
        PersonalReportComparisonMailModel PreviousWorkDay,
        bool IsProductivityDefined,
        bool IsWorkplaceDefined,
        bool IsCurrentOvertimeBetter,
        bool IsCurrentProductivityBetter,
        bool IsCurrentActiveTimeBetter
    )
    {
        public static PersonalReportMailComparisonModel Create
        (
            PersonalDayWorkSummaryReportComparison dayWorkSummaryComparison,
            PersonalWorkplaceReportComparison workplaceComparison,
            PersonalProductivityAndCategoriesReportComparison productivityAndCategoriesComparison,
            bool isWorkplaceDefined,
            bool isProductivityDefined,
            ITranslation translation
        )
        {
            // The day summary comparison is dereferenced without a null check, so callers must
            // always supply it. Only the workplace and productivity comparisons are optional. A
            // tie does not count as better because the test is strict.
            var isCurrentOvertimeBetter = dayWorkSummaryComparison.CurrentComparisonRange.Overtime >
                dayWorkSummaryComparison.PreviousComparisonRange.Overtime;
            // When there is no productivity comparison, both sides are null. The lifted comparison
            // then yields false, so the flag is off instead of throwing.
            var isCurrentProductivityBetter = productivityAndCategoriesComparison?.CurrentComparisonRange.ProductivityPct >
                productivityAndCategoriesComparison?.PreviousComparisonRange.ProductivityPct;
            var isCurrentActiveTimeBetter = dayWorkSummaryComparison.CurrentComparisonRange.ActivePct >
                dayWorkSummaryComparison.PreviousComparisonRange.ActivePct;

            // The defined flags are passed through as given and are not derived from whether the
            // matching comparisons were null. IsWorkplaceDefined can therefore be true while the
            // workplace cells show "-".
            return new PersonalReportMailComparisonModel
            (
                    OvertimeTitle: translation.Translate("summaryReportMail.overtime"),
                    ProductivityTitle: translation.Translate("summaryReportMail.productive"),
                    MostProductiveTitle: translation.Translate("summaryReportMail.mostProductive"),
                    ActiveTitle: translation.Translate("summaryReportMail.active"),
                    WorkplaceTitle: translation.Translate("summaryReportMail.workplace"),
                    Today: PersonalReportComparisonMailModel.Create
                    (
                        dayWorkSummaryComparison.CurrentComparisonRange,
                        workplaceComparison?.CurrentComparisonRange,
                        productivityAndCategoriesComparison?.CurrentComparisonRange,
                        translation
                    ),
                    PreviousWorkDay: PersonalReportComparisonMailModel.Create
                    (
                        dayWorkSummaryComparison.PreviousComparisonRange,
                        workplaceComparison?.PreviousComparisonRange,
                        productivityAndCategoriesComparison?.PreviousComparisonRange,
                        translation
                    ),
                    IsProductivityDefined: isProductivityDefined,
                    IsWorkplaceDefined: isWorkplaceDefined,
                    IsCurrentOvertimeBetter: isCurrentOvertimeBetter,
                    IsCurrentProductivityBetter: isCurrentProductivityBetter,
                    IsCurrentActiveTimeBetter: isCurrentActiveTimeBetter
            );
        }
    }
}
