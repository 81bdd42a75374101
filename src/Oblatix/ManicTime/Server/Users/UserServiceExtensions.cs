/*
 * Asks the batch permission lookup about one user and returns that user's set; Single throws if
 * the result does not hold exactly one entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public static class UserServiceExtensions
{
	public static async Task<IReadOnlySet<ServerUserOperation>> GetAllowedOperationsAsync(this IUserService userService, ServerUser user, int currentUserId, CancellationToken cancellationToken = default)
	{
		var dictionary = await userService.GetAllowedOperationsAsync(new[] { user }, currentUserId, cancellationToken).ConfigureAwait(false);
		return dictionary.Single().Value;
	}
}
