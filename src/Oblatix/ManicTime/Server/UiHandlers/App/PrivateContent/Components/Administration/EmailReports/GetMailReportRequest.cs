using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

/// <summary>
/// Marked as available in demo mode.
/// </summary>
[UiRequest(UiRequestAccess.AvailableInDemo)]
public record GetMailReportRequest(string MailReportId) : IRequest<GetMailReportResponse>;
