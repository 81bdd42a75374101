using System.Reactive.Linq;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public class PrimaryTeamSavedObserver
{
	private readonly IObservable<TeamSaved> _teamSavedObservable;
	private readonly PrimaryTeamUpdaterScheduler _primaryTeamUpdaterScheduler;
	private IDisposable? _subscription;

	public PrimaryTeamSavedObserver(
		IObservable<TeamSaved> teamSavedObservable,
		PrimaryTeamUpdaterScheduler primaryTeamUpdaterScheduler)
	{
		_teamSavedObservable = teamSavedObservable;
		_primaryTeamUpdaterScheduler = primaryTeamUpdaterScheduler;
	}

	public void Start()
	{
		// A second Start keeps the existing subscription.
		if (_subscription != null)
		{
			return;
		}

		// Each save schedules an update one second out, handled off the publishing thread.
		_subscription = _teamSavedObservable.ObserveOn(Schedulers.TaskPool).Subscribe(_ =>
		{
			_primaryTeamUpdaterScheduler.Schedule(TimeSpan.FromSeconds(1));
		});
	}

	/// <summary>
	/// Works even if Start was never called, and Start can subscribe again afterwards.
	/// </summary>
	public void Stop()
	{
		_subscription?.Dispose();
		_subscription = null;
	}
}
