namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Which users to read. All means every user that is not marked as deleted, archived ones included.
/// </summary>
public record UserDatabaseQuery
{
    public static UserDatabaseQuery All { get; } = new();

    public string? UserType { get; init; }

    public string? UserKey { get; init; }

    public int[]? UserIds { get; init; }

    public bool IncludeArchived { get; init; } = true;

    public bool IncludeMarkedAsDeleted { get; init; }

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserType = userType, UserKey = userKey };

    public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };
}
