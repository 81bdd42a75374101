/*
 * Carries the id of the email report to delete and is marked for authenticated UI callers only.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports
{
    [UiRequest(UiRequestAccess.Authenticated)]
    public record DeleteMailReportRequest(string MailReportId) : IRequest<Unit>;
}
