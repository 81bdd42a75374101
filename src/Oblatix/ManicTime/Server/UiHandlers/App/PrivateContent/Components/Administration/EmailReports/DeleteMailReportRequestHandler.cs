/*
 * Deletes one email report by id from the application settings. It removes the report from both
 * the report list and the report-state list and commits both through one settings updater. The
 * EditEmailReportsSettings permission is checked first and an empty id is ignored. The updater is
 * tenant-scoped when multitenancy is enabled and global-scoped otherwise.
 */
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports
{
    public class DeleteMailReportRequestHandler : IRequestHandler<DeleteMailReportRequest, Unit>
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        private readonly IMultitenancySettings _multitenancySettings;

        public DeleteMailReportRequestHandler(GlobalAppSettings appSettings,
            IAuthorizationTokenAccessor authorizationTokenAccessor, IMultitenancySettings multitenancySettings)
        {
            _appSettings = appSettings;
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _multitenancySettings = multitenancySettings;
        }
        
        public async Task<Unit> Handle(DeleteMailReportRequest request, CancellationToken cancellationToken)
        {
            // The permission check comes before the empty-id test, so it runs for every request,
            // including one with an empty id.
            _authorizationTokenAccessor.Token
                .AssertAuthorized(Operation.EditEmailReportsSettings);

            // A null or empty id opens no updater and commits nothing, yet the request still
            // returns as completed.
            if (string.IsNullOrEmpty(request.MailReportId))
            {
                return Unit.Value;
            }
            
            // The using declaration disposes the updater when the method exits; with multitenancy
            // off, the global scope is edited.
            using var updater = _multitenancySettings.Enabled
                ? await _appSettings.GetUpdaterAsync(cancellationToken)
                : await _appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken);

            // The filter keeps every entry whose Id differs. An unknown id leaves the list as it
            // was, and all entries sharing the id are removed.
            var emailReportSettings = updater.GetEmailReportingReports()
                .Where(a => a.Id != request.MailReportId)
                .ToArray();
            updater.SetEmailReportingReports(emailReportSettings);

            var emailReportStateSettings = updater.GetEmailReportingStateReports()
                .Where(a => a.Id != request.MailReportId)
                .ToArray();
            updater.SetEmailReportingStateReports(emailReportStateSettings);

            // Both rewritten lists belong to the same updater and are committed together in this
            // single call.
            await updater.CommitAsync(cancellationToken);

            return Unit.Value;
        }
    }
}
