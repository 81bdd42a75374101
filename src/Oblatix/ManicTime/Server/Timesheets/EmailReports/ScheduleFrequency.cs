namespace Oblatix.ManicTime.Server.Timesheets.EmailReports;

/// <summary>
/// Same four steps as MailReportPeriod, but the last is named Yearly.
/// </summary>
public enum ScheduleFrequency
{
    Daily,
    Weekly,
    Monthly,
    Yearly
}
