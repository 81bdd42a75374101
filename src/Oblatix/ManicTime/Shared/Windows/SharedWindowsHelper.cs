namespace Oblatix.ManicTime.Shared.Windows;

public static class SharedWindowsHelper
{
    /// <summary>
    /// The NetBIOS name of the domain of the account the server runs as: the machine's domain, or
    /// the machine's own name outside a domain.
    /// </summary>
    public static string GetMachineNetBiosDomain() => Environment.UserDomainName;
}
