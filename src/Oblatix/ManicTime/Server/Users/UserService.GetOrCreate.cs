/*
 * Resolves a user source to its stored server user and creates the record the first time that
 * source is seen. GetOrCreateUserAsync holds a lock keyed by user type and key, then looks the
 * user up by those two values. If no user is found, it saves a new one, archived when the license
 * limit is already reached. If the user exists and the username has changed, it saves the new
 * username. GetOrCreateUsersAsync does this for each source in turn, and GetAsync only looks the
 * user up, without locking or creating.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Profiling;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        // The profiling scope lasts to the end of the method, so it also times the wait for the
        // lock below.
        using var _ = Profiler.Task(nameof(UserService) + "." + nameof(GetOrCreateUserAsync));

        // Lock the call per user as it can create new user to the database and method is called from multiple background processes in parallel  
        using var __ = await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);

        // "userSource" usernames from 3rd party sources can be unreliable/changes often e.g. Todoist - use userType & userKey instead
        var serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
        if (serverUser == null)
        {
            // A missing ManicTimeUser is never created here and throws UserNotFoundException
            // instead.
            if (userSource is ManicTimeUser)
                throw new UserNotFoundException();

            using var ___ = Profiler.Task("CreateUser");

            // Details are fetched while the lock is held, with a ten-second timeout. Only Name is
            // used, and a null name becomes an empty string.
            var userDetails = await userSource.GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);
            
            serverUser = ServerUser.CreateNew(
                userType: userSource.UserType,
                userKey: userSource.UserKey,
                username: userSource.Username ?? "",
                name: userDetails.Name ?? "",
                role: null,
                lastLoginUtc: null,
                email: null,
                userData: null,
                lastScreenshotUtc: 0,
                archivingAgent: null);

            // Over the limit, the new user is still saved, but in archived form rather than being
            // rejected.
            if (!await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false))
            {
                serverUser = serverUser.Archive();
            }

            serverUser = await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);

            // The second argument is false for a newly created user and true for an existing one.
            return new GetOrCreateUserResult(serverUser, false);
        }
        else
        {
            // ManicTime username is allowed to change
            if (serverUser.Username != (userSource.Username ?? ""))
                serverUser = await _userDatabase.SaveAsync(serverUser.Update(username: userSource.Username ?? "", name: serverUser.DisplayName, serverUser.UserKey), cancellationToken).ConfigureAwait(false);

            return new GetOrCreateUserResult(serverUser, true);
        }
    }

    public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task(nameof(UserService) + "." + nameof(GetOrCreateUsersAsync));

        var serverUsers = new List<ServerUser>();
        // Sources are resolved one after another, and the results keep the input order. A repeated
        // source finds the user created by its earlier entry, so the same user appears twice.
        foreach (var userSource in userSources)
        {
            serverUsers.Add((await GetOrCreateUserAsync(userSource, cancellationToken).ConfigureAwait(false)).ServerUser);
        }

        return serverUsers.ToArray();
    }

    public async Task<ServerUser> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task(nameof(UserService) + "." + nameof(GetAsync));
        // SingleOrDefault returns null when no user matches and throws when more than one does.
        return (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
    }
}
