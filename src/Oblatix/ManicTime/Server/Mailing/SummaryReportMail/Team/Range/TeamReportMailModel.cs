/*
 * Carries what the team range report mail template needs: the subject, titles, period, report body
 * and translation, plus the images the template embeds.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Range.Models;
using Oblatix.ManicTime.Server.TranslationServices;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Range;

public record TeamReportMailModel(
		string Subject,
		string Title,
		string Subtitle,
		MailReportPeriod Period,
		TeamReportRangeMailModel TeamRangeReport,
		Translation Translation)
	: IMailTemplateViewModel
{
	public string TemplateName => "TeamRangeReportMailMjml";

	/// <summary>
	/// Builds a new list on each read: both chevron images first, then the template images in their
	/// order.
	/// </summary>
	public IReadOnlyList<Attachment> Attachments => GetAllAttachments().ToList();

	private IEnumerable<Attachment> GetAllAttachments()
	{
		yield return MailAttachmentHelper.ChevronLeftMjml;
		yield return MailAttachmentHelper.ChevronRightMjml;

		foreach (var img in MailAttachmentHelper.GetTemplateImages())
			yield return img;
	}
}
