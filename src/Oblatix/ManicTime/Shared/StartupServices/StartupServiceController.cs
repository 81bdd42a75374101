using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// Starts every startup service in the order of registration, and stops the started ones in the
/// reverse order.
/// </summary>
public class StartupServiceController(IEnumerable<IStartupService> startupServices)
{
    private readonly List<IStartupService> _started = new();

    public async Task StartAllServicesAsync(CancellationToken cancellationToken)
    {
        foreach (var service in startupServices)
        {
            var result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
            ApplicationLog.WriteInfo("Startup service {0}: {1}", service.GetType().Name, result);
            // A service is added only after its StartAsync returns. A start that throws leaves
            // that service out and stops the services after it from starting.
            _started.Add(service);
        }
    }

    public async Task StopAllServicesAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        // One deadline shared by all the stops: the timeout or the caller's cancellation,
        // whichever comes first.
        using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutSource.CancelAfter(timeout);
        for (var i = _started.Count - 1; i >= 0; i--)
        {
            try
            {
                await _started[i].StopAsync(timeoutSource.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // A failing stop is logged, and the earlier services are still stopped.
                ApplicationLog.WriteError(e);
            }
        }

        // Cleared so that a second call stops nothing again.
        _started.Clear();
    }
}
