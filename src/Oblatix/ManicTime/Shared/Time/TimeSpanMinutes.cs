namespace Oblatix.ManicTime.Shared.Time;

/// <summary>
/// A duration to the whole minute.
/// </summary>
public readonly record struct TimeSpanMinutes(int Minutes)
{
    public static explicit operator TimeSpanMinutes(TimeSpan value) => new((int)value.TotalMinutes);
}
