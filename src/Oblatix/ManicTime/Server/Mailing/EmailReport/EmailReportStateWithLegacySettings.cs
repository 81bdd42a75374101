using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing.EmailReport;

/// <summary>
/// The send state of a report migrated from the legacy settings, which kept local send times and
/// the work-week and previous-month periods as well.
/// </summary>
public record EmailReportStateWithLegacySettings(
    string Id,
    DateTime? DailyLastSentLocalTime,
    DateTime? WeeklyLastSentLocalTime,
    DateTime? WorkWeekLastSentLocalTime,
    DateTime? MonthlyLastSentLocalTime,
    DateTime? PreviousMonthLastSentLocalTime,
    DateTime? YearlyLastSentLocalTime,
    DateTimeSeconds? DailyLastSentUtcTime,
    DateTimeSeconds? WeeklyLastSentUtcTime,
    DateTimeSeconds? WorkWeekLastSentUtcTime,
    DateTimeSeconds? MonthlyLastSentUtcTime,
    DateTimeSeconds? PreviousMonthLastSentUtcTime,
    DateTimeSeconds? YearlyLastSentUtcTime,
    DateTime? UpdatedLocalTime,
    DateTimeSeconds? UpdatedUtcTime);
