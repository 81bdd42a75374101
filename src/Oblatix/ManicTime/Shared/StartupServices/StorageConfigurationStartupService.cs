using Dapper;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// Applies the shipped schema to the database and configures the document stores.
/// </summary>
public class StorageConfigurationStartupService(DatabaseConnectionProvider connectionProvider, IEnumerable<IDocumentDatabase> documentDatabases) : IStartupService
{
    /// <summary>
    /// The file is read from beside the executable, so it must be deployed with the build.
    /// </summary>
    private static readonly string SchemaFile =
        Path.Combine(AppContext.BaseDirectory, "Oblatix", "ManicTime", "Shared", "Database", "Schema.sql");

    public static string DefaultProviderName { get; set; } = "SQLite";

    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        await using (var connection = await connectionProvider.GetOpenConnectionAsync(cancellationToken).ConfigureAwait(false))
        {
            // The whole schema file runs as one command on every start, so its statements must be
            // able to run again on an existing database.
            await connection.ExecuteAsync(await File.ReadAllTextAsync(SchemaFile, cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
        }

        // The document stores are configured only after the schema has been applied.
        foreach (var documentDatabase in documentDatabases)
        {
            documentDatabase.Configure();
        }

        return StartupServiceStartResult.Success;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
