using System.Reflection;

namespace Oblatix.ManicTime.Shared;

public static class MainAssembly
{
    /// <summary>
    /// The server's assembly; its folder holds the files shipped with it.
    /// </summary>
    public static Assembly Current { get; } = typeof(MainAssembly).Assembly;
}
