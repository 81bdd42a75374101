/*
 * Refreshes the names of the given users from Active Directory one after another, each awaited
 * before the next. The whole loop runs inside one profiler task, which is disposed when the method
 * ends.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Profiling;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
	public async Task UpdateNamesFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task(nameof(UserService) + ".UpdateNamesFromActiveDirectory");

		foreach (var user in users)
			await UpdateNameFromActiveDirectory(user, cancellationToken).ConfigureAwait(false);
	}
}
