using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// The leave types, one document each by id.
/// </summary>
public class LeaveTypeDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    /// <summary>
    /// Deletes the leave types of the current user context's tenant (those of no tenant without a user context).
    /// </summary>
    public async Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        foreach (var leaveType in await documentDatabase.GetAsync<LeaveType>(DocumentQuery.All, cancellationToken).ConfigureAwait(false))
        {
            if (leaveType.TenantId == UserContext.Current?.User.UserId)
            {
                await documentDatabase.DeleteAsync(leaveType, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<LeaveType>(leaveType => leaveType.Id));
}
