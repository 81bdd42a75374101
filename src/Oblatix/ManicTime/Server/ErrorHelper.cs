/*
 * Builds an error message for a failure on a timeline, adding the owner's display name, device
 * name and schema type name where they can be found. CreateTimelineErrorMessageAsync asks
 * GetTimelineDetailsAsync for those details. That lookup logs and swallows its own failures and
 * returns null, so the message falls back to the bare key instead of failing. The exception's full
 * text is appended in both forms.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server
{
    public class ErrorHelper
    {
        private readonly ITimelineService _timelineService;
        private readonly IUserDatabase _userDatabase;

        public ErrorHelper(ITimelineService timelineService, IUserDatabase userDatabase)
        {
            _timelineService = timelineService;
            _userDatabase = userDatabase;
        }

        public async Task<string> CreateTimelineErrorMessageAsync(Exception ex, string timelineKey, CancellationToken cancellationToken)
        {
            var additional = await GetTimelineDetailsAsync(timelineKey, cancellationToken).ConfigureAwait(false);
            // Null means either that the timeline was not found or that the lookup threw; the
            // message then holds only the key and the exception text.
            if (additional == null)
            {
                return $"Error on timeline {timelineKey}. {ex}";
            }
            return $"Error on timeline {additional.Item1}, {additional.Item2}, {additional.Item3}, {additional.Item4}. {ex}";
        }

        private async Task<Tuple<string, string, string, string>> GetTimelineDetailsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var timeline = await _timelineService.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
                if (timeline != null)
                {
                    // SingleOrDefault gives null when no user matches, and an empty owner name is
                    // used then. It throws when more than one user comes back, and the catch below
                    // turns that into a null result.
                    var owner = (await _userDatabase.GetUsersAsync(cancellationToken, timeline.OwnerId).ConfigureAwait(false)).SingleOrDefault();
                    return Tuple.Create(
                        timelineKey,
                        owner == null ? "" : owner.DisplayName,
                        timeline.GetDeviceDisplayName(),
                        timeline.Schema.Type.Name);
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
            return null;
        }
    }
}
