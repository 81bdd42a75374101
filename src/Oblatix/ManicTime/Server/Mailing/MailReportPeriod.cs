namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// ReportMailBuilder treats any value past Monthly as a year.
/// </summary>
public enum MailReportPeriod
{
    Daily,
    Weekly,
    Monthly,
    Annual
}
