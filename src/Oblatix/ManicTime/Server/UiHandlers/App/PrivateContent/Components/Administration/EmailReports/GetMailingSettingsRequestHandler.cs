/*
 * Builds the data for the email reports administration page. After checking that the caller may
 * edit email report settings, it awaits the user and team picker data. It then reads a settings
 * snapshot and returns three things together: the mailing-enabled flag, every configured report
 * converted to a model, and the picker data.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Controls.UserPickerDropdown;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

public class GetMailingSettingsRequestHandler : IRequestHandler<GetMailingSettingsRequest, GetMailingSettingsResponse>
{
    private readonly GlobalAppSettings _appSettings;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly UserPickerUsersAndTeamsProvider _userPickerUsersAndTeamsProvider;

    public GetMailingSettingsRequestHandler(
        GlobalAppSettings appSettings,
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        UserPickerUsersAndTeamsProvider userPickerUsersAndTeamsProvider)
    {
        _appSettings = appSettings;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userPickerUsersAndTeamsProvider = userPickerUsersAndTeamsProvider;
    }

    public async Task<GetMailingSettingsResponse> Handle(GetMailingSettingsRequest request, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditEmailReportsSettings);

        // ConfigureAwait(false) lets the rest of the method resume without the captured
        // synchronization context.
        var userPickerModel = await _userPickerUsersAndTeamsProvider.Get(cancellationToken).ConfigureAwait(false);

        EmailReportsSettings settings = new(_appSettings.GetSnapshot());
        return new(
            settings.MailingEnabled,
            settings.MailReports.Select(EmailReportWithStateModel.FromEmailReportWithState).ToArray(),
            userPickerModel);
    }
}
