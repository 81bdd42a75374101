using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Range.Models;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Range;

public record PersonalRangeReportMailModel(
        string Subject,
        string Title,
        string Subtitle,
        MailReportPeriod Period,
        PersonalReportMailComparisonModel RangeReport)
    : IMailTemplateViewModel
{
    public string TemplateName => "PersonalRangeReportMailMjml";

    /// <summary>
    /// Built anew on each read: both chevrons first, then the template images.
    /// </summary>
    public IReadOnlyList<Attachment> Attachments => [MailAttachmentHelper.ChevronLeftMjml, MailAttachmentHelper.ChevronRightMjml, ..MailAttachmentHelper.GetTemplateImages()];
}
