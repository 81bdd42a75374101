using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.Teams;

/// <summary>
/// Team members the current user may be given beside the users its operations already give it:
/// this server has no per-team grants, so a team grants the operation over its members to each of
/// its members.
/// </summary>
public class TeamMembersChecker(IUserAccessor userAccessor, TeamDatabase teamDatabase)
{
    public async Task<IEnumerable<TeamMember>> GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation operation, CancellationToken cancellationToken)
    {
        var userId = userAccessor.User.UserId;
        var teams = await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        return teams.Where(team => team.Members.Any(member => member.UserId == userId))
            .SelectMany(team => team.Members)
            .Where(member => member.UserId != userId)
            .ToArray();
    }
}
