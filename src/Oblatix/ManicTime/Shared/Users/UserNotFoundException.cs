namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// The user asked for is not one that may be used here.
/// </summary>
public class UserNotFoundException() : Exception("User not found.");
