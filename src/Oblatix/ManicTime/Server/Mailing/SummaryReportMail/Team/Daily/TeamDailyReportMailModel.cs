using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Daily.Report.Models;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Daily;

/// <summary>
/// ReportMailBuilder lists only members below expected work time on the reported day; the array can
/// be empty.
/// </summary>
public record TeamDailyReportMailModel(
        string Subject,
        string Title,
        string Subtitle,
        MailReportPeriod Period,
        TeamReportMailDailyComparisonModel DailyReport,
        TeamReportDailyUserWorkTimeViolationModel[] Violations)
    : IMailTemplateViewModel
{
    public string TemplateName => "TeamDailyReportMailMjml";

    /// <summary>
    /// Built anew on each read: both chevrons first, then the template images.
    /// </summary>
    public IReadOnlyList<Attachment> Attachments => [MailAttachmentHelper.ChevronLeftMjml, MailAttachmentHelper.ChevronRightMjml, ..MailAttachmentHelper.GetTemplateImages()];
}
