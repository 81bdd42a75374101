namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Which users to read. All means every user that is not marked as deleted.
/// </summary>
public record UserDatabaseQuery
{
    public static UserDatabaseQuery All { get; } = new();
}
