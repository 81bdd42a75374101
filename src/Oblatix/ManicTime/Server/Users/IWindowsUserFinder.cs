namespace Oblatix.ManicTime.Server.Users;

/// <summary>
/// Finds Windows accounts, on Windows only.
/// </summary>
public interface IWindowsUserFinder
{
    WindowsUser? Find(string username);

    WindowsUser? FindBySecurityId(string securityIdentifier);
}
