using Autofac;
using Dapper;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Server.Users.Filtering;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.ManicTime.Shared.Users;
using static Oblatix.ManicTime.Server.LeaveOfAbsence.LeaveApprovalStatus;
using static Oblatix.ManicTime.Server.LeaveOfAbsence.LeaveOperation;

namespace Server.Tests;

public class UsersTests
{
    private static readonly CancellationToken None = CancellationToken.None;

    private static T Get<T>(TestServer server) where T : notnull => server.Container.Resolve<T>();

    /// <summary>
    /// Without a password the token and cookie secret are null too, so only a password-carrying
    /// source supplies them.
    /// </summary>
    private static ManicTimeUser Source(string username, string? password = null, string? lockSecret = null, string? resetSecret = null) =>
        new(username, "Ann", password, password == null ? null : "token", password == null ? null : "cookie", lockSecret, resetSecret);

    /// <summary>
    /// Includes users marked as deleted, so tests can check the Deleted flag.
    /// </summary>
    private static async Task<ServerUser> ReadAsync(TestServer server, int userId) =>
        (await Get<IUserDatabase>(server).GetAsync(UserDatabaseQuery.All.WithUserIds(userId) with { IncludeMarkedAsDeleted = true }, None)).Single();

    /// <summary>
    /// Direct SQL sets states the service does not expose, such as duplicate names or a backdated
    /// reset date.
    /// </summary>
    private static async Task SqlAsync(TestServer server, string sql, object? param = null)
    {
        await using var connection = await Get<DatabaseConnectionProvider>(server).GetOpenConnectionAsync(None);
        await connection.ExecuteAsync(sql, param);
    }

    private static async Task StoreAsync<T>(TestServer server, params T[] documents)
    {
        foreach (var document in documents)
        {
            await Get<DocumentDatabase>(server).UpdateAsync(document, None);
        }
    }

    private static async Task<T[]> AllAsync<T>(TestServer server) => (await Get<DocumentDatabase>(server).GetAsync<T>(DocumentQuery.All, None)).ToArray();

    private static async Task SetGlobalAsync(TestServer server, string key, object value)
    {
        using var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync(None);
        updater.Set(key, value);
        await updater.CommitAsync(None);
    }

    /// <summary>
    /// Creates the user locked with "invite", then unlocks it with password "old", which leaves an
    /// active local user.
    /// </summary>
    private static async Task<ServerUser> CreateActiveUserAsync(TestServer server, UserService users, string username)
    {
        await users.CreateUserAsync(Source(username, lockSecret: "invite"), None);
        return await users.UnlockUserAsync(Source(username, "old", "invite"), None);
    }

    [Fact]
    public async Task CreatedLocalUsersAreLockedWithTheirSecretAndArchivedWithoutLicensedSeats()
    {
        using var server = new TestServer();
        var users = Get<UserService>(server);

        // The key is the lowercased e-mail address, while the username keeps its case.
        var ann = await users.CreateUserAsync(users.CreateUserSource("Ann@example.com", "Ann", lockSecret: "invite"), None);

        Assert.Equal(("ManicTime", "ann@example.com", "Ann@example.com", "Ann"), (ann.UserType, ann.UserKey, ann.Username, ann.DisplayName));
        Assert.Equal("invite", TripleDesCipher.Decrypt(ann.LockSecret!));
        // This server has no licensed seats, so a new user starts archived and the licence checks
        // report no room.
        Assert.True(ann.Archived);
        Assert.False(await users.IsUserCountBelowLicenseLimitAsync());
        Assert.False(await users.IsLicensedRoleAvailableAsync(default));
        await Assert.ThrowsAsync<ArgumentException>(() => users.CreateUserAsync(Source("not an e-mail", lockSecret: "invite"), None));
        // A local user cannot be created without a lock secret.
        await Assert.ThrowsAsync<ArgumentException>(() => users.CreateUserAsync(Source("bob@example.com"), None));
    }

