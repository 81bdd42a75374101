using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Server.ServerTagging;

public class ServerTagTimelineService(ITimelineService timelineService)
{
    /// <summary>
    /// The owner's tag timeline that is kept on the server (it has no device); null when there is none.
    /// </summary>
    public async Task<Timeline?> GetServerTagTimelineAsync(int ownerId, CancellationToken cancellationToken) =>
        (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .FirstOrDefault(timeline => timeline.OwnerId == ownerId && timeline.DeviceName == null && timeline.Schema.Type.Name == ChangeLogSchemas.Tag.Type.Name);
}
