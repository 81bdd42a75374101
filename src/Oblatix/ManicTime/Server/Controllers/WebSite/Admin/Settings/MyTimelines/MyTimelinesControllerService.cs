/*
 * Merges one timeline into its owner's server tag timeline and then deletes the source, which
 * requires Operation.EditTimelines. The source is loaded first, then the owner's server tag
 * timeline, and merging a timeline into itself is refused. Tags are imported in TagMode.Merge
 * while only the target is locked. That lock is released before the source is locked and deleted,
 * so the two locks are never held together. If the import throws, the delete step never runs and
 * the source timeline is kept.
 */
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.ServerTagging;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Locking;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines
{
    public class MyTimelinesControllerService
    {
        readonly ITimelineService _timelineService;
        readonly ServerTagTimelineService _serverTagTimelineService;
        readonly TagImportService _tagImportService;
        readonly TimelineLockService _timelineLockService;
        readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        /// <summary>
        /// Applied separately to each of the two lock acquisitions, so the merge can wait up to 10
        /// seconds for each lock.
        /// </summary>
        readonly TimeSpan _timelineLockTimeout = TimeSpan.FromSeconds(10);

        public MyTimelinesControllerService(
            ITimelineService timelineService,
            ServerTagTimelineService serverTagTimelineService,
            TagImportService tagImportService,
            TimelineLockService timelineLockService,
            IAuthorizationTokenAccessor authorizationTokenAccessor) 
        {
            _timelineService = timelineService;
            _serverTagTimelineService = serverTagTimelineService;
            _tagImportService = tagImportService;
            _timelineLockService = timelineLockService;
            _authorizationTokenAccessor = authorizationTokenAccessor;
        }

        public async Task MergeTimelineIntoServerTagTimelineAsync(string sourceTimelineKey, CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTimelines);

            var sourceTimeline = await _timelineService.GetTimelineAsync(sourceTimelineKey, cancellationToken).ConfigureAwait(false);
            // A missing source is reported as not found, while a missing target below is a
            // validation failure.
            if (sourceTimeline == null) throw new NotFoundException($"Timeline {sourceTimelineKey} not found!");

            var serverTagTimeline = await _serverTagTimelineService.GetServerTagTimelineAsync(sourceTimeline.OwnerId, cancellationToken).ConfigureAwait(false);
            if (serverTagTimeline == null) throw new OperationValidationException($"Server tag timeline for user {sourceTimeline.OwnerId} not found!");
            // Without this check, a server tag timeline would import into itself and then be
            // deleted.
            if (serverTagTimeline.TimelineKey == sourceTimeline.TimelineKey) throw new OperationValidationException($"Cannot merge same timeline!");
            // Only the target is locked during the import, because only the target is written to.
            using (await _timelineLockService.LockTimelineForUpdateAsync(serverTagTimeline.TimelineKey, _timelineLockTimeout, cancellationToken).ConfigureAwait(false))
            {
                await _tagImportService.ImportFromTimelineAsync(serverTagTimeline, sourceTimeline, TagMode.Merge, cancellationToken).ConfigureAwait(false);
            }

            using (await _timelineLockService.LockTimelineForUpdateAsync(sourceTimeline.TimelineKey, _timelineLockTimeout, cancellationToken).ConfigureAwait(false))
            {
                // The delete gives a fixed reason text, which records that the timeline was merged
                // rather than simply removed.
                await _timelineService.DeleteTimelineAsync(sourceTimeline.TimelineKey, "Merged into server tag timeline", null, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