    [Fact]
    public async Task UnlockNeedsTheLockSecretAndLockSetsANewOne()
    {
        using var server = new TestServer();
        var users = Get<UserService>(server);
        var ann = await users.CreateUserAsync(Source("ann@example.com", lockSecret: "invite"), None);

        // A wrong lock secret gives null and keeps the user locked.
        Assert.Null(await users.UnlockUserAsync(Source("ann@example.com", "secret1", "wrong"), None));
        Assert.NotNull((await ReadAsync(server, ann.UserId)).LockSecret);

        var unlocked = await users.UnlockUserAsync(Source("ann@example.com", "secret1", "invite"), None);
        Assert.Null(unlocked.LockSecret);
        // The stored password differs from the plain text given.
        Assert.NotEqual("secret1", unlocked.Password);
        Assert.Equal(("token", "cookie"), (TripleDesCipher.Decrypt(unlocked.Token!), TripleDesCipher.Decrypt(unlocked.CookieSecret!)));

        var locked = await users.LockUserAsync(Source("ann@example.com", lockSecret: "again"), None);
        Assert.Equal("again", TripleDesCipher.Decrypt(locked.LockSecret!));
        Assert.Null(await users.LockUserAsync(Source("nobody@example.com", lockSecret: "again"), None));
        // Unlocking needs a password. This source carries only a lock secret.
        await Assert.ThrowsAsync<ArgumentException>(() => users.UnlockUserAsync(Source("ann@example.com", lockSecret: "again"), None));
    }

    [Fact]
    public async Task ForgottenPasswordsAreResetWithTheResetSecretOnlyAndExpireAfterADay()
    {
        using var server = new TestServer();
        var users = Get<UserService>(server);
        var ann = await CreateActiveUserAsync(server, users, "ann@example.com");

        var forgotten = await users.ForgetPasswordAsync(Source("ann@example.com", resetSecret: "reset"), None);
        Assert.Equal("reset", TripleDesCipher.Decrypt(forgotten!.PasswordResetSecret!));
        Assert.Null(await users.ResetPasswordAsync(Source("ann@example.com", "new", resetSecret: "wrong"), None));
        Assert.Equal(ann.Password, (await ReadAsync(server, ann.UserId)).Password);

        var reset = await users.ResetPasswordAsync(Source("ann@example.com", "new", resetSecret: "reset"), None);
        Assert.NotEqual(ann.Password, reset!.Password);
        Assert.Null(reset.PasswordResetSecret);

        // A fresh reset survives the cleanup. Backdating it by two days, past the one-day limit,
        // makes the next cleanup clear it. The UPDATE has no WHERE clause and touches every user,
        // but Ann is the only one.
        await users.ForgetPasswordAsync(Source("ann@example.com", resetSecret: "reset"), None);
        await users.RemoveAllExpiredPasswordResetsAsync();
        Assert.NotNull((await ReadAsync(server, ann.UserId)).PasswordResetSecret);
        await SqlAsync(server, "UPDATE [User] SET PasswordResetDate = @date", new { date = DateTime.Now.AddDays(-2) });
        await users.RemoveAllExpiredPasswordResetsAsync();
        Assert.Null((await ReadAsync(server, ann.UserId)).PasswordResetSecret);

        await users.LockUserAsync(Source("ann@example.com", lockSecret: "locked"), None);
        // A locked user cannot request a password reset.
        Assert.Null(await users.ForgetPasswordAsync(Source("ann@example.com", resetSecret: "reset"), None));
    }

    [Fact]
    public async Task ResetHardSetsThePasswordWithoutASecret()
    {
        using var server = new TestServer();
        var users = Get<UserService>(server);
        var ann = await CreateActiveUserAsync(server, users, "ann@example.com");

        var reset = await users.ResetPasswordHardAsync(Source("ann@example.com", "hard"), None);

        Assert.NotEqual(ann.Password, reset!.Password);
        Assert.Null(await users.ResetPasswordHardAsync(Source("nobody@example.com", "hard"), None));
    }

