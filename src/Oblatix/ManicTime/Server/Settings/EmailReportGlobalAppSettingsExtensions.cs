/*
 * Removes email report settings whose team or user no longer applies, and drops their
 * sending-state entries along with them. The two public methods each build a keep-predicate and
 * pass it to a shared routine. That routine reads the reports through the updater and filters
 * them. It writes both the report list and the state list back only when at least one report was
 * dropped.
 */
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Settings;

public static class EmailReportGlobalAppSettingsExtensions
{
    public static void CollectTeamEmailReportGarbage(this IGlobalAppSettingsUpdater updater,
        IReadOnlySet<int> teamIdsToKeep, ILogger logger)
    {
        // Reports with no team are always kept; a report with TeamId 7 is deleted when the set
        // holds only 3 and 5.
        CollectEmailReportGarbage(updater, a => !a.TeamId.HasValue || teamIdsToKeep.Contains(a.TeamId.Value), logger);
    }

    public static void CollectUserEmailReportGarbage(this IGlobalAppSettingsUpdater updater, int deleteForUserId, ILogger logger)
    {
        CollectEmailReportGarbage(updater, a => a.UserId != deleteForUserId, logger);
    }

    private static void CollectEmailReportGarbage(this IGlobalAppSettingsUpdater updater, Func<EmailReportSettings, bool> reportToKeep, ILogger logger)
    {
        var anythingDeleted = false;
        // ToArray must run before the flag test, because the lazy iterator sets anythingDeleted
        // only while it is being enumerated.
        var emailReports = GetValidReports().ToArray();
        if (!anythingDeleted)
        {
            return;
        }

        // ToDictionary throws if two state entries share an Id.
        var emailReportStateById = GlobalAppSettingsExtensions.GetEmailReportingStateReports(updater).ToDictionary(i=>i.Id);
        // States of deleted reports fall away, and kept reports without a state add nothing, so
        // both saved lists stay aligned by Id.
        var emailStatesWithValidReport = emailReports.Select(a => emailReportStateById.GetValueOrDefault(a.Id)).WhereNotNull().ToArray();
        updater.SetEmailReportingReports(emailReports);
        updater.SetEmailReportingStateReports(emailStatesWithValidReport);

        IEnumerable<EmailReportSettings> GetValidReports()
        {
            foreach (var report in GlobalAppSettingsExtensions.GetEmailReportingReports(updater))
            {
                if (reportToKeep(report))
                {
                    yield return report;
                    continue;
                }
                anythingDeleted = true;
                logger.LogInformation("Deleting email report '{EmailReport}' because it is not associated with any team or user", report.Id);
            }
        }
    }
}
