using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

namespace Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// An activity of a timeline: the time it covers and its values (for example "name" and
/// "isActive").
/// </summary>
public record TimelineActivity(ActivityTimeInterval TimeInterval, EntityValues Values);
