using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// The timelines, one document each in the document database, by timeline key.
/// </summary>
public class TimelineService(DocumentDatabase documentDatabase) : ITimelineService, IDocumentDatabase
{
    /// <summary>
    /// Timeline documents are keyed by TimelineKey.
    /// </summary>
    public void Configure() => documentDatabase.Configure(DocumentConfiguration.Create<Timeline>(timeline => timeline.TimelineKey));

    /// <summary>
    /// Loads every timeline and filters in memory. Keys are compared ordinally and
    /// case-sensitively.
    /// </summary>
    public async Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken) =>
        (await GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).FirstOrDefault(timeline => timeline.TimelineKey == timelineKey);

    public Task<IEnumerable<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken) =>
        documentDatabase.GetAsync<Timeline>(DocumentQuery.All, cancellationToken);

    public async Task DeleteTimelineAsync(string timelineKey, string reason, string? deletedBy, CancellationToken cancellationToken)
    {
        var timeline = await GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
        // An unknown key is not an error: nothing is deleted and nothing is logged.
        if (timeline != null)
        {
            await documentDatabase.DeleteAsync(timeline, cancellationToken).ConfigureAwait(false);
            // A null deletedBy is logged as "the server".
            ApplicationLog.WriteInfo("Timeline {0} deleted by {1}: {2}", timelineKey, deletedBy ?? "the server", reason);
        }
    }
}
