/*
 * Turns a mailing-layer EmailReportWithState into a flat UI record with the same fields. StartTime
 * becomes a string, and the report type becomes its response enum through
 * EmailReportTypeFormatter.
 */
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Mailing.EmailReport;
using System;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports
{
    /// <summary>
    /// The parameter order of this positional record fixes the constructor used in
    /// FromEmailReportWithState, so reordering fields means updating that call.
    /// </summary>
    public record EmailReportWithStateModel(
        string Id,
        int? TeamId,
        int? UserId,
        bool IsDailySelected,
        bool IsWeeklySelected,
        bool IsMonthlySelected,
        bool IsAnnualSelected,
        string[] Recipients,
        string StartTime,
        EmailReportTypeModel EmailReportType,
        int OvertimeThreshold,
        DateTime? WeeklyLastSend,
        DateTime? MonthlyLastSend,
        DateTime? AnnualLastSend)
    {
        /// <summary>
        /// Null input returns null, so callers must handle a missing report; otherwise each field
        /// is passed across in declaration order.
        /// </summary>
        public static EmailReportWithStateModel? FromEmailReportWithState(EmailReportWithState? emailReportWithState)
        {
            if (emailReportWithState == null)
            {
                return null;
            }
            
            return new EmailReportWithStateModel(
                emailReportWithState.Id,
                emailReportWithState.TeamId,
                emailReportWithState.UserId,
                emailReportWithState.IsDailySelected,
                emailReportWithState.IsWeeklySelected,
                emailReportWithState.IsMonthlySelected,
                emailReportWithState.IsAnnualSelected,
                emailReportWithState.Recipients,
                emailReportWithState.StartTime.ToString(),
                EmailReportTypeFormatter.ToResponseEnum(emailReportWithState.EmailReportType),
                emailReportWithState.OvertimeThreshold,
                emailReportWithState.WeeklyLastSend,
                emailReportWithState.MonthlyLastSend,
                emailReportWithState.AnnualLastSend);
        }
    }
}
