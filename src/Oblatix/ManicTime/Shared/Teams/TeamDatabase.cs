using System.Reactive.Subjects;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// The teams, one document each by team id. Each save is published to the subscribers.
/// </summary>
public class TeamDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase, IObservable<TeamSaved>
{
    private readonly Subject<TeamSaved> _saved = new();

    public Task<IEnumerable<Team>> GetAllAsync(CancellationToken cancellationToken) => documentDatabase.GetAsync<Team>(DocumentQuery.All, cancellationToken);

    public async Task SaveAsync(Team team, CancellationToken cancellationToken)
    {
        await documentDatabase.UpdateAsync(team, cancellationToken).ConfigureAwait(false);
        // Published only after the update completes, so a failed update publishes nothing.
        _saved.OnNext(new TeamSaved(team));
    }

    /// <summary>
    /// A subscriber sees only the saves made after it subscribes; nothing is replayed.
    /// </summary>
    public IDisposable Subscribe(IObserver<TeamSaved> observer) => _saved.Subscribe(observer);

    /// <summary>
    /// Team documents are keyed by Id.
    /// </summary>
    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<Team>(team => team.Id));
}
