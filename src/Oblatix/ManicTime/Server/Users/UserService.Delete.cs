/*
 * Deletes a user together with the data that refers to them. The first steps run inside a user
 * context scope built for the deleted user: they clear active time tracking, server roles, leaves,
 * notifications and the user's allowed-leave records. With multitenancy on, that scope also
 * deletes the tenant's leave types, tag combination lists and every assignment. Later steps run
 * outside the scope: they drop team memberships, update default custom work hours, delete
 * screenshots and user-scoped settings, and remove the user's own assignments when multitenancy is
 * off. The user record is deleted last.
 */
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
	public async Task DeleteAsync(ServerUser user, CancellationToken cancellationToken)
	{
		using var profile = Profiler.Task("UserService.RemoveAllUserReferences");
		// Every call inside this block runs with the deleted user as the current context and the
		// user's settings scope.
		using (var scope = _userContextScopeFactory.Create(new UserContext(user, AuthorizationToken.NotSet, SettingsScopes.User(user.UserId))))
		{
			await UpdateActiveTimeTrackingAsync(user.UserId, cancellationToken).ConfigureAwait(false);
			await _serverRoleDatabase.RemoveUserFromAllServerRolesAsync(user.UserId, cancellationToken);
			await _leaveService.DeleteAllForUserAsync(user.UserId, cancellationToken);
			await _notificationService.DeleteAllForUser(user.UserId, cancellationToken);
			var allowedLeaves = await _annualLeaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
			// ToArray collects the matching records before deletion starts, so the loop does not
			// enumerate a sequence it is changing.
			foreach (var allowedLeave in allowedLeaves.Where(x => x.UserId == user.UserId).ToArray())
			{
				// Each delete passes CancellationToken.None, so the caller's token cannot stop
				// these per-record deletes.
				await _annualLeaveDatabase.DeleteAsync(allowedLeave.Id, CancellationToken.None).ConfigureAwait(false);
			}

			// When multitenancy is off, this block is skipped and only this user's assignments are
			// removed further down.
			if (_multitenancySettings.Enabled)
			{
				await _leaveTypeDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);
				await _tagCombinationListDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

				using (var updater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false))
				{
					updater.DeleteAll();
					await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
				}
			}
		}

		foreach (var team in await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
		{
			// Only teams that contain the user are rewritten and saved.
			if (team.Members.Any(x => x.UserId == user.UserId))
			{
				await _teamDatabase.SaveAsync(team.RemoveMember(user.UserId), cancellationToken).ConfigureAwait(false);
			}
		}

		await UpdateDefaultCustomWorkHours(user.UserId, cancellationToken).ConfigureAwait(false);

		await _screenshotsDiagnosticsService.DeleteScreenshotsForUserAsync(user.UserId.ToString(), cancellationToken).ConfigureAwait(false);

		using (var updater = await _globalAppSettings.GetUpdaterAsync(new SettingsScope("User", user.UserId.ToString()), cancellationToken: cancellationToken).ConfigureAwait(false))
		{
			// Every root key in the user's settings scope is deleted; all these changes are
			// committed once, below.
			foreach (var key in updater.GetAllRootKeys())
			{
				updater.Delete(key, DeleteOptions.DeleteKey);
			}

			updater.CollectUserEmailReportGarbage(user.UserId, _logger);

			await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
		}

		if (!_multitenancySettings.Enabled)
		{
			using (var updater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false))
			{
				updater.DeleteRange(a => a.UserId == user.UserId);
				await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
			}
		}

		// The user record is deleted only after all the references above have been removed.
		await _userDatabase.DeleteAsync(user.UserId, cancellationToken).ConfigureAwait(false);
	}
}
