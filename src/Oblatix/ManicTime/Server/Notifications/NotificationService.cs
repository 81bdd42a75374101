using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Notifications;

/// <summary>
/// The users' notifications, one document each by id.
/// </summary>
public class NotificationService(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    /// <summary>
    /// Deletes by predicate, so every notification of the user goes, whatever its id.
    /// </summary>
    public Task DeleteAllForUser(int userId, CancellationToken cancellationToken) => documentDatabase.DeleteAllAsync<Notification>(notification => notification.UserId == userId, cancellationToken);

    void IDocumentDatabase.Configure() => documentDatabase.Configure(DocumentConfiguration.Create<Notification>(notification => notification.Id));
}
