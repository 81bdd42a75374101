namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// How durations are shown (display.statisticsTimeSpanFormat); see TimeSpanSeconds.ToTimeSpanString.
/// </summary>
public enum TimeSpanFormat
{
    HoursAndMinutes,
    DecimalHours,
    CleanWithSeconds,
    MinutesWithSeconds
}