    [Fact]
    public async Task ChangingTheEmailRenamesTheLocalUserAndRenewsItsTokens()
    {
        using var server = new TestServer();
        var users = Get<UserService>(server);
        var ann = await CreateActiveUserAsync(server, users, "ann@example.com");
        var admin = await server.AddUserAsync("admin");

        // Both the username and the key follow the new address. The display name and password
        // stay, and the token is renewed.
        await users.ChangeUserEmailAsync(ann.UserId, "ann@example.org", None);

        var changed = await ReadAsync(server, ann.UserId);
        Assert.Equal(("ann@example.org", "ann@example.org", "Ann", ann.Password), (changed.Username, changed.UserKey, changed.DisplayName, changed.Password));
        Assert.NotEqual(ann.Token, changed.Token);
        await Assert.ThrowsAsync<NotFoundException>(() => users.ChangeUserEmailAsync(99, "x@example.org", None));
        // A missing id throws NotFoundException. A user who is not a local user throws
        // UserNotFoundException.
        await Assert.ThrowsAsync<UserNotFoundException>(() => users.ChangeUserEmailAsync(admin.UserId, "x@example.org", None));
    }

    [Fact]
    public async Task MailErrorsAreKeptForInvitedUsersAndDeactivatingDisablesTheUser()
    {
        using var server = new TestServer();
        var users = Get<UserService>(server);
        var ann = await users.CreateUserAsync(Source("ann@example.com", lockSecret: "invite"), None);
        var bob = await CreateActiveUserAsync(server, users, "bob@example.com");

        await users.SetMailErrorAsync(ann.UserId, "Mailbox full", None);
        Assert.Equal("Mailbox full", (await ReadAsync(server, ann.UserId)).MailError);
        // Mail errors are accepted only for users who are still locked. An active user throws
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => users.SetMailErrorAsync(bob.UserId, "Mailbox full", None));

