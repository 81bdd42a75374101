using System.Net.Mail;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user of this server itself, signing in with a user name (an e-mail address) and password. Its
/// key is the user name in lower case. The values are the ones the user gives (not encrypted or hashed).
/// </summary>
public class ManicTimeUser(string username, string? displayName, string? password, string? token, string? cookieSecret, string? lockSecret,
    string? passwordResetSecret) : IUserSource
{
    public string UserType => "ManicTime";

    public string UserKey => Username.ToLowerInvariant();

    public string Username { get; } = username;

    public string? DisplayName { get; } = displayName;

    public string? Password { get; } = password;

    public string? Token { get; } = token;

    public string? CookieSecret { get; } = cookieSecret;

    public string? LockSecret { get; } = lockSecret;

    public string? PasswordResetSecret { get; } = passwordResetSecret;

    /// <summary>
    /// A reset secret is given when the reset is asked for, so this is the time the user was made.
    /// </summary>
    public DateTime? PasswordResetDate { get; } = passwordResetSecret == null ? null : DateTime.Now;

    public bool ValidateEmail() => MailAddress.TryCreate(Username, out _);

    public Task<UserDetails> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken) => Task.FromResult(new UserDetails(DisplayName));
}
