using System.Data;
using Dapper;
using Oblatix.ManicTime.Shared.Database;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Reads and writes the [User] table.
/// </summary>
public class UserDatabase(DatabaseConnectionProvider connectionProvider) : IUserDatabase
{
    /// <summary>
    /// These columns are written on both insert and update. UserId is left out because the database
    /// assigns it on insert and it is the key on update. A column missing here is never saved.
    /// </summary>
    private static readonly string[] Columns = ["UserType", "UserKey", "Username", "DisplayName", "Deleted", "LockSecret", "Password", "Token", "CookieSecret",
        "PasswordResetSecret", "PasswordResetDate", "MailError", "PrimaryTeamId", "Archived", "Disabled", "AdministratedBy"];

    /// <summary>
    /// Dapper type handlers are global, so this one is registered once, before the first query.
    /// </summary>
    static UserDatabase() => SqlMapper.AddTypeHandler(new UserIdSetHandler());

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
    {
        await using var connection = await connectionProvider.GetOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // A filter is off when its parameter is null or false. UserIds are sent as JSON array
        // text, e.g. [3,5], and read back by SQLite's json_each. An empty list gives [] and
        // matches no user.
        var users = await connection.QueryAsync<ServerUser>(
            "SELECT * FROM [User] WHERE (@IncludeMarkedAsDeleted OR Deleted = 0) AND (@IncludeArchived OR Archived = 0) AND (@UserType IS NULL OR UserType = @UserType) AND (@UserKey IS NULL OR UserKey = @UserKey) AND (@UserIds IS NULL OR UserId IN (SELECT value FROM json_each(@UserIds))) ORDER BY UserId",
            new { query.IncludeMarkedAsDeleted, query.IncludeArchived, query.UserType, query.UserKey, UserIds = query.UserIds == null ? null : $"[{string.Join(",", query.UserIds)}]" }).ConfigureAwait(false);
        return users.ToArray();
    }

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => GetAsync(UserDatabaseQuery.All, cancellationToken);

    public Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds) => GetAsync(UserDatabaseQuery.All.WithUserIds(userIds), cancellationToken);

    public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
    {
        await using var connection = await connectionProvider.GetOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // UserId 0 means a new user, which is inserted; any other id is an update. RETURNING *
        // hands back the stored row, including the new UserId. An update of a missing UserId
        // returns no row, and QuerySingleAsync throws.
        return await connection.QuerySingleAsync<ServerUser>(user.UserId == 0
            ? $"INSERT INTO [User] ({string.Join(", ", Columns)}) VALUES ({string.Join(", ", Columns.Select(column => "@" + column))}) RETURNING *"
            : $"UPDATE [User] SET {string.Join(", ", Columns.Select(column => $"{column} = @{column}"))} WHERE UserId = @UserId RETURNING *",
            user).ConfigureAwait(false);
    }

    public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        await using var connection = await connectionProvider.GetOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Removes the row itself, unlike the Deleted flag, which only hides a user from queries
        // that leave out deleted users.
        await connection.ExecuteAsync("DELETE FROM [User] WHERE UserId = @userId", new { userId }).ConfigureAwait(false);
    }

    /// <summary>
    /// ServerUser.AdministratedBy is stored as the user ids separated by commas.
    /// </summary>
    private class UserIdSetHandler : SqlMapper.TypeHandler<IReadOnlySet<int>>
    {
        /// <summary>
        /// Empty text gives an empty set, and "3,5" gives {3, 5}. Text that is not a number throws.
        /// </summary>
        public override IReadOnlySet<int> Parse(object value) => ((string)value).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToHashSet();

        /// <summary>
        /// Null is stored as empty text, the same as an empty set.
        /// </summary>
        public override void SetValue(IDbDataParameter parameter, IReadOnlySet<int>? value) => parameter.Value = string.Join(",", value ?? new HashSet<int>());
    }
}
