/*
 * A parameterless authenticated UI request answered with a GetMailingSettingsResponse; it carries
 * no data of its own.
 */
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports
{
    [UiRequest(UiRequestAccess.Authenticated)]
    public record GetMailingSettingsRequest : IRequest<GetMailingSettingsResponse>;
}
