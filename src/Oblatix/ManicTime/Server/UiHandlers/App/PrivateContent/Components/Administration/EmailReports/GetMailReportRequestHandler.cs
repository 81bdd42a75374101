/*
 * Returns one email report for editing. It checks that the caller may edit email report settings,
 * reads a snapshot of the global app settings, picks the report whose Id matches the request, and
 * wraps it in a response model.
 */
using Oblatix.ManicTime.Shared.Mediator;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings;
using Oblatix.ManicTime.Server.Security;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

public class GetMailReportRequestHandler : IRequestHandler<GetMailReportRequest, GetMailReportResponse>
{
    private readonly GlobalAppSettings _appSettings;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public GetMailReportRequestHandler(GlobalAppSettings appSettings, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _appSettings = appSettings;
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    public async Task<GetMailReportResponse> Handle(GetMailReportRequest request, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditEmailReportsSettings);

        EmailReportsSettings settings = new(_appSettings.GetSnapshot());

        // SingleOrDefault gives null when no report matches and throws when two or more share the
        // Id; the null-conditional skips null entries in the list.
        return new(EmailReportWithStateModel.FromEmailReportWithState(
            settings.MailReports.SingleOrDefault(a => a?.Id == request.MailReportId)));
    }
}
