using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public static class PrimaryTeamAggregationExtensions
{
	/// <summary>
	/// Drops items whose user is null, has no primary team, or whose team id is missing from
	/// teamById.
	/// </summary>
	public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(
		this IEnumerable<T> source,
		Func<T, ServerUser> getUser,
		IReadOnlyDictionary<int, Team> teamById)
	{
		return GroupByPrimaryTeam(
			source,
			a =>
			{
				var user = getUser(a);
				return user?.PrimaryTeamId != null ? teamById.GetValueOrDefault(user.PrimaryTeamId.Value) : null;

			});
	}

	public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(
		this IEnumerable<T> source,
		Func<T, Team?> getPrimaryTeam)
	{
		// Items with a null team are excluded. Groups are keyed by Team instances using Team's
		// equality.
		return source.Select(a => new
			{
				Item = a,
				Team = getPrimaryTeam(a)
			})
			.Where(a => a.Team != null)
			.GroupBy(a => a.Team!, a => a.Item);
	}
}
