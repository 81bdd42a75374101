namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// Work that starts once the web host runs and stops with it.
/// </summary>
public interface IStartupService
{
    Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);
}

public enum StartupServiceStartResult
{
    Success
}
