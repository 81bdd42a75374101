using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Models;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily;

public record PersonalDailyReportMailModel(
        string Subject,
        string Title,
        string Subtitle,
        MailReportPeriod Period,
        PersonalReportMailDailyComparisonModel DailyReport)
    : IMailTemplateViewModel
{
    public string TemplateName => "PersonalDailyReportMailMjml";

    /// <summary>
    /// Built anew on each read: both chevrons first, then the template images.
    /// </summary>
    public IReadOnlyList<Attachment> Attachments => [MailAttachmentHelper.ChevronLeftMjml, MailAttachmentHelper.ChevronRightMjml, ..MailAttachmentHelper.GetTemplateImages()];
}
