using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

/// <summary>
/// Keeps each user's primary team one that can be theirs: a team they are an explicit member of
/// keeps it, else the first such team by id becomes it, else they have none.
/// </summary>
public class PrimaryTeamUpdater(IUserDatabase userDatabase, TeamDatabase teamDatabase, UserService userService)
{
    public async Task UpdateAsync(CancellationToken cancellationToken)
    {
        var teams = (await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).OrderBy(team => team.Id).ToArray();
        foreach (var user in await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
        {
            var primaryTeamId = teams.Any(team => team.Id == user.PrimaryTeamId && team.CanBePrimaryTeamForUser(user.UserId))
                ? user.PrimaryTeamId
                : teams.FirstOrDefault(team => team.CanBePrimaryTeamForUser(user.UserId))?.Id;
            if (primaryTeamId != user.PrimaryTeamId)
            {
                await userService.SetPrimaryTeamAsync(user.UserId, primaryTeamId, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
