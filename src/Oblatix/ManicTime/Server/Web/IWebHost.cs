using System.Reflection;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Server.Web;

public interface IWebHost
{
    void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class;

    bool Start();

    /// <summary>
    /// The address the server listens on, once started.
    /// </summary>
    string? Url { get; }

    void Stop(string reason);
}
