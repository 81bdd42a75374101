/*
 * Creates, deactivates and changes the email of server users, each time building or loading a
 * ServerUser, deriving a changed copy and saving that copy through the user database. Archive,
 * Deactivate, Update and ResetPasswordHard return a value that is reassigned, so later steps must
 * use the returned user. Created users get type "ManicTime", and only that type may change email.
 */
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService {
  public async Task<ServerUser> CreateUserAsync(
    IUserSource manicTimeUser,
    CancellationToken cancellationToken
  ) {
    using var _ = Profiler.Task("UserService.CreateUserAsync");

    // A source that is not a ManicTimeUser makes this cast throw before any validation.
    var validManicTimeUser = (ManicTimeUser)manicTimeUser;
    if (string.IsNullOrEmpty(validManicTimeUser.LockSecret) || string.IsNullOrEmpty(validManicTimeUser.Username) || !validManicTimeUser.ValidateEmail()) {
      throw new ArgumentException("CreateUser arguments are invalid or missing.");
    }

    var encryptedLockSecret = TripleDesCipher.Encrypt(validManicTimeUser.LockSecret);

    var newServerUser = ServerUser.CreateNew(
      "ManicTime",
      validManicTimeUser.UserKey,
      validManicTimeUser.Username,
      validManicTimeUser.DisplayName,
      lockSecret: encryptedLockSecret
    );

    // Over the license limit the user is still saved, but archived instead of rejected.
    var isUserCountBelowLicenseLimit = await this.IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
    if (!isUserCountBelowLicenseLimit) {
      newServerUser = newServerUser.Archive();
    }

    var result = await _userDatabase.SaveAsync(newServerUser, cancellationToken).ConfigureAwait(false);

    return result;
  }

  public async Task<ServerUser?> DeactivateUserAsync(ServerUser serverUser, CancellationToken cancellationToken) {
    var users = await _userDatabase.GetAsync(
      UserDatabaseQuery.All.WithUserTypeAndKey(serverUser.UserType, serverUser.UserKey),
      cancellationToken
    ).ConfigureAwait(false);

    // SingleOrDefault throws if the type and key match more than one user; no match returns null.
    ServerUser? user = users.SingleOrDefault();
    if (user == null) {
      return null;
    }

    var deactivatedUser = user.Deactivate();
    return await _userDatabase.SaveAsync(deactivatedUser, cancellationToken).ConfigureAwait(false);
  }

  public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken) {
    using var _ = Profiler.Task("UserService.ChangeUserEmailAsync");

    var users = await _userDatabase.GetAsync(
      UserDatabaseQuery.All.WithUserIds(userId),
      cancellationToken
    ).ConfigureAwait(false);

    ServerUser? user = users.SingleOrDefault();
    if (user == null)
      throw new NotFoundException($"User with id {userId} could not be found.");
    if (user.UserType != "ManicTime")
      throw new UserNotFoundException();

    // The new email is passed as both the first and the third argument.
    user = user.Update(
      email,
      user.DisplayName,
      email
    );

    // Users with a password keep it, but get two freshly generated, encrypted tokens.
    if (user.Password != null) {
      user = user.ResetPasswordHard(
        user.Password,
        TripleDesCipher.Encrypt(_tokenGenerator.Generate()),
        TripleDesCipher.Encrypt(_tokenGenerator.Generate())
      );
    }

    // Saved with CancellationToken.None, so the caller's token cannot cancel the write once the
    // checks pass.
    await _userDatabase.SaveAsync(user, CancellationToken.None).ConfigureAwait(false);
    _logger.LogInformation($"User updated: {user.UserId},{user.UserKey},{user.Username}");
  }
}
