namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// The time an activity covers; valid when it ends after it starts.
/// </summary>
public record ActivityTimeInterval(DateTimeOffset StartTime, DateTimeOffset EndTime)
{
    public static ActivityTimeInterval? CreateValidOrNull(DateTimeOffset startTime, DateTimeOffset endTime) =>
        endTime > startTime ? new ActivityTimeInterval(startTime, endTime) : null;

    public KeyValuePair<string, object> CreateFieldValue() => new("timeInterval", this);
}
