namespace Oblatix.ManicTime.Shared.AppSettings;

public static class SettingsScopes
{
    /// <summary>
    /// Example: user 42 gives the scope ("User", "42").
    /// </summary>
    public static SettingsScope User(int userId) => new("User", userId.ToString());
}
