namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// A change in a timeline's change log, made to the entity of that id.
/// </summary>
public class Change
{
    public int EntityId { get; init; }
}
