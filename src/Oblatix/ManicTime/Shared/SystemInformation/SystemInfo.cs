using System.Reflection;

namespace Oblatix.ManicTime.Shared.SystemInformation;

public class SystemInfo
{
    public static SystemInfo Current { get; } = new();

    /// <summary>
    /// Computed once, when Current is first created.
    /// </summary>
    public string ApplicationVersionString { get; } = MainAssembly.Current.GetName().Version!.ToString();
}
