/*
 * Sends one stored email report at once on request. Handle checks that the caller may edit email
 * report settings, then looks the report up by Id in a settings snapshot. It works out today's
 * date in the configured time zone, or the local one. If the report exists, it passes it to
 * ReportMail.SendAsync with its recipients joined by newlines and its selected periods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports
{
    [UiRequest(UiRequestAccess.ServiceAccount)]
    public record SendMailReportRequest(string MailReportId) : IRequest<Unit>;

    public class SendMailReportRequestHandler : IRequestHandler<SendMailReportRequest, Unit>
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        private readonly ReportMail _reportMail;

        public SendMailReportRequestHandler(GlobalAppSettings appSettings, IAuthorizationTokenAccessor authorizationTokenAccessor, ReportMail reportMail)
        {
            _appSettings = appSettings;
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _reportMail = reportMail;
        }

        public async Task<Unit> Handle(SendMailReportRequest request, CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditEmailReportsSettings);

            var snapshot = _appSettings.GetSnapshot();

            // SingleOrDefault gives null for an unknown Id, and the handler then returns without
            // sending; it throws if two reports share the Id.
            EmailReportSettings emailReport = snapshot.GetEmailReportingReports().SingleOrDefault(a => a.Id == request.MailReportId);

            // The date follows the settings time zone, not UTC, so just after midnight UTC a zone
            // behind UTC still gets the previous day.
            DateOnly today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, snapshot.GetTimeZoneInfoOrLocal()));

            if (emailReport != null)
                await _reportMail.SendAsync(today, emailReport, true, string.Join("\n", emailReport.Recipients), cancellationToken, GetReportPeriods(emailReport).ToArray());

            return Unit.Value;
        }

        /// <summary>
        /// Yields the selected periods in a fixed order: Annual, Monthly, Weekly, Daily. With
        /// monthly and daily selected this gives [Monthly, Daily]; with nothing selected, the array
        /// is empty.
        /// </summary>
        private static IEnumerable<MailReportPeriod> GetReportPeriods(EmailReportSettings mailReport)
        {
            if (mailReport.IsYearlySelected)
                yield return MailReportPeriod.Annual;

            if (mailReport.IsMonthlySelected)
                yield return MailReportPeriod.Monthly;

            if (mailReport.IsWeeklySelected)
                yield return MailReportPeriod.Weekly;

            if (mailReport.IsDailySelected)
                yield return MailReportPeriod.Daily;
        }
    }
}