        Assert.True((await users.DeactivateUserAsync(bob, None))!.Disabled);
        Assert.True((await ReadAsync(server, bob.UserId)).Disabled);
    }

    [Fact]
    public async Task UsersOfOtherSourcesAreCreatedOnceArchivedAndFollowRenames()
    {
        using var server = new TestServer();
        var users = Get<UserService>(server);

        // Windows users are matched by SID. Asking again with a new account name renames the
        // stored user, and a new SID creates the next user.
        var created = await users.GetOrCreateUserAsync(new WindowsUser("S-1-5-21-7", "CORP\\ann"), None);
        var found = await users.GetOrCreateUsersAsync([new WindowsUser("S-1-5-21-7", "CORP\\ann.b"), new WindowsUser("S-1-5-21-8", "CORP\\bob")], None);

        Assert.False(created.AlreadyExisted);
        Assert.True(created.ServerUser.Archived);
        Assert.Equal([created.ServerUser.UserId, created.ServerUser.UserId + 1], found.Select(u => u.UserId));
        // The lookup goes by SID alone, so the name "x" is ignored and the stored name is
        // returned.
        Assert.Equal("CORP\\ann.b", (await users.GetAsync(new WindowsUser("S-1-5-21-7", "x"), None)).Username);
        Assert.True((await users.GetOrCreateUserAsync(new WindowsUser("S-1-5-21-8", "CORP\\bob"), None)).AlreadyExisted);
        // Local users are never created implicitly here.
        await Assert.ThrowsAsync<UserNotFoundException>(() => users.GetOrCreateUserAsync(Source("nobody@example.com"), None));
    }

    [Fact]
    public async Task DeletingByIdMarksTheUserDeletedAndRemovesItsSettingRows()
    {
        using var server = new TestServer();
        var users = Get<UserService>(server);
        var ann = await server.AddUserAsync("ann", "User");
        var bob = await server.AddUserAsync("bob", "User");
        var cid = await server.AddUserAsync("cid", "User");
        foreach (var user in new[] { ann, bob, cid })
        {
            // Positional inserts give every user one Setting row and one CustomSetting row.
            await SqlAsync(server, "INSERT INTO [Setting] VALUES ('EmailAddress', @UserId, 'x'); INSERT INTO [CustomSetting] VALUES ('X', @UserId, 'x')", new { user.UserId });
        }

        await users.DeleteAsync(ann.UserId, None);
        // Bob is marked deleted directly, bypassing the service. The cleanup must still remove his
        // setting rows.
        await SqlAsync(server, "UPDATE [User] SET Deleted = 1 WHERE UserId = @UserId", new { bob.UserId });
        await users.RemoveAllDeletedUserReferencesAsync();

        Assert.True((await ReadAsync(server, ann.UserId)).Deleted);
        Assert.Equal(["cid"], (await Get<IUserDatabase>(server).GetAllUsersAsync(None)).Select(u => u.Username));
        await using var connection = await Get<DatabaseConnectionProvider>(server).GetOpenConnectionAsync(None);
        Assert.Equal([cid.UserId, cid.UserId], await connection.QueryAsync<int>("SELECT UserId FROM [Setting] UNION ALL SELECT UserId FROM [CustomSetting]"));
    }

    /// <summary>
    /// Bob receives the same references as Ann in every store, so each check proves that only Ann's
    /// references were removed.
    /// </summary>
    [Fact]
    public async Task DeletingAUserRemovesItWithEveryReferenceToIt()
    {
        using var server = new TestServer();
        var ann = (await server.AddUserAsync("ann", "User")).UserId;
        var bob = (await server.AddUserAsync("bob", "User")).UserId;
        await StoreAsync(server, new Timeline { TimelineKey = "ann", OwnerId = ann, Schema = ChangeLogSchemas.ComputerUsage }, new Timeline { TimelineKey = "bob", OwnerId = bob, Schema = ChangeLogSchemas.ComputerUsage });
        await StoreAsync(server, new ServerRole("managers", "Managers", [ann, bob]));
        await StoreAsync(server, Leave.CreateNew(ann, 1, new(2025, 3, 3), new(2025, 3, 4), Approved, null) with { Id = 1 }, Leave.CreateNew(bob, 1, new(2025, 3, 3), new(2025, 3, 4), Pending, null) with { Id = 2 });
        await StoreAsync(server, new Notification(1, ann), new Notification(2, bob));
        await StoreAsync(server, new AnnualLeave(1, ann, 2025, 20, new(0, null)), new AnnualLeave(2, bob, 2025, 20, new(0, null)));
        await StoreAsync(server, new ScreenshotRecord("1", ann.ToString()), new ScreenshotRecord("2", bob.ToString()));
        await StoreAsync(server, new Assignment(1, ann, null), new Assignment(2, bob, null));
        await Get<TeamDatabase>(server).SaveAsync(new Team(1, "Support") { Members = [new(ann), new(bob)] }, None);
        await SetGlobalAsync(server, "workTime.custom", new object[] { new { userId = ann, hours = 8 }, new { userId = bob, hours = 6 } });
        using (var updater = await server.AppSettings.GetUpdaterAsync(SettingsScopes.User(ann), None))
        {
            updater.Set("general.timeZone", "Europe/Ljubljana");
            await updater.CommitAsync(None);
        }

        await Get<UserService>(server).DeleteAsync(await ReadAsync(server, ann), None);

        // Deleting by ServerUser removes the row entirely, so Ann is missing even when deleted
        // users are included.
        Assert.Equal([bob], (await Get<IUserDatabase>(server).GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, None)).Select(u => u.UserId));
        Assert.Equal(["bob"], (await Get<ITimelineService>(server).GetTimelinesAsync(None)).Select(t => t.TimelineKey));
        Assert.Equal([bob], (await AllAsync<ServerRole>(server)).Single().UserIds);
        Assert.Equal([bob], (await AllAsync<Leave>(server)).Select(l => l.UserId));
        Assert.Equal([bob], (await AllAsync<Notification>(server)).Select(n => n.UserId));
        Assert.Equal([bob], (await AllAsync<AnnualLeave>(server)).Select(a => a.UserId));
        // Screenshot records hold the user id as a string.
        Assert.Equal([bob.ToString()], (await AllAsync<ScreenshotRecord>(server)).Select(s => s.UserId));
        Assert.Equal([bob], (await AllAsync<Assignment>(server)).Select(a => a.UserId));
        Assert.Equal([bob], (await AllAsync<Team>(server)).Single().Members.Select(m => m.UserId));
        var custom = Assert.Single(server.AppSettings.GetSnapshot().GetWorkTimeCustomWorkTime());
        Assert.Equal((bob, 6), (custom.UserId, (int)custom.Values["hours"]));
        Assert.Null(server.AppSettings.GetSnapshot(SettingsScopes.User(ann), true).Get<string>("general.timeZone"));
    }

    [Fact]
    public async Task DeletingAUserWithMultitenancyClearsItsTenantsLeaveTypesTagListsAndAssignments()
    {
        using var server = new TestServer();
        var ann = (await server.AddUserAsync("ann", "User")).UserId;
        var bob = (await server.AddUserAsync("bob", "User")).UserId;
        await SetGlobalAsync(server, "multitenancy.enabled", true);
        // The leave type with a null user is not Ann's and must remain.
        await StoreAsync(server, new LeaveType(1, ann), new LeaveType(2, bob), new LeaveType(3, null));
        await StoreAsync(server, new TagCombinationList(1, ann), new TagCombinationList(2, bob));
        await StoreAsync(server, new Assignment(1, ann, ann), new Assignment(2, bob, bob));

        await Get<UserService>(server).DeleteAsync(await ReadAsync(server, ann), None);

        Assert.Equal([2, 3], (await AllAsync<LeaveType>(server)).Select(t => t.Id));
        Assert.Equal([2], (await AllAsync<TagCombinationList>(server)).Select(l => l.Id));
        Assert.Equal([2], (await AllAsync<Assignment>(server)).Select(a => a.Id));
    }

    /// <summary>
    /// The names differ only in case, so they count as duplicates. The first stays as is, and later
    /// ones get "_old", then "_old1", and so on.
    /// </summary>
    [Fact]
    public async Task DuplicateUserNamesAreRenamedExceptTheFirst()
    {
        using var server = new TestServer();
        var users = Get<UserService>(server);
        foreach (var (key, name) in new[] { ("a1", "ann"), ("a2", "ANN"), ("a3", "Ann"), ("b1", "bob") })
        {
            await SqlAsync(server, "INSERT INTO [User] (UserType, UserKey, Username) VALUES ('ManicTime', @key, @name)", new { key, name });
        }

        await users.RenameDuplicateUsernames(None);

        Assert.Equal(["ann", "ANN_old", "Ann_old1", "bob"], (await Get<IUserDatabase>(server).GetAllUsersAsync(None)).Select(u => u.Username));
    }

    [Fact]
    public async Task AllowedOperationsFollowTheTargetsTypeAdministratorsAndNesting()
    {
        using var server = new TestServer();
        var users = Get<UserService>(server);
        var me = await server.AddUserAsync("me", "ManicTime");
        var admin = await server.AddUserAsync("admin");
        var plain = await server.AddUserAsync("plain", "ManicTime");
        var administered = await server.AddUserAsync("administered", "ManicTime");
        var windows = await server.AddUserAsync("windows", UserType.Windows);
        // AdministratedBy is a comma-separated list of ids, and it includes "me".
        await SqlAsync(server, "UPDATE [User] SET AdministratedBy = @ids WHERE UserId = @UserId", new { ids = $"5,{me.UserId}", administered.UserId });
        await SqlAsync(server, "INSERT INTO AdvancedUsers VALUES (@plain, @me); INSERT INTO GroupUsers VALUES (@admin, @me)", new { plain = plain.UserId, me = me.UserId, admin = admin.UserId });
        var all = Enum.GetValues<ServerUserOperation>();

        // Each set is ordered before comparison because the returned order is not relied on.
        var operations = await users.GetAllowedOperationsAsync(await Get<IUserDatabase>(server).GetAllUsersAsync(None), me.UserId);

        Assert.Equal(all, operations[admin.UserId].Order());
        Assert.Equal(all, operations[administered.UserId].Order());
        Assert.Equal([ServerUserOperation.RemoveUser, ServerUserOperation.ReadFullUser, ServerUserOperation.GenerateReports], operations[plain.UserId].Order());
        Assert.Equal(operations[plain.UserId].Order(), operations[windows.UserId].Order());
        Assert.True(await users.CheckAllowedOperationsAsync(plain, me.UserId, ServerUserOperation.ReadFullUser));
        Assert.False(await users.CheckAllowedOperationsAsync(plain, me.UserId, ServerUserOperation.DeleteUser));
        // The single-user overload must agree with the bulk result.
        Assert.Equal(all, (await ((IUserService)users).GetAllowedOperationsAsync(await ReadAsync(server, administered.UserId), me.UserId)).Order());
    }

    [Fact]
    public async Task UsersWithViewUsersSeeEveryoneOthersTheirTeamMatesAndWithMultitenancyOnlyThemselves()
    {
        using var server = new TestServer();
        var ann = await server.AddUserAsync("ann", "User");
        var bob = await server.AddUserAsync("bob", "User");
        var cid = await server.AddUserAsync("cid", "User");
        await Get<TeamDatabase>(server).SaveAsync(new Team(1, "Support") { Members = [new(ann.UserId), new(bob.UserId)] }, None);
        var checker = Get<VisibleUsersChecker>(server);
        async Task<string[]> VisibleAsync(ServerUser user, AuthorizationToken token, int[]? ids = null)
        {
            // The user context applies only while the scope lives, so each query runs as the given
            // user.
            using var _ = Get<IUserContextScopeFactory>(server).Create(new UserContext(user, token, SettingsScopes.User(user.UserId)));
            return (await (ids == null ? checker.GetAllUsersVisibleToCurrentUserAsync() : checker.GetUsersVisibleToCurrentUserAsync(ids))).Select(u => u.Username!).ToArray();
        }

        var viewUsers = new AuthorizationToken(new HashSet<Operation> { Operation.ViewUsers });
        Assert.Equal(["ann", "bob", "cid"], await VisibleAsync(cid, viewUsers));
        // Without ViewUsers a user sees themselves and their team mates. Cid has no team, so only
        // cid is visible to cid.
        Assert.Equal(["ann", "bob"], await VisibleAsync(ann, AuthorizationToken.NotSet));
        Assert.Equal(["cid"], await VisibleAsync(cid, AuthorizationToken.NotSet));
        // The id filter limits the result to the listed users, and cid is still excluded as not a
        // team mate.
        Assert.Equal(["bob"], await VisibleAsync(ann, AuthorizationToken.NotSet, [bob.UserId, cid.UserId]));
        await SetGlobalAsync(server, "multitenancy.enabled", true);
        // With multitenancy enabled, even ViewUsers shows only the user themselves.
        Assert.Equal(["ann"], await VisibleAsync(ann, viewUsers));
    }

    [Fact]
    public async Task TimelineErrorMessagesNameTheTimelinesOwnerDeviceAndSchema()
    {
        using var server = new TestServer();
        var ann = await server.AddUserAsync("ann", "User");
        await StoreAsync(server, new Timeline { TimelineKey = "ann-laptop", OwnerId = ann.UserId, Schema = ChangeLogSchemas.ComputerUsage, DeviceName = "Laptop" });
        var errors = Get<ErrorHelper>(server);
        var exception = new InvalidOperationException("Broken");

        Assert.Equal($"Error on timeline ann-laptop, ann, Laptop, ComputerUsage. {exception}", await errors.CreateTimelineErrorMessageAsync(exception, "ann-laptop", None));
        // An unknown timeline key gives only the key, with no owner, device or schema.
        Assert.Equal($"Error on timeline gone. {exception}", await errors.CreateTimelineErrorMessageAsync(exception, "gone", None));
    }

    [Fact]
    public async Task SavingATeamSetsAndClearsPrimaryTeamsWithinSeconds()
    {
        using var server = new TestServer();
        var ann = await server.AddUserAsync("ann", "User");
        var bob = await server.AddUserAsync("bob", "User");
        var teams = Get<TeamDatabase>(server);
        async Task<int?[]> PrimaryTeamsAsync(params int?[] expected)
        {
            // Primary teams are assigned asynchronously. This polls up to 50 times at 100 ms,
            // about five seconds, then returns the last read so a failure shows the actual values.
            for (var i = 0; i < 50 && !(await PrimaryTeamsOfAsync()).SequenceEqual(expected); i++)
            {
                await Task.Delay(100);
            }

            return await PrimaryTeamsOfAsync();
        }

        async Task<int?[]> PrimaryTeamsOfAsync() => [(await ReadAsync(server, ann.UserId)).PrimaryTeamId, (await ReadAsync(server, bob.UserId)).PrimaryTeamId];

        // Bob joins with an EnvironmentId and gets no primary team from this membership.
        await teams.SaveAsync(new Team(2, "Support") { Members = [new(ann.UserId), new(bob.UserId, EnvironmentId: 4)] }, None);
        Assert.Equal([2, null], await PrimaryTeamsAsync(2, null));
        // Ann keeps team 2 as her primary team. Bob has none, so he gets team 1.
        await teams.SaveAsync(new Team(1, "Sales") { Members = [new(ann.UserId), new(bob.UserId)] }, None);
        Assert.Equal([2, 1], await PrimaryTeamsAsync(2, 1));
        // Saving team 2 with no members clears Ann's primary team, and she falls back to team 1.
        await teams.SaveAsync(new Team(2, "Support"), None);
        Assert.Equal([1, 1], await PrimaryTeamsAsync(1, 1));

        var users = await Get<IUserDatabase>(server).GetAllUsersAsync(None);
        // The appended blank user has no primary team and appears in no group.
        var byTeam = users.Append(new ServerUser()).GroupByPrimaryTeam(u => u, (await teams.GetAllAsync(None)).ToDictionary(t => t.Id));
        Assert.Equal(["Sales"], byTeam.Select(g => g.Key.Name));
        Assert.Equal(["ann", "bob"], byTeam.Single().Select(u => u.Username));
    }

    [Fact]
    public void AllowedLeaveOperationsFollowTheLeavesStatusAndTheUsersRights()
    {
        // The leave belongs to user 1. Calling with currentUser 1 acts as the owner, and 2 as
        // someone else.
        IEnumerable<LeaveOperation> Allowed(int currentUser, LeaveApprovalStatus? status, bool canEdit = false, bool canSkipApproval = false, bool approvalRequired = true) =>
            AllowedLeaveOperations.Get(currentUser, 1, status, canEdit, canSkipApproval, approvalRequired).Order();

        Assert.Equal([Create], Allowed(1, null));
        Assert.Equal([Create], Allowed(2, null, canEdit: true));
        Assert.Empty(Allowed(2, null));
        Assert.Equal([Update, LeaveOperation.Delete], Allowed(1, Pending, approvalRequired: false));
        Assert.Empty(Allowed(2, Pending, approvalRequired: false));
        Assert.Equal([LeaveOperation.Delete], Allowed(2, Approved, canEdit: true));
        Assert.Equal([Update, LeaveOperation.Delete], Allowed(1, NotRequired, canEdit: true, canSkipApproval: true));
        Assert.Equal([RequestDelete], Allowed(1, Approved, canEdit: true));
        Assert.Equal([Approve, Deny], Allowed(2, Pending, canEdit: true));
        Assert.Equal([LeaveOperation.Delete], Allowed(1, Pending));
        Assert.Equal([ApproveDelete, DenyDelete], Allowed(2, DeleteRequested, canEdit: true));
        Assert.Equal([CancelDelete], Allowed(1, DeleteRequested));
        Assert.Empty(Allowed(2, DeleteRequested));
        // A denied leave allows nothing, even with every right.
        Assert.Empty(Allowed(1, Denied, canEdit: true, canSkipApproval: true));

        var leave = Leave.CreateNew(1, 2, new(2025, 3, 3), new(2025, 3, 4), Pending, null);
        // An unsaved leave has id 0 and a zero timestamp, and From converts to midnight of its
        // date.
        Assert.Equal((0, RandomSequence.Zero, new DateTime(2025, 3, 3)), (leave.Id, leave.Timestamp, leave.From.ToDateTime()));
        Assert.Equal(new Date(2025, 3, 4), leave.To.ToDate());
    }
}
