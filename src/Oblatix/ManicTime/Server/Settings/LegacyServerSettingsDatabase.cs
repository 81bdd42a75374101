/*
 * Wraps a document database to read and write the single legacy server settings document.
 * Configure is reachable only through the IDocumentDatabase interface, and it registers the
 * ServerSettings document type with the wrapped database.
 */
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Settings;

public class LegacyServerSettingsDatabase : IDocumentDatabase
{
    private readonly DocumentDatabase _documentDatabase;

    public LegacyServerSettingsDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }
    
    public async Task<ServerSettings?> GetAsync(CancellationToken cancellationToken)
    {
        var serverSettings = await _documentDatabase.GetAsync<ServerSettings>(DocumentQuery.All, cancellationToken).ConfigureAwait(false);
        // Yields null when no settings document is stored, and throws if more than one exists.
        return serverSettings.SingleOrDefault();
    }

    public async Task UpdateAsync(ServerSettings settings, CancellationToken cancellationToken)
    {
        await _documentDatabase.UpdateAsync(settings, cancellationToken).ConfigureAwait(false);
    }

    void IDocumentDatabase.Configure()
    {
        _documentDatabase.Configure(DocumentConfiguration.Create<ServerSettings>());
    }
}
