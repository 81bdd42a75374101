using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Screenshots;

/// <summary>
/// The screenshot records, one document each by id.
/// </summary>
public class ScreenshotsDiagnosticsService(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    /// <summary>
    /// UserId is a string here, unlike the int user ids elsewhere, so callers must pass it in the
    /// stored form.
    /// </summary>
    public Task DeleteScreenshotsForUserAsync(string userId, CancellationToken cancellationToken) => documentDatabase.DeleteAllAsync<ScreenshotRecord>(screenshot => screenshot.UserId == userId, cancellationToken);

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<ScreenshotRecord>(screenshot => screenshot.Id));
}
