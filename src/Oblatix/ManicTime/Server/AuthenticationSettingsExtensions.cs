using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// Every caller of AuthenticationType() lies in this namespace, and they share no imported one, so
/// the reader stands here rather than beside the others in Shared.AppSettings.
/// </summary>
public static class AuthenticationSettingsExtensions
{
    /// <summary>
    /// "ManicTime" (the server's own users, the default), "Windows" or "OpenIdConnect".
    /// </summary>
    public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("authentication.type")!;
}
