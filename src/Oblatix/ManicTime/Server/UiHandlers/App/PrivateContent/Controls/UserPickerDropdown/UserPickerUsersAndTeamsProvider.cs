using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Controls.UserPickerDropdown;

/// <summary>
/// Every user that is not deleted (by display name, else user name) and every team.
/// </summary>
public class UserPickerUsersAndTeamsProvider(IUserDatabase userDatabase, TeamDatabase teamDatabase)
{
    public async Task<UserPickerModel> Get(CancellationToken cancellationToken)
    {
        var users = await userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);
        var teams = await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        return new UserPickerModel(
            users.Select(user => new UserPickerItemModel(user.UserId, user.DisplayName ?? user.Username ?? user.UserKey)).ToArray(),
            teams.Select(team => new UserPickerItemModel(team.Id, team.Name)).ToArray());
    }
}
