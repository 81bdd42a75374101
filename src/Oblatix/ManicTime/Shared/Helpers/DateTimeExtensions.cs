namespace Oblatix.ManicTime.Shared.Helpers;

public static class DateTimeExtensions
{
    /// <summary>
    /// The day of the time, whatever its time of day.
    /// </summary>
    public static Date ToDate(this DateTime dateTime) => new(dateTime.Year, dateTime.Month, dateTime.Day);
}
