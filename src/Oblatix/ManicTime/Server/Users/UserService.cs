using System.Runtime.Versioning;
using System.Security.Claims;
using System.Security.Principal;
using Autofac.Features.OwnedInstances;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Projects;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Settings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LeaveStatus = Oblatix.ManicTime.Shared.Leaves.LeaveStatus;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService(IUserDatabase userDatabase, ServerRoleDatabase serverRoleDatabase,
    TeamDatabase teamDatabase, LeaveService leaveService, LeaveTypeDatabase leaveTypeDatabase,
    IWindowsUserFinder windowsUserFinder, ITimelineService timelineService,
    PasswordHasher passwordHasher, ScreenshotsDiagnosticsService screenshotsDiagnosticsService,
    GlobalAppSettings globalAppSettings,
    ILogger<UserService> logger, TokenGenerator tokenGenerator,
    IUserContextScopeFactory userContextScopeFactory, IMultitenancySettings multitenancySettings,
    NotificationService notificationService, IServiceProvider serviceProvider,
    TagCombinationListDatabase tagCombinationListDatabase, AnnualLeaveDatabase annualLeaveDatabase,
    AssignmentUpdaterFactory assignmentUpdaterFactory) : IUserService
{
    private readonly AsyncLockWithKey _getOrCreateUserLock = new(true);
    private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory = assignmentUpdaterFactory;
    private readonly AnnualLeaveDatabase _annualLeaveDatabase = annualLeaveDatabase;
    private readonly ILogger<UserService> _logger = logger;
    private readonly PasswordHasher _passwordHasher = passwordHasher;
    private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService = screenshotsDiagnosticsService;
    private readonly GlobalAppSettings _globalAppSettings = globalAppSettings;
    private readonly ServerRoleDatabase _serverRoleDatabase = serverRoleDatabase;
    private readonly TagCombinationListDatabase _tagCombinationListDatabase = tagCombinationListDatabase;
    private readonly TeamDatabase _teamDatabase = teamDatabase;
    private readonly LeaveService _leaveService = leaveService;
    private readonly LeaveTypeDatabase _leaveTypeDatabase = leaveTypeDatabase;
    private readonly IUserDatabase _userDatabase = userDatabase;
    private readonly IWindowsUserFinder _windowsUserFinder = windowsUserFinder;
    private readonly ITimelineService _timelineService = timelineService;
    private readonly IMultitenancySettings _multitenancySettings = multitenancySettings;
    private readonly TokenGenerator _tokenGenerator = tokenGenerator;
    private readonly IUserContextScopeFactory _userContextScopeFactory = userContextScopeFactory;
    private readonly NotificationService _notificationService = notificationService;

    /// <summary>
    /// Resolved from the provider rather than injected directly, once per service instance.
    /// </summary>
    private readonly LicenseStatusService _licenseReader =
        serviceProvider.GetRequiredService<LicenseStatusService>();

    public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        var user = await _userDatabase.GetAsync(userId, cancellationToken);

        if (user == null)
        {
            throw new InvalidOperationException($"Unknown user {userId}.");
        }

        // Deleting an already deleted user is a no-op, so repeated calls are harmless.
        if (user.IsDeleted)
        {
            return;
        }

        // Dependent data is removed before the user is marked deleted. If a step throws, the user
        // stays undeleted and a later call repeats the whole sequence.
        await _leaveService.DeleteAllAsync(userId, cancellationToken);
        await _timelineService.DeleteAllAsync(userId, cancellationToken);
        await _annualLeaveDatabase.DeleteByUserIdAsync(userId, cancellationToken);
        await _screenshotsDiagnosticsService.DeleteAllRecordsAsync(userId, cancellationToken);
        await _tagCombinationListDatabase.DeleteAllAsync(userId, cancellationToken);

        await _userDatabase.MarkAsDeletedAsync(userId, cancellationToken);
    }

    public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
    {
        // The true argument selects deleted users; every one of them is removed from every
        // project, one call per pair, so the cost grows with deleted users times projects.
        var deletedUsers = await _userDatabase.GetAllAsync(true, cancellationToken);
        var projectDatabase = _userContextScopeFactory.CreateScope().ServiceProvider.GetRequiredService<IProjectDatabase>();
        var projects = await projectDatabase.GetAllAsync(cancellationToken);

        foreach (var deletedUser in deletedUsers)
        {
            foreach (var project in projects)
            {
                await projectDatabase.RemoveUserAsync(project.Id, deletedUser.Id, cancellationToken);
            }
        }
    }

    [SupportedOSPlatform("windows")]
    public async Task UpdateNamesFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        // All lookups and role updates share one scope and commit together only at the end. An
        // exception before the commit leaves no partial changes from this scope.
        await using var scope = _userContextScopeFactory.CreateScope();
        await AddRequiredOrAllWindowsUsers(users, cancellationToken, scope);

        var globalSettings = scope.ServiceProvider.GetRequiredService<IGlobalServerSettings>();
        // Names and roles are refreshed only for the ADSI and external directory types; for any
        // other type only the users added by the call above are committed.
        if (globalSettings.ActiveDirectoryType is ActiveDirectoryType.WindowsADSI
            or ActiveDirectoryType.External)
        {
            var activeDirectoryTypeData = await GetAndVerifyRelevantActiveDirectoryDetails(users, cancellationToken, scope, globalSettings);
            await VerifyAndGetManicTimeRoleForWindowsPrincipalContext(activeDirectoryTypeData.PrincipalContext, activeDirectoryTypeData.GroupRoleMap);

            foreach (var u in users)
            {
                await ProcessUser(cancellationToken, scope, activeDirectoryTypeData.GroupRoleMap, u, activeDirectoryTypeData.Mode, activeDirectoryTypeData.PrincipalContext, activeDirectoryTypeData.ConnectedAccount);
            }
        }

        await scope.CommitTransactionAsync(cancellationToken);
    }

    [SupportedOSPlatform("windows")]
    public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
    {
        // Accounts whose only directory check failure is the forced inactivity failure are left
        // out, so they neither count toward a duplicate group nor get renamed. Grouping ignores
        // case, so "Ann" and "ann" clash.
        var users = (await _userDatabase.GetAllAsync(cancellationToken))
            .Where(z => z.ActiveDirectoryDetailsCheckFailures is not { Errors: [UserConstants.InactivityForcedAdsmCheckFailure] })
            .GroupBy(z => z.Username, StringComparer.InvariantCultureIgnoreCase);

        foreach (var group in users)
        {
            var userArray = group.ToArray();

            if (userArray.Length <= 1)
            {
                continue;
            }

            _logger.LogInformation("Found duplicate username '{username}' for {users} users", group.Key, userArray.Length);
            foreach (var user in userArray)
            {
                if (user.Sid != null)
                {
                    // The domain part of the account name resolved from the SID becomes the
                    // prefix, e.g. a SID resolving to "CORP\ann" renames user "ann" to "CORP\ann".
                    // Translate throws if the SID cannot be resolved, which ends the whole loop.
                    var type = new SecurityIdentifier(user.Sid)
                        .Translate(typeof(NTAccount))
                        .Value.Split('\\')[0];
                    await RenameUserAsync(user, $"{type}\\{user.Username}");
                }
                else if (user.Email is { } email && email.StartsWith("(") && email.EndsWith(")"))
                {
                    await RenameUserAsync(user, email[1..^1]);
                }
            }
            _logger.LogInformation("Finished renaming users of {username}", group.Key);
        }
    }

    public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources,
        CancellationToken cancellationToken)
    {
        // Each source goes through the full restore, get or create path; only the users are kept,
        // so the created or existing status is dropped.
        return (await userSources
            .SelectAsync(async p => (await GetOrCreateUserAsync(p, cancellationToken)).User)).ToArray();
    }

    public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource,
        CancellationToken cancellationToken)
    {
        // A soft-deleted account matching this source is brought back first; only when nothing was
        // restored does the get-or-create path run.
        var restoreResult = await RestoreUserAsync(userSource, cancellationToken);
        if (restoreResult != null)
        {
            return restoreResult;
        }

        // Serializes creation per source key so two concurrent first logins for the same identity
        // cannot both miss the lookup below and insert twice. Restore runs before the lock, so it
        // is not serialized.
        using var _ = await _getOrCreateUserLock.LockAsync(userSource.GetKeyAsString());
        var newUser = await GetAsync(userSource, cancellationToken);
        return newUser == null
            ? new GetOrCreateUserResult(await CreateUserAsync(userSource, cancellationToken),
                UserGetOrCreateProcessResult.Created, userSource.Source, userSource.GetMatchType())
            : new GetOrCreateUserResult(newUser, UserGetOrCreateProcessResult.AlreadyExisted, userSource.Source,
                userSource.GetMatchType());
    }

    public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        // A Windows username ending in "$" is a machine account. It is stored under the name
        // without the trailing "$", e.g. "PC01$" becomes "PC01", and is fetched or added in one
        // call, so it never goes through CreateUserAsync.
        return userSource is WindowsUserSource win && win.Username.EndsWith("$") ?
                await _userDatabase.GetOrAddMachineAsync(win.Username[..^1], win.WindowsDomain!, win.Sid, cancellationToken) :
                await _userDatabase.GetAsync(userSource.Query(), cancellationToken);
    }

    public async Task<ServerUser> CreateUserAsync(IUserSource manicTimeUser, CancellationToken cancellationToken)
    {
        // Windows-sourced users can be created only with a currently valid license, unless all
        // users are reported. Other sources skip the license check.
        if (!_globalAppSettings.ReportAllUsers &&
            manicTimeUser.Source.Contains(WindowsUserSource.WindowsSource) &&
            !_licenseReader.Read().IsCurrentlyValid())
        {
            throw new WindowsNotSupportedException();
        }

        var user = await _userDatabase.AddAsync(
            model: manicTimeUser.ToNewUserModel(),
            roleFlags: manicTimeUser.GetProhibitedRolesCombination(),
            createTeam: manicTimeUser.ShouldCreateTeam,
            cancellationToken: cancellationToken);

        return user;
    }

    public async Task<ServerUser> UnlockUserAsync(IUserSource user,
        CancellationToken cancellationToken)
    {
        // The user is read again after the change so the returned object reflects the new lock
        // state. Either lookup failing throws.
        var existingUser = await GetAsync(user, cancellationToken) ?? throw new InvalidOperationException($"User '{user.Username}' not found.");

        await _userDatabase.SetIsLockedAsync(existingUser.Id, false, cancellationToken);
        return await GetAsync(user, cancellationToken) ?? throw new InvalidOperationException($"User '{user.Username}' not found.");
    }

    public async Task<ServerUser> LockUserAsync(IUserSource user,
        CancellationToken cancellationToken)
    {
        // Same pattern as unlocking: it must exist before and after the flag is set.
        var existingUser = await GetAsync(user, cancellationToken) ?? throw new InvalidOperationException($"User '{user.Username}' not found.");

        await _userDatabase.SetIsLockedAsync(existingUser.Id, true, cancellationToken);
        return await GetAsync(user, cancellationToken) ?? throw new InvalidOperationException($"User '{user.Username}' not found.");
    }

    public async Task<ServerUser> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken = default)
    {
        // A null team id is passed through unchanged. The user is read back afterwards, and a
        // missing user only shows up as the exception on that read.
        await _userDatabase.SetPrimaryTeamId(userId, primaryTeamId, cancellationToken);
        return await _userDatabase.GetAsync(userId, cancellationToken) ??
               throw new InvalidOperationException($"User '{userId}' not found.");
    }

    /// <summary>
    /// This service always allows editing users.
    /// </summary>
    public bool CanEditUsers => true;
}
