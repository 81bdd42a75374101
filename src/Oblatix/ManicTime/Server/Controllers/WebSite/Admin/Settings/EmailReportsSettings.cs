using Oblatix.ManicTime.Server.Mailing.EmailReport;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings;

/// <summary>
/// The mailing switch and every stored report rule with its send state, read from one snapshot.
/// </summary>
public class EmailReportsSettings(IGlobalAppSettingsSnapshot snapshot)
{
    public bool MailingEnabled { get; } = snapshot.GetMailingEnabled();

    public IEnumerable<EmailReportWithState?> MailReports { get; } = snapshot.GetEmailReportingReports()
        .Select(report => MailReportSettingsHelper.ToServerMailReportSettings(report,
            snapshot.GetEmailReportingStateReports().SingleOrDefault(state => state.Id == report.Id), snapshot.GetTimeZoneInfoOrLocal()))
        .ToArray();
}
