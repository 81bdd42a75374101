namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// The user found or made for a source; AlreadyExisted is false when it was made.
/// </summary>
public record GetOrCreateUserResult(ServerUser ServerUser, bool AlreadyExisted);
