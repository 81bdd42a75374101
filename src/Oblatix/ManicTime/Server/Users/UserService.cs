/*
 * Holds the dependencies a user service works with. The primary constructor's databases, services
 * and settings are copied into readonly fields, except the license status service, which is pulled
 * from the service provider while the object is built. The class also owns one lock object per
 * instance and reports that users can be edited.
 */
using System.Runtime.Versioning;
using System.Security.Claims;
using System.Security.Principal;
using Autofac.Features.OwnedInstances;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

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
    DatabaseConnectionProvider connectionProvider,
    AssignmentUpdaterFactory assignmentUpdaterFactory) : IUserService
{
    /// <summary>
    /// An instance field, not static, so it coordinates only callers that share this same
    /// UserService instance; separate instances, such as those from different scopes, each hold
    /// their own lock.
    /// </summary>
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
    /// This is resolved once, when the object is built, rather than taken as a constructor
    /// parameter. GetRequiredService throws an InvalidOperationException if LicenseStatusService is
    /// not registered, so building the service then fails at construction instead of on first use.
    /// </summary>
    private readonly LicenseStatusService _licenseReader =
        serviceProvider.GetRequiredService<LicenseStatusService>();

    /// <summary>
    /// This is a constant true for every instance, so any check against this flag never blocks user
    /// editing.
    /// </summary>
    public bool CanEditUsers => true;
}
