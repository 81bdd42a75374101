/*
 * Saves one email report definition, either creating it or replacing the stored one with the same
 * Id, together with a matching state entry. After the permission check and validation, Handle
 * picks an updater by multitenancy mode and builds a fresh EmailReportSettings from the request.
 * It then reuses or creates the state record, writes both lists back sorted by Id and commits.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports
{
    public class SaveEmailReportRequestHandler : IRequestHandler<SaveEmailReportRequest, Unit>
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        private readonly IMultitenancySettings _multitenancySettings;
        private readonly IUserAccessor _userAccessor;

        public SaveEmailReportRequestHandler(GlobalAppSettings appSettings, IAuthorizationTokenAccessor authorizationTokenAccessor, IMultitenancySettings multitenancySettings, IUserAccessor userAccessor)
        {
            _appSettings = appSettings;
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _multitenancySettings = multitenancySettings;
            _userAccessor = userAccessor;
        }

        public async Task<Unit> Handle(SaveEmailReportRequest request, CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditEmailReportsSettings);

            // Rejects a request that selects no period or has an empty recipient list, before any
            // settings are opened.
            if (!ValidateMailReportParams(request))
                throw new ArgumentValidationException("Mailing rule validation failed.");

            IGlobalAppSettingsUpdater updater;

            // With multitenancy on, the updater comes from GetUpdaterAsync instead of the global
            // scope. Both paths pass CancellationToken.None, as the commit does, so cancelling the
            // request does not abort a save in progress.
            if (_multitenancySettings.Enabled)
            {
                updater = await _appSettings.GetUpdaterAsync(CancellationToken.None);
            }
            else
            {
                updater = await _appSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            }

            try
            {
                var emailReports = updater.GetEmailReportingReports();
                var emailStateReports = updater.GetEmailReportingStateReports();

                // An Id that is given but not stored makes the call return without writing
                // anything; only a null Id creates a new report.
                if (request.MailReportId != null && emailReports.All(a => a.Id != request.MailReportId))
                    return Unit.Value;

                // Recipients are deduplicated, so [a, a, b] becomes [a, b], and a TeamId of 0
                // becomes null. UserId falls back to the current user when it is 0 or multitenancy
                // is on. TimeSpan.Parse turns a StartTime of "08:30" into 8 h 30 min and throws on
                // text it cannot parse.
                var emailReport = new EmailReportSettings
                {
                    Id = request.MailReportId ?? Guid.NewGuid().ToString(),
                    IsYearlySelected = request.IsAnnualSelected,
                    IsMonthlySelected = request.IsMonthlySelected,
                    IsWeeklySelected = request.IsWeeklySelected,
                    IsDailySelected = request.IsDailySelected,
                    Recipients = request.Recipients.Distinct().ToArray(),
                    TeamId = request.TeamId is 0 ? null : request.TeamId,
                    UserId = request.UserId is 0 || _multitenancySettings.Enabled ? _userAccessor.User.UserId : request.UserId,
                    TimeOfDay = TimeSpan.Parse(request.StartTime),
                    MailReportType = EmailReportTypeFormatter.FormatMailReportType(EmailReportTypeFormatter.FromResponseEnum(request.EmailReportType)),
                    OvertimeThreshold = request.OvertimeThreshold,
                    UpdatedUtcTime = (DateTimeSeconds)DateTime.UtcNow
                };

                // An existing state entry is kept, so a replaced report keeps its state, while a
                // new report gets an entry with all other fields null. SingleOrDefault throws if
                // two entries share the Id.
                var emailReportState = emailStateReports.SingleOrDefault(a => a.Id == request.MailReportId) ?? new EmailReportStateSettings(emailReport.Id, null, null, null, null, null, null, null, null);

                // Removing any entry with the same Id before appending keeps Ids unique in both
                // lists.
                updater.SetEmailReportingReports(emailReports.Where(a => a.Id != emailReport.Id).Append(emailReport).OrderBy(a => a.Id).ToArray());
                updater.SetEmailReportingStateReports(emailStateReports.Where(a => a.Id != emailReportState.Id).Append(emailReportState).OrderBy(a => a.Id).ToArray());

                await updater.CommitAsync(CancellationToken.None);

                return Unit.Value;
            }
            finally
            {
                updater?.Dispose();
            }
        }

        /// <summary>
        /// The pattern matches only when all four period flags are false, so negating it requires
        /// at least one selected period.
        /// </summary>
        private bool ValidateMailReportParams(SaveEmailReportRequest request) => request is not { IsDailySelected: false, IsWeeklySelected: false, IsMonthlySelected: false, IsAnnualSelected: false } && request.Recipients.Length != 0;
    }
}
