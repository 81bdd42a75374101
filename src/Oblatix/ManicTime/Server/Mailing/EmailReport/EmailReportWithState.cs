namespace Oblatix.ManicTime.Server.Mailing.EmailReport;

/// <summary>
/// An e-mail report rule with its last send times, local to the configured time zone.
/// </summary>
public class EmailReportWithState
{
    public required string Id { get; set; }

    public int? TeamId { get; set; }
    public int? UserId { get; set; }

    public bool IsDailySelected { get; set; }
    public bool IsWeeklySelected { get; set; }
    public bool IsMonthlySelected { get; set; }
    public bool IsAnnualSelected { get; set; }

    public required string[] Recipients { get; set; }

    public TimeSpan StartTime { get; set; }

    public EmailReportType EmailReportType { get; set; }

    public int OvertimeThreshold { get; set; }

    public DateTime? WeeklyLastSend { get; set; }
    public DateTime? MonthlyLastSend { get; set; }
    public DateTime? AnnualLastSend { get; set; }
}
