/*
 * Carries the single email report model returned by the get-report handler.
 */
namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

public record GetMailReportResponse(EmailReportWithStateModel EmailReport);
