/*
 * Holds one email report subscription: its recipients, which daily, weekly, monthly or yearly
 * schedules are selected, the time of day, an optional team or user id, a report type, an overtime
 * threshold and an optional last-update time.
 */
using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing.Settings;

public class EmailReportSettings
{
    public required string Id { get; set; }

    public int? TeamId { get; set; }
    public int? UserId { get; set; }

    public bool IsDailySelected { get; set; }

    public bool IsWeeklySelected { get; set; }

    public bool IsMonthlySelected { get; set; }

    public bool IsYearlySelected { get; set; }

    public required string[] Recipients { get; set; }

    public TimeSpan TimeOfDay { get; set; }

    public string? MailReportType { get; set; } = null;
    public int OvertimeThreshold { get; set; }

    public DateTimeSeconds? UpdatedUtcTime { get; set; } = null;
}
