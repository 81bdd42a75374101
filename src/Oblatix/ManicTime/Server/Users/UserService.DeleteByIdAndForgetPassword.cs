/*
 * Deletes users and records forgotten-password requests through the user database, and also strips
 * a user's custom work-hour entries from global settings and deletes the timelines the user owns.
 * DeleteAsync saves the deleted record first and only then calls RemoveAllUserReferencesAsync with
 * the saved user. ForgetPasswordAsync validates its input, looks the user up by type and key, and
 * saves reset data only for an unlocked user.
 */
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task(nameof(UserService) + ".Delete");

        // The query filters on a single id, so SingleOrDefault gives the matching user or null
        // when none exists.
        var user = (await _userDatabase.GetAsync(
            UserDatabaseQuery.All.WithUserIds(userId),
            cancellationToken).ConfigureAwait(false)).SingleOrDefault();

        // A missing or already deleted user returns without error, so calling delete twice does
        // nothing the second time.
        if (user == null || user.Deleted)
        {
            return;
        }

        // The saved record, not the local one, goes on to reference removal, so that step works
        // with what the database returned.
        user = await _userDatabase.SaveAsync(user.Delete(), cancellationToken).ConfigureAwait(false);

        await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser?> ForgetPasswordAsync(
        ManicTimeUser manicTimeUser,
        CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task(nameof(UserService) + "." + nameof(ForgetPasswordAsync));

        // An empty secret or a null date throws before any database lookup.
        if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret)
            || manicTimeUser.PasswordResetDate == null)
        {
            throw new ArgumentException("ForgetPassword arguments are missing.");
        }

        var users = await _userDatabase.GetAsync(
            UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey),
            cancellationToken).ConfigureAwait(false);

        var user = users.SingleOrDefault();
        // An unknown user and a user with a non-empty LockSecret both yield null, so callers
        // cannot tell the two cases apart.
        if (user == null || !string.IsNullOrEmpty(user.LockSecret))
        {
            return null;
        }

        // The secret is stored in encrypted form, and the null-forgiving operator relies on the
        // check above.
        var passwordResetSecret = TripleDesCipher.Encrypt(manicTimeUser.PasswordResetSecret!);
        var saveUserRecord = user.ForgetPassword(passwordResetSecret, manicTimeUser.PasswordResetDate.Value);

        var savedUser = await _userDatabase.SaveAsync(saveUserRecord, cancellationToken).ConfigureAwait(false);
        return savedUser;
    }

    public async Task UpdateDefaultCustomWorkHours(int userId, CancellationToken cancellationToken)
    {
        var globalSettings = _globalAppSettings.GetSnapshot();

        // OpenIdConnect authentication with multitenancy enabled uses the default updater; any
        // other combination uses the global-scope updater.
        using var settingsUpdater = globalSettings.AuthenticationType() == "OpenIdConnect" && globalSettings.MultitenancyEnabled()
            ? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None)
            : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);

        var customWorkTimes = settingsUpdater.GetWorkTimeCustomWorkTime();
        var userWorkTimes = customWorkTimes.Where(settings => settings.UserId == userId).ToArray();
        // When the user has no entries, nothing is written or committed.
        if (!userWorkTimes.Any())
        {
            return;
        }

        // The shortened list is written back to the updater and then committed.
        customWorkTimes.RemoveRange(userWorkTimes);
        settingsUpdater.SetWorkTimeCustomWorkTime(customWorkTimes);
        await settingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task UpdateActiveTimeTrackingAsync(int userId, CancellationToken cancellationToken)
    {
        var allTimelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        // Only timelines whose OwnerId matches are deleted, one after another, each call passing
        // the literal "DeleteUser" and null.
        var userActiveTimelines = allTimelines.Where(_ => _.OwnerId == userId);
        foreach (var userActiveTimeline in userActiveTimelines)
        {
            await _timelineService.DeleteTimelineAsync(userActiveTimeline.TimelineKey, "DeleteUser", null, cancellationToken)
                                  .ConfigureAwait(false);
        }
    }
}
