/*
 * Builds the comparison block of a team range report mail from the period comparisons. It
 * translates the section titles and builds one mail model for the current period and one for the
 * previous period. For each metric it sets a flag telling whether the current period's value is
 * higher than the previous one's.
 */
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Range.Models;

public record TeamReportMailRangeComparisonModel(
	string OvertimeTitle,
	string TotalHoursTitle,
	string ActiveAwayTitle,
	string ProductivityTitle,
	string WorkplaceTitle,
	bool IsProductivityDefined,
	bool IsWorkplaceDefined,
	bool IsExpectedWorkTimeDefined,
	TeamReportRangeComparisonMailModel CurrentRange,
	TeamReportRangeComparisonMailModel PreviousRange,
	bool IsCurrentNoOfWorkingDaysBetter,
	bool IsCurrentOvertimeBetter,
	bool IsCurrentTotalHoursBetter,
	bool IsCurrentActivePercentageBetter,
	bool IsCurrentProductivePercentageBetter,
	bool IsCurrentWorkPlaceBetter)
{
	public static TeamReportMailRangeComparisonModel Create(
		TeamDashboardDayWorkSummaryReportPeriodicalComparison rangeComparison,
		TeamDashboardWorkplacePeriodicalComparison? workplaceComparison,
		TeamDashboardProductivityAndCategoriesPeriodicalComparison? productivityComparison,
		IGlobalAppSettingsSnapshot snapshot,
		bool isWorkplaceDefined,
		bool isProductivityDefined,
		ITranslation translation)
	{
		// The null-conditional access makes both sides nullable, and a lifted > returns false when
		// either side is null. So a missing productivity comparison gives false, not an error. For
		// example, 62 against 55 gives true.
		var isProductivityBetter = productivityComparison?.CurrentPeriod.ProductivityPct > productivityComparison?.PreviousPeriod.ProductivityPct;
		// The same lifting applies here: a missing workplace comparison, or a null Workplace in
		// either period, gives false. A higher remote percentage counts as better.
		var isWorkplaceBetter = workplaceComparison?.CurrentPeriod.Workplace?.RemotePct > workplaceComparison?.PreviousPeriod.Workplace?.RemotePct;

		return new TeamReportMailRangeComparisonModel(
			OvertimeTitle: translation.Translate("summaryReportMail.overtime"),
			TotalHoursTitle: translation.Translate("summaryReportMail.totalHours"),
			ActiveAwayTitle: translation.Translate("summaryReportMail.activeAway"),
			ProductivityTitle: translation.Translate("summaryReportMail.productivity"),
			WorkplaceTitle: translation.Translate("summaryReportMail.workplace"),
			isProductivityDefined,
			isWorkplaceDefined,
			IsExpectedWorkTimeDefined: rangeComparison.CurrentPeriod.IsExpectedWorkTimeDefined && rangeComparison.PreviousPeriod.IsExpectedWorkTimeDefined,
			CurrentRange: TeamReportRangeComparisonMailModel.Create(rangeComparison.CurrentPeriod, workplaceComparison?.CurrentPeriod, productivityComparison?.CurrentPeriod, snapshot, translation),
			PreviousRange: TeamReportRangeComparisonMailModel.Create(rangeComparison.PreviousPeriod, workplaceComparison?.PreviousPeriod, productivityComparison?.PreviousPeriod, snapshot, translation),
			IsCurrentNoOfWorkingDaysBetter: rangeComparison.CurrentPeriod.NoOfWorkingDays > rangeComparison.PreviousPeriod.NoOfWorkingDays,
			IsCurrentOvertimeBetter: rangeComparison.CurrentPeriod.Overtime > rangeComparison.PreviousPeriod.Overtime,
			IsCurrentTotalHoursBetter: rangeComparison.CurrentPeriod.WorkTime > rangeComparison.PreviousPeriod.WorkTime,
			IsCurrentActivePercentageBetter: rangeComparison.CurrentPeriod.ActivePct > rangeComparison.PreviousPeriod.ActivePct,
			IsCurrentProductivePercentageBetter: isProductivityBetter,
			IsCurrentWorkPlaceBetter: isWorkplaceBetter);
	}
}
