/*
 * Converts between stored email report settings with their send state and the combined report
 * shape used by the server. ToServerMailReportSettings merges a report with its optional state and
 * turns the UTC last-send times into local times of the given zone. ToSaveFormat goes the other
 * way for legacy data, splitting one combined document into a report and a state record.
 */
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Mailing.EmailReport;
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Shared.Helpers;

namespace Oblatix.ManicTime.Server.Settings;

public static class MailReportSettingsHelper
{
    public static EmailReportWithState? ToServerMailReportSettings(EmailReportSettings? report, EmailReportStateSettings? reportState, TimeZoneInfo timeZone) {
        // A missing report yields null even when a state exists, while a missing state only leaves
        // the last-send times empty.
        if (report == null)
        {
            return null;
        }
        
        // Only weekly, monthly and yearly last-send times are carried over; daily and the other
        // state fields have no counterpart here.
        return new EmailReportWithState
        {
            WeeklyLastSend = GetLocalTime(reportState?.WeeklyLastSentUtcTime),
            MonthlyLastSend = GetLocalTime(reportState?.MonthlyLastSentUtcTime),
            AnnualLastSend = GetLocalTime(reportState?.YearlyLastSentUtcTime),
            IsDailySelected = report.IsDailySelected,
            IsWeeklySelected = report.IsWeeklySelected,
            IsMonthlySelected = report.IsMonthlySelected,
            IsAnnualSelected = report.IsYearlySelected,
            Recipients = report.Recipients,
            TeamId = report.TeamId,
            UserId = report.UserId,
            Id = report.Id,
            StartTime = report.TimeOfDay,
            EmailReportType = EmailReportTypeFormatter.ParseMailReportType(report.MailReportType),
            OvertimeThreshold = report.OvertimeThreshold
        };

        DateTime? GetLocalTime(Shared.Time.DateTimeSeconds? utcTime)
        {
            // For example, 12:00 UTC in a zone at UTC+2 becomes 14:00.
            return utcTime.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(utcTime.Value, timeZone) : null;
        }
    }

    public static (EmailReportSettings, EmailReportStateWithLegacySettings) ToSaveFormat(LegacyEmailReportWithStateDocument reportWithState)
    {
        // The recipients text is split into one entry per line. UserId is set to null, so migrated
        // reports belong only to a team, and daily selection, report type and overtime threshold
        // keep their defaults.
        var report = new EmailReportSettings
        {
            IsWeeklySelected = reportWithState.IsWeeklySelected,
            IsMonthlySelected = reportWithState.IsMonthlySelected,
            IsYearlySelected = reportWithState.IsAnnualSelected,
            Recipients = reportWithState.Recipients.SplitIntoLines().ToArray(),
            TeamId = reportWithState.TeamId,
            UserId = null,
            Id = reportWithState.Id,
            TimeOfDay = reportWithState.StartTime
        };
        
        // Legacy send times go into the local-time fields only; every UTC field and the two
        // trailing positional arguments are null.
        EmailReportStateWithLegacySettings reportState = new EmailReportStateWithLegacySettings(
            reportWithState.Id, 
            DailyLastSentLocalTime: null,
            WeeklyLastSentLocalTime: reportWithState.WeeklyLastSend,
            WorkWeekLastSentLocalTime: null,
            MonthlyLastSentLocalTime: reportWithState.MonthlyLastSend,
            PreviousMonthLastSentLocalTime: null,
            YearlyLastSentLocalTime: reportWithState.AnnualLastSend, 
            DailyLastSentUtcTime: null,
            WeeklyLastSentUtcTime: null,
            WorkWeekLastSentUtcTime: null,
            MonthlyLastSentUtcTime: null,
            PreviousMonthLastSentUtcTime: null,
            YearlyLastSentUtcTime: null,
            null,
            null);
        
        return (report, reportState);
    }   
}
