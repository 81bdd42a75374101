using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;

/// <summary>
/// The annual leave allowances, one document each by id; a user has one allowance a year.
/// </summary>
public class AnnualLeaveDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    /// <summary>
    /// Replaces the user's allowance for that year, or adds it under the next free id.
    /// </summary>
    public async Task SaveAsync(AnnualLeave annualLeave, CancellationToken cancellationToken)
    {
        var stored = (await documentDatabase.GetAsync<AnnualLeave>(DocumentQuery.All, cancellationToken).ConfigureAwait(false)).ToArray();
        var id = stored.FirstOrDefault(a => a.UserId == annualLeave.UserId && a.Year == annualLeave.Year)?.Id ?? stored.Select(a => a.Id).DefaultIfEmpty().Max() + 1;
        await documentDatabase.UpdateAsync(annualLeave with { Id = id }, cancellationToken).ConfigureAwait(false);
    }

    public Task<IEnumerable<AnnualLeave>> GetAllAsync(CancellationToken cancellationToken) => documentDatabase.GetAsync<AnnualLeave>(DocumentQuery.All, cancellationToken);

    public Task DeleteAsync(int id, CancellationToken cancellationToken) => documentDatabase.DeleteAllAsync<AnnualLeave>(annualLeave => annualLeave.Id == id, cancellationToken);

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<AnnualLeave>(annualLeave => annualLeave.Id));
}
