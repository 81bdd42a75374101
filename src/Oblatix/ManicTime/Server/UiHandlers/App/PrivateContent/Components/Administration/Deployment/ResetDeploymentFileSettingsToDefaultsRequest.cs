/*
 * Handles a UI request that gets a global-scope settings updater, sets its deployment content to
 * null and commits. It first checks that the caller may perform Operation.CreateSetup, and it
 * disposes the updater whether the commit succeeds or throws.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Deployment
{
    [UiRequest(UiRequestAccess.ServiceAccount)]
    public record ResetDeploymentFileSettingsToDefaultsRequest : IRequest<Unit>;

    public class ResetDeploymentFileSettingsToDefaultsRequestHandler : IRequestHandler<ResetDeploymentFileSettingsToDefaultsRequest, Unit>
    {
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        private readonly GlobalAppSettings _globalAppSettings;

        public ResetDeploymentFileSettingsToDefaultsRequestHandler(IAuthorizationTokenAccessor authorizationTokenAccessor, GlobalAppSettings globalAppSettings)
        {
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _globalAppSettings = globalAppSettings;
        }

        public async Task<Unit> Handle(ResetDeploymentFileSettingsToDefaultsRequest request, CancellationToken cancellationToken)
        {
            // This check runs before any settings are opened, so a caller without the permission
            // never gets an updater.
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

            IGlobalAppSettingsUpdater updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken);

            try
            {
                // Null is the only value written; nothing else in the settings is changed before
                // the commit.
                updater.SetDeploymentContent(null);

                await updater.CommitAsync(cancellationToken);

                return Unit.Value;
            }
            finally
            {
                // This runs only once the updater has been obtained; if
                // GetUpdaterForGlobalScopeAsync itself throws, the try block never starts.
                updater?.Dispose();
            }
        }
    }
}
