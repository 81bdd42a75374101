/*
 * Builds the mail view model that compares today with the previous work day in the personal daily
 * summary. Create gets the translated section titles, builds a day model for each side and works
 * out which metrics improved. The productivity and workplace flags are passed through unchanged.
 */
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Models;

public record PersonalReportMailDailyComparisonModel(
    string OvertimeTitle,
    string TimeAtWorkTitle,
    string ActiveTimeTitle,
    string StartedTitle,
    string EndedTitle,
    string MostProductiveTitle,
    string WorkplaceTitle,
    bool IsProductivityDefined,
    bool IsWorkplaceDefined,
    PersonalReportDailyDayComparisonMailModel? Today,
    PersonalReportDailyDayComparisonMailModel? PreviousWorkDay,
    bool IsCurrentOvertimeBetter,
    bool IsCurrentTimeAtWorkBetter,
    bool IsCurrentActiveTimeBetter,
    bool IsCurrentStartedBetter,
    bool IsCurrentEndedBetter,
    bool IsCurrentWorkPlaceBetter
)
{
    public static PersonalReportMailDailyComparisonModel Create(
        PersonalReportDailyComparison dayComparison,
        IGlobalAppSettingsSnapshot snapshot,
        bool isWorkplaceDefined,
        bool isProductivityDefined,
        ITranslation translation
    )
    {
        // The section titles are translated up front.
        var overtimeTitle = translation.Translate("summaryReportMail.overtime");
        var timeAtWorkTitle = translation.Translate("summaryReportMail.timeAtWork");
        var activeTimeTitle = translation.Translate("summaryReportMail.activeTime");
        var startedTitle = translation.Translate("summaryReportMail.started");
        var endedTitle = translation.Translate("summaryReportMail.ended");
        var mostProductiveTitle = translation.Translate("summaryReportMail.mostProductive");
        var workplaceTitle = translation.Translate("summaryReportMail.workplace");
        
        // Either day may be null, as the null-conditional accesses below allow, and the day model
        // for it is built from that value.
        var current = PersonalReportDailyDayComparisonMailModel.Create(dayComparison.Today, snapshot, translation);
        var previous = PersonalReportDailyDayComparisonMailModel.Create(dayComparison.PreviousWorkDay, snapshot, translation);
        
        // Lifted comparisons give false when either side is null or the values tie, so today 2h
        // overtime against a null previous day is not better; more overtime counts as better.
        var isCurrentOvertimeBetter = dayComparison.Today?.Overtime > dayComparison.PreviousWorkDay?.Overtime;
        var isCurrentTimeAtWorkBetter = dayComparison.Today?.TimeAtWork > dayComparison.PreviousWorkDay?.TimeAtWork;
        var isCurrentActiveTimeBetter = dayComparison.Today?.ActiveTime > dayComparison.PreviousWorkDay?.ActiveTime;
        // An earlier start counts as better, so 8:00 against 9:00 gives true, while for the end
        // time, time at work, active time and remote percentage a higher value counts as better.
        var isCurrentStartedBetter = dayComparison.Today?.Started < dayComparison.PreviousWorkDay?.Started;
        var isCurrentEndedBetter = dayComparison.Today?.Ended > dayComparison.PreviousWorkDay?.Ended;
        var isCurrentWorkPlaceBetter = dayComparison.Today?.RemotePercentage > dayComparison.PreviousWorkDay?.RemotePercentage;
        
        // No better-or-worse flag is computed for the most productive entry; only its title is
        // passed.
        return new PersonalReportMailDailyComparisonModel(
            overtimeTitle,
            timeAtWorkTitle,
            activeTimeTitle,
            startedTitle,
            endedTitle,
            mostProductiveTitle,
            workplaceTitle,
            isProductivityDefined,
            isWorkplaceDefined,
            current,
            previous,
            isCurrentOvertimeBetter,
            isCurrentTimeAtWorkBetter,
            isCurrentActiveTimeBetter,
            isCurrentStartedBetter,
            isCurrentEndedBetter,
            isCurrentWorkPlaceBetter
        );
    }
};
