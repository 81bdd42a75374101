/*
 * Builds the mail model that compares a team's current day with its previous work day. It fetches
 * translated section titles, converts both days into per-day mail models, and derives flags that
 * tell the template which sections to show and which metrics went up. The flags compare raw
 * values, so they do not depend on how the day models format them.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Daily.Report.Models;

public record TeamReportMailDailyComparisonModel(
    string OvertimeTitle,
    string TotalHoursTitle,
    string ActiveAwayTitle,
    string ProductivityTitle,
    string WorkplaceTitle,
    bool IsProductivityDefined,
    bool IsWorkplaceDefined,
    bool IsExpectedWorkTimeDefined,
    TeamReportDailyDayComparisonMailModel Today,
    TeamReportDailyDayComparisonMailModel PreviousWorkDay,
    bool IsCurrentOvertimeBetter,
    bool IsCurrentTotalHoursBetter,
    bool IsCurrentActivePercentageBetter,
    bool IsCurrentProductivePercentageBetter,
    bool IsCurrentWorkPlaceBetter
)
{
    public static TeamReportMailDailyComparisonModel Create(
        TeamReportTeamDailyComparison dayComparison,
        IGlobalAppSettingsSnapshot snapshot,
        bool isWorkplaceDefined,
        bool isProductivityDefined,
        ITranslation translation)
    {
        var overtimeTitle = translation.Translate("summaryReportMail.overtime");
        var totalHoursTitle = translation.Translate("summaryReportMail.totalHours");
        var activeAwayTitle = translation.Translate("summaryReportMail.activeAway");
        var productivityTitle = translation.Translate("summaryReportMail.productivity");
        var workplaceTitle = translation.Translate("summaryReportMail.workplace");

        var productivity = isProductivityDefined;
        var workplace = isWorkplaceDefined;
        // Expected work time counts as defined only when both days have it. With no previous work
        // day, the null-conditional yields null, and null == true is false.
        var expected = dayComparison.Today.IsExpectedWorkTimeDefined && dayComparison.PreviousWorkDay?.IsExpectedWorkTimeDefined == true;
        // Both days go through the same factory with the same snapshot and translation, so their
        // figures are formatted alike.
        var today = TeamReportDailyDayComparisonMailModel.Create(dayComparison.Today, snapshot, translation);
        var previousWorkDay = TeamReportDailyDayComparisonMailModel.Create(dayComparison.PreviousWorkDay, snapshot, translation);

        // Each flag is true only when today's value is strictly greater. These are lifted
        // comparisons, so a null previous day or null value gives false: today's overtime of 2h
        // against a missing previous day gives false, and equal values also give false.
        var overtimeBetter = dayComparison.Today.Overtime > dayComparison.PreviousWorkDay?.Overtime;
        var totalHoursBetter = dayComparison.Today.WorkTime > dayComparison.PreviousWorkDay?.WorkTime;
        var activePercentageBetter = dayComparison.Today.ActivePct > dayComparison.PreviousWorkDay?.ActivePct;
        var productivePercentageBetter = dayComparison.Today.ProductivityPct > dayComparison.PreviousWorkDay?.ProductivityPct;
        // Workplace can be null on either day. A higher remote percentage today sets the flag, and
        // a null on either side clears it.
        var workPlaceBetter = dayComparison.Today.Workplace?.RemotePct > dayComparison.PreviousWorkDay?.Workplace?.RemotePct;

        return new TeamReportMailDailyComparisonModel(
            OvertimeTitle: overtimeTitle,
            TotalHoursTitle: totalHoursTitle,
            ActiveAwayTitle: activeAwayTitle,
            ProductivityTitle: productivityTitle,
            WorkplaceTitle: workplaceTitle,
            IsProductivityDefined: productivity,
            IsWorkplaceDefined: workplace,
            IsExpectedWorkTimeDefined: expected,
            Today: today,
            PreviousWorkDay: previousWorkDay,
            IsCurrentOvertimeBetter: overtimeBetter,
            IsCurrentTotalHoursBetter: totalHoursBetter,
            IsCurrentActivePercentageBetter: activePercentageBetter,
            IsCurrentProductivePercentageBetter: productivePercentageBetter,
            IsCurrentWorkPlaceBetter: workPlaceBetter
        );
    }
}
