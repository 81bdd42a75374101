/*
 * Applies changes to stored users through the shared user database. Most methods load a user,
 * build a changed copy through a ServerUser method, and save that copy, returning the saved result
 * when the method returns a user. Each method opens a profiler scope that ends when the method
 * returns. Unlocking checks the stored lock secret before it hashes the new password and encrypts
 * the token and cookie secret. Names are refreshed from Windows accounts only when the
 * authentication type is "Windows".
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<ServerUser> SetPrimaryTeamAsync(
            int userId,
            int? primaryTeamId,
            CancellationToken cancellationToken)
        {
            using var disposable = Profiler.Task("UserService.SetPrimaryTeamAsync");

            // SingleOrDefault throws if more than one user matches; if no user matches, it yields
            // null and the method returns null without saving.
            var serverUser = (await this._userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserIds(userId),
                    cancellationToken)
                .ConfigureAwait(false))
                .SingleOrDefault();

            if (serverUser == null)
                return null;

            // The changed copy is saved, not serverUser; a null primaryTeamId is passed through
            // unchanged.
            ServerUser updatedUser = serverUser.SetPrimaryTeamId(primaryTeamId);

            return await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServerUser> UnlockUserAsync(
            IUserSource user,
            CancellationToken cancellationToken)
        {
            using var disposable = Profiler.Task("UserService.UnlockUserAsync");

            // The direct cast throws if user is not a ManicTimeUser, before any argument check
            // runs.
            ManicTimeUser manicTimeUser = (ManicTimeUser) user;
            if (string.IsNullOrEmpty(manicTimeUser.LockSecret) || string.IsNullOrEmpty(manicTimeUser.Password)
                || string.IsNullOrEmpty(manicTimeUser.Token) || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
                throw new ArgumentException("UnlockUser arguments are missing.");
            // This lookup uses CancellationToken.None, so only the final save observes
            // cancellationToken.
            ServerUser lockedUser = (await _userDatabase
                .GetAsync(
                    UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey),
                    CancellationToken.None).ConfigureAwait(false)).SingleOrDefault();
            // An unknown user, a user with no stored lock secret and a wrong secret all return
            // null, so callers cannot tell which case occurred.
            if (lockedUser == null || lockedUser.LockSecret == null
                                   || !LockSecretMatches(TripleDesCipher.Decrypt(lockedUser.LockSecret), manicTimeUser.LockSecret))
                return null;
            // The password is stored as a hash, while the token and cookie secret are stored in
            // reversible encrypted form.
            string hashedPassword = this._passwordHasher.HashPassword(manicTimeUser.Password);
            string encryptedToken = TripleDesCipher.Encrypt(manicTimeUser.Token);
            string encryptedCookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);
            ServerUser unlockedUser = lockedUser.Unlock(hashedPassword, encryptedToken, encryptedCookieSecret);

            return await _userDatabase.SaveAsync(unlockedUser, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Compares the UTF-16 bytes of both strings with FixedTimeEquals, so the time taken does
        /// not depend on where the contents differ. Strings of different lengths return false. Two
        /// nulls match, and a single null does not.
        /// </summary>
        private static bool LockSecretMatches(string expected, string actual)
        {
            if (expected == null || actual == null)
                return expected == actual;
            return CryptographicOperations.FixedTimeEquals(
                MemoryMarshal.AsBytes(expected.AsSpan()),
                MemoryMarshal.AsBytes(actual.AsSpan()));
        }

        public async Task SetMailErrorAsync(
            int userId,
            string mailError,
            CancellationToken cancellationToken)
        {
            using var disposable = Profiler.Task("UserService.SetMailErrorAsync");

            var serverUser = (await _userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserIds(userId),
                    cancellationToken)
                .ConfigureAwait(false))
                .SingleOrDefault();

            if (serverUser == null)
                throw new ArgumentException($"User with id {userId} could not be found.");
            // Only ManicTime users with a non-empty lock secret can take a mail error; every other
            // user throws instead of saving.
            if (serverUser.UserType != "ManicTime")
                throw new InvalidOperationException("Invalid user type");
            if (string.IsNullOrEmpty(serverUser.LockSecret))
                throw new InvalidOperationException("Invalid user active status.");

            ServerUser user = serverUser.SetMailError(mailError);

            await this._userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateNameFromActiveDirectory(
            ServerUser user,
            CancellationToken cancellationToken)
        {
            using var disposable = Profiler.Task("UserService.UpdateNameFromActiveDirectory");

            // UserKey is passed as the Windows security id for the lookup.
            WindowsUser windowsUser = this._globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
                ? this._windowsUserFinder.FindBySecurityId(user.UserKey)
                : null;

            if (windowsUser == null)
                return;
            // Passes a 30-second timeout; a null result leaves name null.
            var userDetails = await windowsUser.GetUserDetailsAsync(TimeSpan.FromSeconds(30.0), cancellationToken);

            var name = userDetails?.Name;

            // With a null name and an unchanged username, nothing is saved. With a null name and a
            // changed username, the save keeps the old display name.
            if ((name == null || user.DisplayName == name)
                && user.Username == windowsUser.Username)
                return;

            // UserKey is written back unchanged; only the username and display name can differ.
            await _userDatabase.SaveAsync(user.Update(windowsUser.Username, name ?? user.DisplayName, user.UserKey), cancellationToken).ConfigureAwait(false);
        }
    }
}
