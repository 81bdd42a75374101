using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// A user's timeline, stored as one document with its activities. A timeline with no device is
/// kept on the server itself.
/// </summary>
public class Timeline
{
    public required string TimelineKey { get; init; }

    public int OwnerId { get; init; }

    public required ChangeLogSchema Schema { get; init; }

    public string? DeviceName { get; init; }

    public List<TimelineActivity> Activities { get; init; } = [];

    public string GetDeviceDisplayName() => DeviceName ?? "Server";
}
