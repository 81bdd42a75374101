using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Time;

/// <summary>
/// A duration to the whole second; it may be negative (an overtime below the expected work time).
/// </summary>
public readonly record struct TimeSpanSeconds(long Seconds)
{
    public static TimeSpanSeconds Zero { get; } = new(0);

    public TimeSpanSeconds Add(TimeSpanSeconds other) => new(Seconds + other.Seconds);

    public static TimeSpanSeconds operator +(TimeSpanSeconds left, TimeSpanSeconds right) => left.Add(right);

    public static TimeSpanSeconds operator -(TimeSpanSeconds left, TimeSpanSeconds right) => new(left.Seconds - right.Seconds);

    public static bool operator <(TimeSpanSeconds left, TimeSpanSeconds right) => left.Seconds < right.Seconds;

    public static bool operator >(TimeSpanSeconds left, TimeSpanSeconds right) => left.Seconds > right.Seconds;

    /// <summary>
    /// The cast truncates toward zero: 1.9 s gives 1 s, and -1.9 s gives -1 s.
    /// </summary>
    public static explicit operator TimeSpanSeconds(TimeSpan value) => new((long)value.TotalSeconds);

    public static implicit operator TimeSpan(TimeSpanSeconds value) => TimeSpan.FromSeconds(value.Seconds);

    /// <summary>
    /// For example 5430 s gives "1h 30m 30s" (CleanWithSeconds), "90m 30s" (MinutesWithSeconds),
    /// "1:30" (HoursAndMinutes) or "1.51h" (DecimalHours); without units the parts are joined with ":".
    /// </summary>
    public string ToTimeSpanString(FormatTimeSpanOptions options)
    {
        // ZeroText replaces zero only when it is set. With a null ZeroText, zero is formatted like
        // any other value.
        if (Seconds == 0 && options.ZeroText != null)
        {
            return options.ZeroText;
        }

        // A minus sign appears only with ShowMinusSign, and a plus sign only for positive values
        // with ShowPlusSign. Zero never gets a sign.
        var sign = Seconds < 0 ? options.ShowMinusSign ? "-" : "" : options.ShowPlusSign && Seconds > 0 ? "+" : "";
        // The parts are built from the absolute value, and the sign is put in front at the end.
        var seconds = Math.Abs(Seconds);
        // Hours are not capped at 24: 90000 s gives 25.
        var hours = (seconds / 3600).ToString(options.PadHours ? "00" : "0");
        // This is the minute within the hour, 0 to 59. MinutesWithSeconds uses the total minutes
        // instead.
        var minutes = seconds / 60 % 60;
        // DecimalHours rounds to two places in the invariant culture, then swaps its point for
        // DecimalSeparator. With units, zero parts are dropped: 3600 s gives "1h", and 0 gives
        // "0s".
        var text = options.Format switch
        {
            TimeSpanFormat.DecimalHours => Math.Round(seconds / 3600m, 2).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture).Replace(".", options.DecimalSeparator) + (options.ShowUnits ? "h" : ""),
            TimeSpanFormat.HoursAndMinutes => options.ShowUnits ? $"{hours}h {minutes}m" : $"{hours}:{minutes:00}",
            TimeSpanFormat.MinutesWithSeconds => options.ShowUnits ? $"{seconds / 60}m {seconds % 60}s" : $"{seconds / 60}:{seconds % 60:00}",
            _ => options.ShowUnits
                ? string.Join(" ", new[] { (seconds / 3600, "h"), (minutes, "m"), (seconds % 60, "s") }.Where(part => part.Item1 > 0).Select(part => $"{part.Item1}{part.Item2}").DefaultIfEmpty("0s"))
                : $"{hours}:{minutes:00}:{seconds % 60:00}"
        };

        return sign + text;
    }
}
