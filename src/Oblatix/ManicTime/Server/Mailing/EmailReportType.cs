namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// The kind of report a rule mails; stored by name in EmailReportSettings.MailReportType.
/// </summary>
public enum EmailReportType
{
    Summary
}
