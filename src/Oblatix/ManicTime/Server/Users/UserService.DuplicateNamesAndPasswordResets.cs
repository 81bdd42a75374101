/*
 * Renames case-insensitive duplicate usernames so that one account per group keeps the name, and
 * resets a user's password either after checking a stored reset secret or without that check. Both
 * reset paths look up one user by type and key, hash the new password, and encrypt the token and
 * cookie secret with TripleDesCipher. They then save the updated user through _userDatabase and
 * return SaveAsync's result, or null when no user matches. Each method runs inside a profiler
 * scope.
 */
using System.Security.Claims;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
	public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task("UserService.RenameDuplicateUsernames");
		var allUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
		// Grouping ignores case, so "Bob" and "bob" share a group. Null usernames are skipped, and
		// only groups with more than one member are kept.
		var allUsersGroupedByUsername = allUsers
			.Where(u => u.Username != null)
			.GroupBy(u => u.Username!, StringComparer.OrdinalIgnoreCase)
			.ToDictionary(g => g.Key, g => g.ToArray())
			.Where(g => g.Value.Length > 1);

		foreach ((var username, var users) in allUsersGroupedByUsername)
		{
#pragma warning disable CS0618 // Type or member is obsolete
			// Under Windows authentication, the account whose UserKey matches the Windows lookup
			// keeps the name. Otherwise, or when nothing matches, the first user in the group
			// keeps it.
			var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
				? _windowsUserFinder.Find(username)
				: null;
#pragma warning restore CS0618 // Type or member is obsolete
			var activeUser = windowsUser != null
				? users.SingleOrDefault(u => u.UserKey.Equals(windowsUser.UserKey, StringComparison.OrdinalIgnoreCase)) ?? users[0]
				: users[0];
			var i = 0;
			foreach (var user in users.Where(u => u.UserId != activeUser.UserId))
			{
				// Suffixes run "_old", "_old1", "_old2", built from each user's own casing. For
				// example, three "bob" accounts leave one unchanged and rename the others to
				// "bob_old" and "bob_old1".
				var newName = user.Username + "_old" + (i == 0 ? "" : i.ToString());

				// Each rename is saved on its own, so a failure partway through keeps the earlier
				// renames.
				await _userDatabase.SaveAsync(user.Update(username: newName, name: user.DisplayName, userKey: user.UserKey), cancellationToken).ConfigureAwait(false);

				ApplicationLog.WriteInfo($"User with id {user.UserId} renamed from {user.Username} to {newName}.");
				i++;
			}
		}
	}

	// Tries to find the user. Returns result if found and ResetPassword credentials were valid.
	public async Task<ServerUser?> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task("UserService.ResetPasswordAsync");

		// All four values are required, and any empty one throws instead of returning null.
		if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) ||
		    string.IsNullOrEmpty(manicTimeUser.Password) ||
		    string.IsNullOrEmpty(manicTimeUser.Token) ||
		    string.IsNullOrEmpty(manicTimeUser.CookieSecret))
		{
			throw new ArgumentException("ResetPassword arguments are missing.");
		}

		var users = await _userDatabase
			.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken)
			.ConfigureAwait(false);

		// SingleOrDefault throws if more than one user shares this type and key.
		var user = users.SingleOrDefault();

		// Null is returned when no user matches, when the user has no stored reset secret, or when
		// the decrypted stored secret differs from the supplied one.
		if (user is not { PasswordResetSecret: not null } || TripleDesCipher.Decrypt(user.PasswordResetSecret) != manicTimeUser.PasswordResetSecret)
		{
			return null;
		}

		var hashedPassword = _passwordHasher.HashPassword(manicTimeUser.Password);
		var encryptedToken = TripleDesCipher.Encrypt(manicTimeUser.Token);
		var encryptedCookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);

		var userToSave = user.ResetPassword(hashedPassword, encryptedToken, encryptedCookieSecret);

		var updated = await _userDatabase
			.SaveAsync(userToSave, cancellationToken)
			.ConfigureAwait(false);

		return updated;
	}

	// Tries to find the user. Returns result if found and ResetPasswordHard credentials were valid.
	public async Task<ServerUser?> ResetPasswordHardAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task("UserService.ResetPasswordHardAsync");

		// Unlike ResetPasswordAsync, no reset secret is checked, so any single matching user gets
		// the new password.
		if (string.IsNullOrEmpty(manicTimeUser.Password) ||
		    string.IsNullOrEmpty(manicTimeUser.Token) ||
		    string.IsNullOrEmpty(manicTimeUser.CookieSecret))
		{
			throw new ArgumentException("ResetPasswordHard arguments are missing.");
		}

		var users = await _userDatabase
			.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken)
			.ConfigureAwait(false);

		var user = users.SingleOrDefault();

		if (user == null)
		{
			return null;
		}

		var hashedPassword = _passwordHasher.HashPassword(manicTimeUser.Password);
		var encryptedToken = TripleDesCipher.Encrypt(manicTimeUser.Token);
		var encryptedCookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);

		var userToSave = user.ResetPasswordHard(hashedPassword, encryptedToken, encryptedCookieSecret);

		var updated = await _userDatabase
			.SaveAsync(userToSave, cancellationToken)
			.ConfigureAwait(false);

		return updated;
	}
}
