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
    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken) => documentDatabase.DeleteAllAsync<LeaveType>(leaveType => leaveType.TenantId == UserContext.Current?.User.UserId, cancellationToken);

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<LeaveType>(leaveType => leaveType.Id));
}
