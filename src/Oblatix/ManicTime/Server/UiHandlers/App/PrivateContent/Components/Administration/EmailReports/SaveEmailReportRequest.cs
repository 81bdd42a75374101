/*
 * Carries the edited fields of one email report: target team or user, recipients, selected
 * periods, start time, report type and overtime threshold. Handling it yields no value beyond
 * completion.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

[UiRequest(UiRequestAccess.Authenticated)]
public record SaveEmailReportRequest(
    string MailReportId,
    int? TeamId,
    int? UserId,
    string[] Recipients,
    bool IsDailySelected,
    bool IsWeeklySelected,
    bool IsMonthlySelected,
    bool IsAnnualSelected,
    string StartTime,
    EmailReportTypeModel EmailReportType,
    int OvertimeThreshold) : IRequest<Unit>;
