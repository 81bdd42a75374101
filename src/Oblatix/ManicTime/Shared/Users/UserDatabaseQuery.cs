namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Which users to read. All means every user that is not marked as deleted.
/// </summary>
public record UserDatabaseQuery
{
    public static UserDatabaseQuery All { get; } = new();

    public string? UserType { get; init; }

    public string? UserKey { get; init; }

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserType = userType, UserKey = userKey };
}
