using Oblatix.ManicTime.Server.Mailing.Settings;

namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// A report mail with the rule and the period it was made for.
/// </summary>
public class MailMessagesWithMailReport(Mail mail, EmailReportSettings settings, ReportPeriod reportPeriod)
{
    public Mail Mail { get; } = mail;

    public EmailReportSettings Settings { get; } = settings;

    public ReportPeriod ReportPeriod { get; } = reportPeriod;
}
