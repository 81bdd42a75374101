namespace Oblatix.ManicTime.Shared.Users;

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

    Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

    Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds);

    /// <summary>
    /// Adds a user with UserId 0 under a new id, or updates the stored one (which must exist); gives the stored user.
    /// </summary>
    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

    /// <summary>
    /// Removes the row; ServerUser.Delete only marks a user as deleted.
    /// </summary>
    Task DeleteAsync(int userId, CancellationToken cancellationToken);
}
