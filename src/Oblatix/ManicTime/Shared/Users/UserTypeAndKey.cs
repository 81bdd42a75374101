namespace Oblatix.ManicTime.Shared.Users;

public static class UserTypeAndKey
{
    /// <summary>
    /// One string for a user's type and key, for example "ManicTime:ann@example.com".
    /// </summary>
    public static string Format(string userType, string userKey) => $"{userType}:{userKey}";
}
