using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Screenshots;

/// <summary>
/// The screenshot records, one document each by id.
/// </summary>
public class ScreenshotsDiagnosticsService(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    public async Task DeleteScreenshotsForUserAsync(string userId, CancellationToken cancellationToken)
    {
        foreach (var screenshot in await documentDatabase.GetAsync<ScreenshotRecord>(DocumentQuery.All, cancellationToken).ConfigureAwait(false))
        {
            if (screenshot.UserId == userId)
            {
                await documentDatabase.DeleteAsync(screenshot, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<ScreenshotRecord>(screenshot => screenshot.Id));
}
