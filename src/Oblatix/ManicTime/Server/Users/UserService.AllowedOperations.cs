using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Dapper;
using Oblatix.ManicTime.Server.Properties;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    using Settings = Properties.Settings;

    public partial class UserService : IUserService
    {
        [SupportedOSPlatform("windows")]
        private async Task UpdateNameFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
        {
            using DbConnection db = await connectionProvider.GetOpenConnectionAsync(cancellationToken);
        }

        private async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
        {
            using DbConnection db = await connectionProvider.GetOpenConnectionAsync(cancellationToken);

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

        /// <summary>
        /// What every user may do with the users it is given: report on them.
        /// </summary>
        private static readonly IReadOnlySet<ServerUserOperation> CoreUserOperations = new HashSet<ServerUserOperation> { ServerUserOperation.GenerateReports };

        /// <summary>
        /// What may be done with a user that one administers: everything.
        /// </summary>
        private static readonly IReadOnlySet<ServerUserOperation> ModifyableUserOperations = Enum.GetValues<ServerUserOperation>().ToHashSet();

        private Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken) => _userDatabase.GetAllUsersAsync(cancellationToken);
    }
}
