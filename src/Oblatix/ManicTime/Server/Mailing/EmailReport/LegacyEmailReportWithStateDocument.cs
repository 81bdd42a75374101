namespace Oblatix.ManicTime.Server.Mailing.EmailReport;

/// <summary>
/// A report rule as the legacy server settings document held it: recipients one a line, last send
/// times local.
/// </summary>
public class LegacyEmailReportWithStateDocument
{
    public required string Id { get; set; }

    public int? TeamId { get; set; }

    public bool IsWeeklySelected { get; set; }
    public bool IsMonthlySelected { get; set; }
    public bool IsAnnualSelected { get; set; }

    public string Recipients { get; set; } = "";

    public TimeSpan StartTime { get; set; }

    public DateTime? WeeklyLastSend { get; set; }
    public DateTime? MonthlyLastSend { get; set; }
    public DateTime? AnnualLastSend { get; set; }
}
