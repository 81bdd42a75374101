/*
 * Checks license seats, locks a single user, and cleans up deleted users and stale password
 * resets. Each method reads users through _userDatabase, and the mutating ones save the value
 * returned by a user method such as Lock or RemoveResetPassword. None of these methods needs
 * another to be called first.
 */
using System.Linq.Expressions;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<bool> IsLicensedRoleAvailableAsync(LicensedUserRole role, CancellationToken cancellationToken = default)
    {
        var license = _licenseReader.GetStatus();
        // Only non-archived users count toward the seat total.
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
        // If there is no license, the lifted comparison with null is false, so no role is
        // available. Example: 10 users and 10 seats gives false, and 9 users gives true.
        return users.Length < license?.Details.SeatCount;
    }

    public async Task<ServerUser> LockUserAsync(IUserSource user, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("UserService.LockUserAsync", null);
        // The direct cast throws InvalidCastException for any other IUserSource implementation.
        var userParameter = (ManicTimeUser)user;
        if (string.IsNullOrEmpty(userParameter.LockSecret))
            throw new ArgumentException("LockUser arguments are missing.");

        var dbUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(userParameter.UserType, userParameter.UserKey), cancellationToken).ConfigureAwait(false);
        // Throws if more than one user matches the type and key, and returns null when none do.
        var dbUser = dbUsers.SingleOrDefault();
        if (dbUser == null)
            return null;

        // The lock secret is encrypted before it is stored.
        var userToSave = dbUser.Lock(TripleDesCipher.Encrypt(userParameter.LockSecret));
        return await _userDatabase.SaveAsync(userToSave, cancellationToken).ConfigureAwait(false);
    }

    public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("UserService.RemoveAllDeletedUserReferences", null);
        // Marked-as-deleted users are excluded by default, so they must be requested explicitly
        // here.
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true}, cancellationToken).ConfigureAwait(false);
        foreach (var user in users.Where(a => a.Deleted))
        {
            await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("UserService.RemoveAllExpiredPasswordResetsAsync", null);
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);
        foreach (var user in users.Where(a =>
                     a.PasswordResetSecret != null &&
                     a.PasswordResetDate.HasValue &&
                     (DateTime.Now.Subtract(a.PasswordResetDate.Value).TotalDays > 1)))
        {
            await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
        }
    }
}
