using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Timesheets.EmailReports;

/// <summary>
/// Occurrences at a time of day in a time zone: every day, on the given days of the week, on a day
/// of each month, or on a day of a month each year.
/// </summary>
public class Schedule(ScheduleFrequency frequency, int? month, int? dayOfMonth, ISet<DayOfWeek>? daysOfWeek, TimeOnlyMinutes timeOfDay)
{
    /// <summary>
    /// The latest occurrence after lastScheduledUtcTime that is not later than utcNow, so occurrences
    /// missed in between count as one; if there is none yet, the first one after lastScheduledUtcTime.
    /// With no last time, the latest occurrence up to utcNow is due.
    /// </summary>
    public DateTimeSeconds GetNextScheduledUtcTime(DateTimeSeconds? lastScheduledUtcTime, DateTimeSeconds utcNow, TimeZoneInfo timeZone)
    {
        DateTimeSeconds? due = null;
        var day = DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeFromUtc(lastScheduledUtcTime ?? utcNow, timeZone)).AddYears(lastScheduledUtcTime == null ? -1 : 0).AddDays(-1);
        while (true)
        {
            day = day.AddDays(1);
            if (!IsScheduled(day))
            {
                continue;
            }

            var local = day.ToDateTime(timeOfDay.ToTimeOnly());
            var occurrence = (DateTimeSeconds)TimeZoneInfo.ConvertTimeToUtc(timeZone.IsInvalidTime(local) ? local.AddHours(1) : local, timeZone);
            if (lastScheduledUtcTime is { } last && !(occurrence > last))
            {
                continue;
            }

            if (occurrence > utcNow)
            {
                return due ?? occurrence;
            }

            due = occurrence;
        }
    }

    private bool IsScheduled(DateOnly day) => frequency switch
    {
        ScheduleFrequency.Daily => true,
        ScheduleFrequency.Weekly => daysOfWeek!.Contains(day.DayOfWeek),
        ScheduleFrequency.Monthly => day.Day == dayOfMonth,
        _ => day.Month == month && day.Day == dayOfMonth
    };
}
