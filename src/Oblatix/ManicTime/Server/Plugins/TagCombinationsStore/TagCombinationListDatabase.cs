using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

/// <summary>
/// The tag combination lists, one document each by id.
/// </summary>
public class TagCombinationListDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    /// <summary>
    /// Deletes the lists of the current user context's tenant (those of no tenant without a user context).
    /// </summary>
    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken) => documentDatabase.DeleteAllAsync<TagCombinationList>(list => list.TenantId == UserContext.Current?.User.UserId, cancellationToken);

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<TagCombinationList>(list => list.Id));
}
