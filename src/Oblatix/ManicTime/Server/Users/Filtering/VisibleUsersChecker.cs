/*
 * Works out which server users the current user may see. A null id list means all users, an empty
 * list gives none. With multitenancy on, only the current user is ever returned. Otherwise users
 * holding the ViewUsers operation see every requested user, and everyone else sees only themselves
 * plus the other team members they are authorized to view for that operation.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Teams;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users.Filtering;

public class VisibleUsersChecker
{
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
	private readonly IUserAccessor _userAccessor;
	private readonly IUserDatabase _userDatabase;
	private readonly IMultitenancySettings _multitenancySettings;
	private readonly TeamMembersChecker _teamMembersChecker;

	public VisibleUsersChecker(IAuthorizationTokenAccessor authorizationTokenAccessor, IUserAccessor userAccessor, IUserDatabase userDatabase, IMultitenancySettings multitenancySettings, TeamMembersChecker teamMembersChecker)
	{
		_authorizationTokenAccessor = authorizationTokenAccessor;
		_userAccessor = userAccessor;
		_userDatabase = userDatabase;
		_multitenancySettings = multitenancySettings;
		_teamMembersChecker = teamMembersChecker;
	}

	public async Task<ServerUser[]> GetAllUsersVisibleToCurrentUserAsync(CancellationToken cancellationToken = default)
	{
		var result = await GetUsersVisibleToCurrentUserAsync(null, cancellationToken).ConfigureAwait(false);
		return result;
	}

	public async Task<ServerUser[]> GetUsersVisibleToCurrentUserAsync(int[]? userIdsToCheck, CancellationToken cancellationToken = default)
	{
		// Returns before any database call, so an empty list never reaches GetUsersAsync.
		if (userIdsToCheck?.Length == 0)
			return [];

		// Example: ids [5, 7] with current user 7 give [current user]; ids [5] give an empty
		// array.
		if (_multitenancySettings.Enabled)
			return userIdsToCheck == null || userIdsToCheck.Contains(_userAccessor.User.UserId) ? [_userAccessor.User] : [];

		// Asking only for oneself needs no database read or authorization check.
		if (userIdsToCheck?.Length == 1 && userIdsToCheck[0] == _userAccessor.User.UserId)
			return [_userAccessor.User];

		var users = userIdsToCheck == null ? await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false) : await _userDatabase.GetUsersAsync(cancellationToken, userIdsToCheck).ConfigureAwait(false);
		
		// Users found in the database are returned as fetched; requested ids with no stored user
		// simply do not appear.
		if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.ViewUsers))
			return users;

		var teamMembers = await _teamMembersChecker.GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation.ViewUsers, cancellationToken).ConfigureAwait(false);
		// Example: team members 3 and 4 plus current user 9 give {3, 4, 9}; fetched users 3, 5 and
		// 9 filter down to 3 and 9.
		var returnUserIds = teamMembers.Select(a => a.UserId).Append(_userAccessor.User.UserId).ToHashSet();
		return users.Where(a => returnUserIds.Contains(a.UserId)).ToArray();
	}
}
