using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// Computes users' day summaries from the activities of their computer usage timelines (active
/// or away) and the expected work hours, in the configured time zone. An activity counts for the
/// day it starts on.
/// </summary>
public class DayWorkSummaryService(ITimelineService timelineService, GlobalAppSettings appSettings)
{
    /// <summary>
    /// One summary for each day from from to to (inclusive).
    /// </summary>
    public async Task<DayWorkSummary[]> GetAsync(int userId, DateOnly from, DateOnly to, CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot();
        var timeZone = snapshot.GetTimeZoneInfoOrLocal();
        var expectedWorkHours = snapshot.GetWorkTimeExpectedWorkHours();
        var activities = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(timeline => timeline.OwnerId == userId && timeline.Schema.Type.Name == ChangeLogSchemas.ComputerUsage.Type.Name)
            .SelectMany(timeline => timeline.Activities)
            .Select(activity => (
                Start: TimeZoneInfo.ConvertTime(activity.TimeInterval.StartTime, timeZone),
                End: TimeZoneInfo.ConvertTime(activity.TimeInterval.EndTime, timeZone),
                IsActive: activity.Values.GetValueOrDefault("isActive") is true))
            .ToLookup(activity => DateOnly.FromDateTime(activity.Start.DateTime));

        return Enumerable.Range(0, to.DayNumber - from.DayNumber + 1).Select(from.AddDays).Select(date =>
        {
            var day = activities[date].ToArray();
            var workTime = Sum(day);
            var activeTime = Sum(day.Where(activity => activity.IsActive));
            // The expected hours of a week are spread over its five work days.
            var expectedWorkTime = expectedWorkHours.Enabled && date.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday)
                ? (TimeSpanSeconds)TimeSpan.FromHours(expectedWorkHours.Hours / 5)
                : TimeSpanSeconds.Zero;
            var start = day.Length == 0 ? default : day.Min(activity => activity.Start);
            var end = day.Length == 0 ? default : day.Max(activity => activity.End);

            return new DayWorkSummary(
                date,
                workTime,
                activeTime,
                (TimeSpanSeconds)(end - start),
                day.Length == 0 ? null : new DayInterval(TimeOnlyMinutes.FromTimeSpan((TimeSpanMinutes)start.TimeOfDay), TimeOnlyMinutes.FromTimeSpan((TimeSpanMinutes)end.TimeOfDay)),
                expectedWorkTime,
                expectedWorkHours.Enabled ? workTime - expectedWorkTime : TimeSpanSeconds.Zero);
        }).ToArray();
    }

    private static TimeSpanSeconds Sum(IEnumerable<(DateTimeOffset Start, DateTimeOffset End, bool IsActive)> activities) =>
        new(activities.Sum(activity => (long)(activity.End - activity.Start).TotalSeconds));
}
