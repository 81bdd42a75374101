using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Server.Configuration;
using Oblatix.ManicTime.Server.Email;
using Oblatix.ManicTime.Server.Extensions;
using Oblatix.ManicTime.Server.Properties;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Settings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<ServerUser> ForgetPasswordAsync(ManicTimeUser manicTimeUser,
            CancellationToken cancellationToken)
        {
            using DbConnection db = await dataContext.OpenDatabaseAsync(cancellationToken);

            const string query = @"
    SELECT UserId, Username, UserType, Disabled, WindowsUsername, DisplayName, CreatedTime, Deleted, PasswordResetTime, MailError,
        CONVERT(bit, IIF(Password IS NOT NULL, 1, 0)) AS HasPassword
    FROM [User]
    WHERE Username = @Username 
        AND Deleted = 0 
        AND UserType = 'Manictime'
    ORDER BY UserId
    ";

            // The reset window is stamped before reading so the returned user already carries the
            // new PasswordResetTime. The update matches the same Username, Deleted and UserType
            // filter as the select, so the stamped row is the one read back.
            await db.ExecuteAsync(
                "UPDATE [User] SET PasswordResetTime = DATEADD(hh, @ResetHours, GETUTCDATE()) WHERE Username = @Username AND Deleted = 0 AND UserType = 'Manictime'",
                new { manicTimeUser.Username, ResetHours = Settings.Default.ResetPasswordValidTimeInHours });

            // QuerySingleAsync throws when no active Manictime user has this name, or when several
            // do. In those cases the reset time may already have been written by the update above.
            ServerUser serverUser = await db.QuerySingleAsync<ServerUser>(query, new { manicTimeUser.Username });
            
            return serverUser;
        }

        public async Task<ServerUser> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        {
            using DbConnection db = await dataContext.OpenDatabaseAsync(cancellationToken);

            const string query = @"
    SELECT UserId, Username, UserType, Disabled, WindowsUsername, DisplayName, CreatedTime, Deleted, PasswordResetTime, MailError,
        CONVERT(bit, IIF(Password IS NOT NULL, 1, 0)) AS HasPassword
    FROM [User]
    WHERE Username = @Username AND Deleted = 0 AND UserType = 'Manictime' AND PasswordResetTime > GETUTCDATE()
    ORDER BY UserId
    ";

            // Returns null when there is no matching user or the reset window has passed. The
            // comparison is strict, so a reset expiring exactly now is rejected.
            ServerUser? serverUser = await db.QuerySingleOrDefaultAsync<ServerUser>(query, new { manicTimeUser.Username });
            return serverUser;
        }

        public async Task<ServerUser?> ResetPasswordHardAsync(ManicTimeUser manicTimeUser,
            CancellationToken cancellationToken)
        {
            using DbConnection db = await dataContext.OpenDatabaseAsync(cancellationToken);

            const string resetQuery = @"
    SELECT UserId, Username, UserType, Disabled, WindowsUsername, DisplayName, CreatedTime, Deleted, PasswordResetTime, MailError,
        CONVERT(bit, IIF(Password IS NOT NULL, 1, 0)) AS HasPassword
    FROM [User]
    WHERE Username = @Username 
        AND Deleted = 0 
        AND UserType = 'Manictime'
    ORDER BY UserId";

            // Unlike ResetPasswordAsync, this ignores PasswordResetTime, so the user is found
            // whether or not a reset was requested or has expired.
            ServerUser? serverUser = await db.QuerySingleOrDefaultAsync<ServerUser>(resetQuery, new { manicTimeUser.Username });
            return serverUser;
        }

        public async Task ChangeUserEmailAsync(int userId, string? email, CancellationToken cancellationToken)
        {
            using DbConnection db = await dataContext.OpenDatabaseAsync(cancellationToken);

            // Upsert of the per-user EmailAddress setting: the update is tried first, and the
            // insert runs only when no row was changed. The two statements are not wrapped in a
            // transaction here.
            string query = @"
UPDATE [Setting] SET SerializedValue = @email WHERE Setting = 'EmailAddress' AND UserId = @userId
IF @@ROWCOUNT = 0
	INSERT INTO [Setting] (Setting, UserId, SerializedValue) VALUES ('EmailAddress', @userId, @email)
";
            await db.ExecuteAsync(query, new { userId, email });
            // A new address clears any recorded mail error by storing an empty string, not null.
            await SetMailErrorAsync(userId, "", cancellationToken);
            await RemoveAllExpiredPasswordResetsAsync(cancellationToken);
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            using DbConnection db = await dataContext.OpenDatabaseAsync(cancellationToken);

            string query = @"
UPDATE [User] SET PasswordResetTime = null WHERE PasswordResetTime IS NOT NULL AND PasswordResetTime < GETUTCDATE()
";
            await db.ExecuteAsync(query);
        }

        public async Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken)
        {
            using DbConnection db = await dataContext.OpenDatabaseAsync(cancellationToken);

            await db.ExecuteAsync($@"
UPDATE [User] SET MailError = @mailError WHERE UserId = @userId
",
                new
                {
                    userId,
                    mailError
                });
        }

        [SupportedOSPlatform("windows")]
        private async Task UpdateNameFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
        {
            using DbConnection db = await dataContext.OpenDatabaseAsync(cancellationToken);
        }

        private async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
        {
            using DbConnection db = await dataContext.OpenDatabaseAsync(cancellationToken);

            // The subquery limits the delete to ids that still exist in [User]. If the user row is
            // already gone, nothing is deleted.
            await db.ExecuteAsync($@"
DELETE FROM [CustomSetting] WHERE UserId IN (
    SELECT UserId FROM [User] WHERE UserId = @userId
)", new
            {
                userId = user.UserId
            });

            // Same guard as above: settings are removed only while the [User] row is present, so
            // this must run before the user row is deleted.
            await db.ExecuteAsync($@"
DELETE FROM [Setting] WHERE UserId IN (
	SELECT UserId FROM [User] WHERE UserId = @userId
)",
                new
                {
                    userId = user.UserId
                });
        }

        public IUserSource CreateUserSource(string username, string? displayName = null,
            string? password = null, string? token = null, string? cookieSecret = null, string? lockSecret = null,
            string? passwordResetSecret = null) =>
            new ManicTimeUser(username, displayName, password, token, cookieSecret, lockSecret, passwordResetSecret);

        public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
        {
            using DbConnection db = await dataContext.OpenDatabaseAsync(cancellationToken);

            // The Active Directory refresh applies only to Windows users and only when group sync
            // is enabled.
            if (windowsOptions.Value.UseActiveDirectoryGroups && serverUser.UserType == UserType.Windows)
                await UpdateNameFromActiveDirectoryAsync(serverUser, cancellationToken);

            // The user is read back from the database instead of the passed object, so the caller
            // gets the current stored values.
            return (await db.QuerySingleAsync<ServerUser>(@"SELECT * FROM [User] WHERE UserId = @UserId",
                new { serverUser.UserId }));
        }

        public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
        {
            // Deleted users do not count toward the licence. A count equal to UserLimit already
            // returns false, so the limit is the first count that is not allowed.
            var currentUserCount = (await GetUsersAsync(cancellationToken)).Count(u => !u.Deleted);
            return currentUserCount < Settings.Default.UserLimit;
        }

        public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
            IEnumerable<ServerUser> users,
            int currentUserId,
            CancellationToken cancellationToken = default)
        {
            using var db = await connectionProvider.GetOpenConnectionAsync(cancellationToken);

            // Finds users the current user is nested under, through AdvancedUsers or GroupUsers,
            // that are not deleted and not Windows users. UNION ALL can return the same UserId
            // twice, which is harmless because only the HashSet of ids is used.
            var query = $@"SELECT AdvancedUser.UserId, AdvancedUsers.NestedUserId FROM AdvancedUsers 
                                 JOIN [User] AS AdvancedUser ON AdvancedUsers.UserId = AdvancedUser.UserId
                                 WHERE NestedUserId = @CurrentUserId AND AdvancedUser.Deleted = 0 AND UserType != '{UserType.Windows}'
                                 UNION ALL
                                 SELECT GroupUser.UserId, GroupUsers.NestedUserId FROM GroupUsers 
                                  JOIN [User] as GroupUser ON GroupUsers.UserId = GroupUser.UserId
                                  WHERE NestedUserId = @CurrentUserId AND GroupUser.Deleted = 0 AND UserType != '{UserType.Windows}'";

            var nestedSuperUsersIds = await db.QueryAsync<(int userId, int nestedUserId)>(query,
                new { CurrentUserId = currentUserId });

            // Only the containing user's id matters here; nestedUserId always equals currentUserId
            // because of the WHERE clause.
            var nestedSuperUsersIdsLookup = new HashSet<int>(nestedSuperUsersIds.Select(x => x.userId));

            static IReadOnlySet<ServerUserOperation> ApplyInheritanceToOperations(
                IReadOnlySet<ServerUserOperation> operations)
            {
                // Each granted operation pulls in the operations it implies, and the originals are
                // kept by the Union. For example, {DeleteUser} becomes {DeleteUser,
                // DeleteScreenshots, RemoveUser, ReadFullUser}. The expansion is one level only:
                // ClearScreenshots is not added for DeleteUser even though DeleteScreenshots
                // implies it.
                return operations.Union(operations.SelectMany<ServerUserOperation, ServerUserOperation>(operation => operation switch
                {
                    ServerUserOperation.RemoveUser => [ServerUserOperation.ReadFullUser],
                    ServerUserOperation.GenerateReports => [
                        ServerUserOperation.ReadFullUser,
                        ServerUserOperation.RemoveUser
                    ],
                    ServerUserOperation.DisableUser => [
                        ServerUserOperation.DisableUser,
                        ServerUserOperation.ReadFullUser,
                        ServerUserOperation.RemoveUser
                    ],
                    ServerUserOperation.ChangeUserPassword => [
                        ServerUserOperation.ReadFullUser,
                        ServerUserOperation.RemoveUser
                    ],
                    ServerUserOperation.ChangeUserEmail => [
                        ServerUserOperation.ReadFullUser,
                        ServerUserOperation.RemoveUser
                    ],
                    ServerUserOperation.DeleteScreenshots => [
                        ServerUserOperation.ClearScreenshots,
                        ServerUserOperation.ReadFullUser,
                        ServerUserOperation.RemoveUser
                    ],
                    ServerUserOperation.ClearScreenshots => [
                        ServerUserOperation.ReadFullUser,
                        ServerUserOperation.RemoveUser
                    ],
                    ServerUserOperation.EditUser => [
                        ServerUserOperation.ReadFullUser,
                        ServerUserOperation.RemoveUser
                    ],
                    ServerUserOperation.MoveUser => [
                        ServerUserOperation.ReadFullUser,
                        ServerUserOperation.RemoveUser
                    ],
                    ServerUserOperation.ChangeUserName => [
                        ServerUserOperation.ReadFullUser,
                        ServerUserOperation.RemoveUser
                    ],
                    ServerUserOperation.DeleteUser => [
                        ServerUserOperation.DeleteScreenshots,
                        ServerUserOperation.RemoveUser,
                        ServerUserOperation.ReadFullUser
                    ],
                    _ => []
                })).ToHashSet();
            }

            // Admins always get ModifyableUserOperations unchanged, without the inheritance
            // expansion. Windows users get nothing when they sit in the current user's advanced or
            // group nesting, otherwise only CoreUserOperations. Other users get
            // CoreUserOperations, plus ModifyableUserOperations when AdministratedBy contains
            // currentUserId; both Windows and other users are then passed through
            // ApplyInheritanceToOperations.
            return users.ToDictionary(user => user.UserId,
                user => user.UserType == UserType.Admin
                          ? ModifyableUserOperations
                          : ApplyInheritanceToOperations(
                              user.UserType == UserType.Windows
                                  ? nestedSuperUsersIdsLookup.Contains(user.UserId)
                                      ? new HashSet<ServerUserOperation>()
                                      : CoreUserOperations
                                  : CoreUserOperations.Union(user.AdministratedBy.Contains(currentUserId)
                                                           ? ModifyableUserOperations
                                                           : []).ToHashSet()));
        }

        public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId,
            ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default)
        {
            var permissions = await GetAllowedOperationsAsync([user], currentUserId, cancellationToken);

            // A user missing from the result map is treated as having no permissions rather than
            // throwing.
            return permissions.TryGetValue(user.UserId, out var operations)
                   && operations.Contains(serverUserOperation);
        }
    }
}
