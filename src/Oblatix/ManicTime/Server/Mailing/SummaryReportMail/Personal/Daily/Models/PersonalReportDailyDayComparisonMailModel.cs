using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;
using Oblatix.ManicTime.Server.Reporting.Formatting;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Models;

/// <summary>
/// One day of the daily comparison as display text; "-" where a value is missing.
/// </summary>
public record PersonalReportDailyDayComparisonMailModel(
    string Overtime,
    string TimeAtWork,
    string ActiveTime,
    string Started,
    string Ended,
    string MostProductive,
    string RemotePercentage)
{
    /// <summary>
    /// A null day gives a null model, not a row of dashes.
    /// </summary>
    public static PersonalReportDailyDayComparisonMailModel? Create(PersonalReportDailyComparisonDay? day, IGlobalAppSettingsSnapshot snapshot, ITranslation translation)
    {
        if (day == null)
        {
            return null;
        }

        // Durations and times are always formatted; only MostProductive and RemotePercentage fall
        // back to "-". RemotePercentage 40 gives "40%" plus the translated remote label in
        // brackets.
        return new PersonalReportDailyDayComparisonMailModel(
            snapshot.FormatDuration(day.Overtime),
            snapshot.FormatDuration(day.TimeAtWork),
            snapshot.FormatDuration(day.ActiveTime),
            snapshot.FormatTimeOfDay(day.Started),
            snapshot.FormatTimeOfDay(day.Ended),
            day.MostProductiveBetween ?? "-",
            day.RemotePercentage == null ? "-" : $"{day.RemotePercentage}% ({translation.Translate("summaryReportMail.remote")})");
    }
}
