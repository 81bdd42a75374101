using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public static class PrimaryTeamExtensions
{
	/// <summary>
	/// Member entries with a non-null EnvironmentId never qualify. An empty member list gives
	/// false.
	/// </summary>
	public static bool CanBePrimaryTeamForUser(this Team team, int userId)
	{
		// A person can only be part of the primary team if he is an explicit member of the team.
		return team.Members.Any(a => a.UserId == userId && a.EnvironmentId == null);
	}
}
