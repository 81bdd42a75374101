using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// The assignments, one document each by id. An updater works on those of the current user
/// context's tenant (those of no tenant without a user context).
/// </summary>
public class AssignmentUpdaterFactory(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    public async Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken)
    {
        var assignments = await documentDatabase.GetAsync<Assignment>(DocumentQuery.All, cancellationToken).ConfigureAwait(false);
        return new AssignmentUpdater(documentDatabase, assignments.Where(assignment => assignment.TenantId == UserContext.Current?.User.UserId).ToList());
    }

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<Assignment>(assignment => assignment.Id));
}
