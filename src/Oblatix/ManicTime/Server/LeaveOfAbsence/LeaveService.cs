using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// The leaves of absence, one document each by id.
/// </summary>
public class LeaveService(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    public async Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken)
    {
        foreach (var leave in await documentDatabase.GetAsync<Leave>(DocumentQuery.All, cancellationToken).ConfigureAwait(false))
        {
            if (leave.UserId == userId)
            {
                await documentDatabase.DeleteAsync(leave, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<Leave>(leave => leave.Id));
}
