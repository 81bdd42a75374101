namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// What a user source tells about its user; Name is the display name, if it has one.
/// </summary>
public record UserDetails(string? Name);
