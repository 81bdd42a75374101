namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A row of the [User] table. It is immutable; a change gives a new instance.
/// </summary>
public record ServerUser
{
    public int UserId { get; init; }

    public string UserType { get; init; } = "";

    public string UserKey { get; init; } = "";

    public string? Username { get; init; }

    public string? DisplayName { get; init; }

    public bool Deleted { get; init; }

    /// <summary>
    /// Set (encrypted) while the user is locked: an invited user, or one locked since. Unlocking takes it.
    /// </summary>
    public string? LockSecret { get; init; }

    /// <summary>
    /// The password hash; Token and CookieSecret are encrypted.
    /// </summary>
    public string? Password { get; init; }

    public string? Token { get; init; }

    public string? CookieSecret { get; init; }

    /// <summary>
    /// Encrypted; set with the time of the request by ForgetPassword until the reset is used or expires.
    /// </summary>
    public string? PasswordResetSecret { get; init; }

    public DateTime? PasswordResetDate { get; init; }

    public string? MailError { get; init; }

    public int? PrimaryTeamId { get; init; }

    /// <summary>
    /// Kept beyond the licensed user limit.
    /// </summary>
    public bool Archived { get; init; }

    public bool Disabled { get; init; }

    /// <summary>
    /// The ids of the users who administer this user.
    /// </summary>
    public IReadOnlySet<int> AdministratedBy { get; init; } = new HashSet<int>();

    /// <summary>
    /// The lock secret given here is encrypted: a new local user is locked until it is unlocked with
    /// that secret. This server keeps no role, login, e-mail, user data, screenshot or
    /// archiving values for a user, so those arguments are not stored.
    /// </summary>
    public static ServerUser CreateNew(string userType, string userKey, string username, string? name, string? role = null,
        DateTime? lastLoginUtc = null, string? email = null, string? userData = null, long lastScreenshotUtc = 0,
        string? archivingAgent = null, string? lockSecret = null) =>
        new() { UserType = userType, UserKey = userKey, Username = username, DisplayName = name, LockSecret = lockSecret };

    public ServerUser Archive() => this with { Archived = true };

    public ServerUser Deactivate() => this with { Disabled = true };

    public ServerUser Delete() => this with { Deleted = true };

    public ServerUser Update(string username, string? name, string userKey) => this with { Username = username, DisplayName = name, UserKey = userKey };

    public ServerUser ResetPasswordHard(string password, string token, string cookieSecret) => this with { Password = password, Token = token, CookieSecret = cookieSecret };

    public ServerUser ResetPassword(string password, string token, string cookieSecret) => RemoveResetPassword().ResetPasswordHard(password, token, cookieSecret);

    public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate) => this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

    public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

    public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

    public ServerUser Unlock(string password, string token, string cookieSecret) => ResetPasswordHard(password, token, cookieSecret) with { LockSecret = null };

    public ServerUser SetMailError(string mailError) => this with { MailError = mailError };

    public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };
}
