namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Values of ServerUser.UserType.
/// </summary>
public static class UserType
{
    public const string Admin = "Admin";

    public const string Windows = "Windows";
}
