using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// The teams, one document each by team id.
/// </summary>
public class TeamDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    public Task<IEnumerable<Team>> GetAllAsync(CancellationToken cancellationToken) => documentDatabase.GetAsync<Team>(DocumentQuery.All, cancellationToken);

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<Team>(team => team.Id));
}
