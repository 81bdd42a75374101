using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail;

/// <summary>
/// Sends a rule's report mails for the given periods at once, without touching its schedule state.
/// </summary>
public class ReportMail(ReportMailBuilder reportMailBuilder, MailGenerator mailGenerator, IMailSender mailSender, GlobalAppSettings appSettings)
{
    /// <param name="recipients">One address a line.</param>
    public async Task SendAsync(DateOnly today, EmailReportSettings report, bool sendWithoutData, string recipients, CancellationToken cancellationToken, params MailReportPeriod[] periods)
    {
        var from = appSettings.GetSnapshot().GetFromMailAddress();
        foreach (var period in periods)
        {
            var model = await reportMailBuilder.BuildAsync(today, report, period, sendWithoutData, cancellationToken).ConfigureAwait(false);
            if (model != null)
            {
                await mailSender.SendAsync(mailGenerator.GenerateMailMessages(from, recipients.SplitIntoLines().ToArray(), model), true, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
