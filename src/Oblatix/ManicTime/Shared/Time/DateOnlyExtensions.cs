namespace Oblatix.ManicTime.Shared.Time;

public static class DateOnlyExtensions
{
    /// <summary>
    /// The first day of the week that holds the date.
    /// </summary>
    public static DateOnly WeekStart(this DateOnly date, DayOfWeek firstDayOfWeek) => date.AddDays(-(((int)date.DayOfWeek - (int)firstDayOfWeek + 7) % 7));

    public static DateOnly MonthStart(this DateOnly date) => new(date.Year, date.Month, 1);
}
