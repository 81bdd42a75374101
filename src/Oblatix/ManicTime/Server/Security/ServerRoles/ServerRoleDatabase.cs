using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// The server roles, one document each by role id.
/// </summary>
public class ServerRoleDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    /// <summary>
    /// Reads every role and rewrites only those holding the user, one update each; a stop midway
    /// leaves later roles still listing the user.
    /// </summary>
    public async Task RemoveUserFromAllServerRolesAsync(int userId, CancellationToken cancellationToken)
    {
        foreach (var role in await documentDatabase.GetAsync<ServerRole>(DocumentQuery.All, cancellationToken).ConfigureAwait(false))
        {
            if (role.UserIds.Contains(userId))
            {
                await documentDatabase.UpdateAsync(role with { UserIds = role.UserIds.Where(id => id != userId).ToArray() }, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<ServerRole>(role => role.RoleId));
}
