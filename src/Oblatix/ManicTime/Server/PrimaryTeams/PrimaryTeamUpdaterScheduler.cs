using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

/// <summary>
/// Runs the primary team update once after a delay. A new schedule replaces one that is still
/// waiting; updates never run at the same time.
/// </summary>
public class PrimaryTeamUpdaterScheduler(PrimaryTeamUpdater primaryTeamUpdater)
{
    private readonly object _lock = new();
    private CancellationTokenSource _waiting = new();
    private Task _running = Task.CompletedTask;
    private bool _stopped;

    public void Schedule(TimeSpan delay)
    {
        lock (_lock)
        {
            if (_stopped)
            {
                return;
            }

            _waiting.Cancel();
            _waiting = new CancellationTokenSource();
            _running = RunAsync(_running, delay, _waiting.Token);
        }
    }

    /// <summary>
    /// Drops the waiting update and waits for a running one.
    /// </summary>
    public Task StopAsync()
    {
        lock (_lock)
        {
            _stopped = true;
            _waiting.Cancel();
            return _running;
        }
    }

    private async Task RunAsync(Task previous, TimeSpan delay, CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
            await previous.ConfigureAwait(false);
            await primaryTeamUpdater.UpdateAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }
    }
}
