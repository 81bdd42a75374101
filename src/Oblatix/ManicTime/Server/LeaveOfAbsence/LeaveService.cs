using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// The leaves of absence, one document each by id.
/// </summary>
public class LeaveService(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    public Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken) => documentDatabase.DeleteAllAsync<Leave>(leave => leave.UserId == userId, cancellationToken);

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<Leave>(leave => leave.Id));
}
