using System.Data.Common;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Database;

/// <summary>
/// Opens connections to the server's SQLite database, one file in the data folder.
/// </summary>
public class DatabaseConnectionProvider(GlobalAppSettings appSettings)
{
    public async Task<DbConnection> GetOpenConnectionAsync(CancellationToken cancellationToken)
    {
        var connection = new SqliteConnection($"Data Source={Path.Combine(appSettings.GetSnapshot().DataDir(), "server.db")}");
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        return connection;
    }
}
