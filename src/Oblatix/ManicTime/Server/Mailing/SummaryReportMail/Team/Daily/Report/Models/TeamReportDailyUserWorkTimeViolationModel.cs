/*
 * Turns one user's work-time violation into display strings for the daily team report mail: actual
 * and expected work time share one set of format options built from the given decimal separator,
 * and the difference is rendered with a variant of those options.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Daily.Report.Models;

public record TeamReportDailyUserWorkTimeViolationModel(
    string DisplayName,
    string WorkTime,
    string ExpectedWorkTime,
    string Difference
)
{
    public static TeamReportDailyUserWorkTimeViolationModel Create(
        TeamReportUserWorkTimeViolations violation,
        string decimalSeparator)
    {
        var formatOptions = new FormatTimeSpanOptions(
            decimalSeparator,
            TimeSpanFormat.CleanWithSeconds,
            null,
            false,
            false,
            true,
            true
        );

        return new TeamReportDailyUserWorkTimeViolationModel(
            DisplayName: violation.DisplayName,
            WorkTime: violation.ActualWorkTime.ToTimeSpanString(formatOptions),
            ExpectedWorkTime: violation.ExpectedWorkTime.ToTimeSpanString(formatOptions),
            Difference: violation.Difference.ToTimeSpanString(formatOptions with
            {
                Format = TimeSpanFormat.MinutesWithSeconds
            })
        );
    }
}
