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

    public string? LockSecret { get; init; }
}
