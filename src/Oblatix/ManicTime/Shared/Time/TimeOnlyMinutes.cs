namespace Oblatix.ManicTime.Shared.Time;

/// <summary>
/// A time of day to the whole minute: minutes since midnight.
/// </summary>
public readonly record struct TimeOnlyMinutes(int Minutes)
{
    public static TimeOnlyMinutes Midnight { get; } = new(0);

    public static TimeOnlyMinutes FromTimeSpan(TimeSpanMinutes timeOfDay) => new(timeOfDay.Minutes);

    public TimeOnly ToTimeOnly() => new(Minutes / 60, Minutes % 60);

    public static bool operator <(TimeOnlyMinutes left, TimeOnlyMinutes right) => left.Minutes < right.Minutes;

    public static bool operator >(TimeOnlyMinutes left, TimeOnlyMinutes right) => left.Minutes > right.Minutes;
}
