using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing.Settings;

/// <summary>
/// The send state of one e-mail report rule (same Id): per period, the last occurrence that was
/// scheduled and when it was last sent.
/// </summary>
public record EmailReportStateSettings(
    string Id,
    DateTimeSeconds? DailyLastScheduledUtcTime = null,
    DateTimeSeconds? DailyLastSentUtcTime = null,
    DateTimeSeconds? WeeklyLastScheduledUtcTime = null,
    DateTimeSeconds? WeeklyLastSentUtcTime = null,
    DateTimeSeconds? MonthlyLastScheduledUtcTime = null,
    DateTimeSeconds? MonthlyLastSentUtcTime = null,
    DateTimeSeconds? YearlyLastScheduledUtcTime = null,
    DateTimeSeconds? YearlyLastSentUtcTime = null);
