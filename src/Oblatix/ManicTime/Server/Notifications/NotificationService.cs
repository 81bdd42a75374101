using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Notifications;

/// <summary>
/// The users' notifications, one document each by id.
/// </summary>
public class NotificationService(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    public async Task DeleteAllForUser(int userId, CancellationToken cancellationToken)
    {
        foreach (var notification in await documentDatabase.GetAsync<Notification>(DocumentQuery.All, cancellationToken).ConfigureAwait(false))
        {
            if (notification.UserId == userId)
            {
                await documentDatabase.DeleteAsync(notification, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<Notification>(notification => notification.Id));
}
