using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Server.ServerTagging;

public class TagImportService(DocumentDatabase documentDatabase)
{
    /// <summary>
    /// Merge: adds the source's tag activities that the target does not hold yet, and stores the
    /// target.
    /// </summary>
    public async Task ImportFromTimelineAsync(Timeline target, Timeline source, TagMode mode, CancellationToken cancellationToken)
    {
        var held = target.Activities.Select(activity => activity.ToJson()).ToHashSet();
        target.Activities.AddRange(source.Activities.Where(activity => held.Add(activity.ToJson())));
        await documentDatabase.UpdateAsync(target, cancellationToken).ConfigureAwait(false);
    }
}
