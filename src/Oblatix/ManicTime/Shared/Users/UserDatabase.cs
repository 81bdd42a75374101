using Dapper;
using Oblatix.ManicTime.Shared.Database;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Reads and writes the [User] table.
/// </summary>
public class UserDatabase(DatabaseConnectionProvider connectionProvider) : IUserDatabase
{
    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
    {
        await using var connection = await connectionProvider.GetOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var users = await connection.QueryAsync<ServerUser>(
            "SELECT * FROM [User] WHERE Deleted = 0 AND (@UserType IS NULL OR UserType = @UserType) AND (@UserKey IS NULL OR UserKey = @UserKey) ORDER BY UserId",
            new { query.UserType, query.UserKey }).ConfigureAwait(false);
        return users.ToArray();
    }

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => GetAsync(UserDatabaseQuery.All, cancellationToken);
}
