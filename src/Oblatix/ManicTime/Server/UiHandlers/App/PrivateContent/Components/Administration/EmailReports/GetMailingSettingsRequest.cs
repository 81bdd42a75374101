using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Mailing.Repository;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Utilities.BusinessTime;
using Oblatix.ManicTime.Server.Utilities.TimeZoneProvider;
using Oblatix.ManicTime.Shared.Http.Endpoint;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports
{
    [UiRequest(UiRequestAccess.Authenticated)]
    public record GetMailingSettingsRequest : IRequest<GetMailingSettingsResponse>;
}
