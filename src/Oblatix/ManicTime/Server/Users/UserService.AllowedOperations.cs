using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService
{
    /// <summary>
    /// What every user may do with the users it is given: report on them.
    /// </summary>
    private static readonly IReadOnlySet<ServerUserOperation> CoreUserOperations = new HashSet<ServerUserOperation> { ServerUserOperation.GenerateReports };

    /// <summary>
    /// What may be done with a user that one administers: everything.
    /// </summary>
    private static readonly IReadOnlySet<ServerUserOperation> ModifyableUserOperations = Enum.GetValues<ServerUserOperation>().ToHashSet();

    private Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken) => _userDatabase.GetAllUsersAsync(cancellationToken);
}
