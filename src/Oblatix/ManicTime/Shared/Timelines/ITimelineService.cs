namespace Oblatix.ManicTime.Shared.Timelines;

public interface ITimelineService
{
    Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken);

    Task<IEnumerable<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Deletes the timeline, if it exists, and logs the reason and who deleted it (null: the server).
    /// </summary>
    Task DeleteTimelineAsync(string timelineKey, string reason, string? deletedBy, CancellationToken cancellationToken);
}
