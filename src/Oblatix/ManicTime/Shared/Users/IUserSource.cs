namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Where a user comes from: this server's own users, a Windows account or another sign-in. A
/// source is known by its user type and key.
/// </summary>
public interface IUserSource
{
    string UserType { get; }

    string UserKey { get; }

    string? Username { get; }

    Task<UserDetails> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken);
}
