using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// Sends the due report mails once a minute, each run at one fixed time.
/// </summary>
public class ReportsEmailStartupService(ReportsEmailSender reportsEmailSender) : IStartupService
{
    /// <summary>
    /// The first run comes a minute after start; ticks missed during a long run coalesce into one.
    /// </summary>
    private readonly PeriodicTimer _timer = new(TimeSpan.FromMinutes(1));
    private readonly CancellationTokenSource _stopping = new();
    private Task _run = Task.CompletedTask;

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        _run = Task.Run(RunAsync);
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        // Disposing first makes the pending wait return false, ending the loop; cancelling then
        // stops a run in progress.
        _timer.Dispose();
        await _stopping.CancelAsync().ConfigureAwait(false);
        await _run.ConfigureAwait(false);
    }

    private async Task RunAsync()
    {
        while (await _timer.WaitForNextTickAsync().ConfigureAwait(false))
        {
            try
            {
                await reportsEmailSender.SendMailsAsync((DateTimeSeconds)DateTime.UtcNow, _stopping.Token).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // Errors once stopping has begun come from the cancel and are not logged.
                if (!_stopping.IsCancellationRequested)
                {
                    ApplicationLog.WriteError(exception);
                }
            }
        }
    }
}
