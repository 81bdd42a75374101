using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Display;
using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Reporting.Formatting;

/// <summary>
/// Report figures as the display settings show them.
/// </summary>
public static class ReportFormatting
{
    /// <summary>
    /// Both the decimal separator and the time span format come from the display settings.
    /// </summary>
    public static string FormatDuration(this IGlobalAppSettingsSnapshot snapshot, TimeSpanSeconds value) =>
        value.ToTimeSpanString(new FormatTimeSpanOptions(snapshot.GetDisplayDecimalSeparator(), snapshot.GetDisplayStatisticsTimeSpanFormat(), null, false, false, true, true));

    /// <summary>
    /// Invariant culture keeps AM and PM in English: 13:05 shows as "13:05" or "1:05 PM".
    /// </summary>
    public static string FormatTimeOfDay(this IGlobalAppSettingsSnapshot snapshot, TimeOnlyMinutes value) =>
        value.ToTimeOnly().ToString(snapshot.GetDisplayHourFormat() == DisplayHourFormat.Hour24 ? "HH:mm" : "h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
}
