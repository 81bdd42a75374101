using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Autofac;
using Microsoft.Extensions.Logging.Abstractions;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Time;

namespace Server.Tests;

public sealed class EmailReportsTests : IDisposable
{
    /// <summary>
    /// This is 11:00 UTC. Ljubljana is one hour ahead in December, so the first test expects 12:00
    /// local time.
    /// </summary>
    private static readonly DateTimeSeconds SentTime = (DateTimeSeconds)new DateTime(2026, 12, 12, 11, 0, 0, DateTimeKind.Utc);

    private readonly TestServer _server = new();
    private readonly HttpClient _admin;

    public EmailReportsTests()
    {
        // Wait is used because a constructor cannot await. The admin becomes user 1, the signed-in
        // id the tests below expect.
        _server.AddUserAsync("admin").Wait();
        _admin = _server.Client("admin");
    }

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task MailingSettingsListRulesWithLocalSendTimesAndThePicker()
    {
        // The team is stored directly so that the picker has a team name to show.
        await _server.Container.Resolve<DocumentDatabase>().UpdateAsync(new Team(7, "Sales"), CancellationToken.None);
        await StoreAsync([Report("a", teamId: 7)], [new EmailReportStateSettings("a", WeeklyLastSentUtcTime: SentTime)], "Europe/Ljubljana");

        var settings = await PostAsync("GetMailingSettingsRequest", new { });

        Assert.True(settings.GetProperty("mailingEnabled").GetBoolean());
        var report = Assert.Single(settings.GetProperty("mailReports").EnumerateArray());
        Assert.Equal(7, report.GetProperty("teamId").GetInt32());
        // The stored UTC send time is answered in the configured zone, as local time.
        Assert.Equal("2026-12-12T12:00:00", report.GetProperty("weeklyLastSend").GetString());
        // The admin is the only user, so it comes first.
        Assert.Equal("admin", settings.GetProperty("userPickerData").GetProperty("users")[0].GetProperty("name").GetString());
        Assert.Equal("Sales", settings.GetProperty("userPickerData").GetProperty("teams")[0].GetProperty("name").GetString());
    }

    [Fact]
    public async Task GetMailReportAnswersTheRuleOrNoneForAnUnknownId()
    {
        await StoreAsync([Report("a"), Report("b", teamId: 3)], []);

        Assert.Equal(3, (await PostAsync("GetMailReportRequest", new { mailReportId = "b" })).GetProperty("emailReport").GetProperty("teamId").GetInt32());
        // An unknown id answers OK with a null report, not an error.
        Assert.Equal(JsonValueKind.Null, (await PostAsync("GetMailReportRequest", new { mailReportId = "c" })).GetProperty("emailReport").ValueKind);
    }

    [Fact]
    public async Task SaveCreatesARuleWithItsStateAndDeleteRemovesBoth()
    {
        // teamId 0 and userId 0 mean none. The duplicate recipient should be stored once.
        await PostAsync("SaveEmailReportRequest", Rule(null, teamId: 0, userId: 0, recipients: ["a@example.com", "a@example.com"]));

        var report = Assert.Single(Snapshot().GetEmailReportingReports());
        // With no team, the rule goes to the signed-in user, id 1.
        Assert.Null(report.TeamId);
        Assert.Equal(1, report.UserId);
        Assert.Equal(["a@example.com"], report.Recipients);
        // startTime "08:30" is stored as TimeOfDay.
        Assert.Equal(new TimeSpan(8, 30, 0), report.TimeOfDay);
        // Saving a rule also creates a state entry with the same Id.
        Assert.Equal(report.Id, Assert.Single(Snapshot().GetEmailReportingStateReports()).Id);

        await PostAsync("DeleteMailReportRequest", new { mailReportId = report.Id });

        Assert.Empty(Snapshot().GetEmailReportingReports());
        Assert.Empty(Snapshot().GetEmailReportingStateReports());
    }

    [Fact]
    public async Task SaveRefusesARuleWithoutPeriodOrRecipientAndIgnoresAnUnknownId()
    {
        // A rule with no period selected, or with no recipient, is refused with 400.
        await PostAsync("SaveEmailReportRequest", Rule(null, weekly: false), HttpStatusCode.BadRequest);
        await PostAsync("SaveEmailReportRequest", Rule(null, recipients: []), HttpStatusCode.BadRequest);
        // An unknown id answers OK but stores nothing.
        await PostAsync("SaveEmailReportRequest", Rule("unknown"));

        Assert.Empty(Snapshot().GetEmailReportingReports());
    }

    [Fact]
    public async Task EditingARuleReplacesItAndKeepsItsSendState()
    {
        var state = new EmailReportStateSettings("a", WeeklyLastScheduledUtcTime: SentTime, WeeklyLastSentUtcTime: SentTime);
        await StoreAsync([Report("a"), Report("b")], [state, new EmailReportStateSettings("b")]);

        await PostAsync("SaveEmailReportRequest", Rule("a", teamId: 9));

        // The edited rule keeps its place: a, now team 9, then b, still team 7.
        Assert.Equal([9, 7], Snapshot().GetEmailReportingReports().Select(a => a.TeamId!.Value));
        // Both states are unchanged, including a's scheduled and sent times.
        Assert.Equal([state, new EmailReportStateSettings("b")], Snapshot().GetEmailReportingStateReports());
    }

    [Fact]
    public async Task WithMultitenancyRulesAreKeptInTheSignedInUsersScope()
    {
        using (var updater = await _server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
        {
            updater.Set("multitenancy.enabled", true);
            await updater.CommitAsync(CancellationToken.None);
        }

        // The posted userId 5 is replaced by the signed-in user's id, 1, and the rule is stored in
        // that user's scope.
        await PostAsync("SaveEmailReportRequest", Rule(null, userId: 5));

        Assert.Empty(Snapshot().GetEmailReportingReports());
        Assert.Equal(1, Assert.Single(_server.AppSettings.GetSnapshot(SettingsScopes.User(1)).GetEmailReportingReports()).UserId);
        // The get request reads the same user scope.
        Assert.Single((await PostAsync("GetMailingSettingsRequest", new { })).GetProperty("mailReports").EnumerateArray());
    }

    [Fact]
    public async Task GarbageCollectionDropsTheRulesOfGoneTeamsAndUsersWithTheirState()
    {
        await StoreAsync([Report("a", teamId: 1), Report("b", teamId: 2), Report("c", teamId: null, userId: 5)],
            [new EmailReportStateSettings("a"), new EmailReportStateSettings("b"), new EmailReportStateSettings("c")]);

        using (var updater = await _server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
        {
            // Team 1 is the only team left, so rule b and its state go. Rule c has no team and
            // stays.
            updater.CollectTeamEmailReportGarbage(new HashSet<int> { 1 }, NullLogger.Instance);
            await updater.CommitAsync(CancellationToken.None);
        }

        Assert.Equal(["a", "c"], Snapshot().GetEmailReportingStateReports().Select(a => a.Id));

        using (var updater = await _server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
        {
            // Removing user 5 drops rule c together with its state.
            updater.CollectUserEmailReportGarbage(5, NullLogger.Instance);
            await updater.CommitAsync(CancellationToken.None);
        }

        Assert.Equal(["a"], Snapshot().GetEmailReportingReports().Select(a => a.Id));
        Assert.Equal(["a"], Snapshot().GetEmailReportingStateReports().Select(a => a.Id));
    }

    [Fact]
    public async Task SaveAnnualLeavesStoresOneAllowanceAUserAndYear()
    {
        await PostAsync("SaveAnnualLeavesRequest", new
        {
            year = 2027, carryOverExpDate = "2027-03-31",
            users = new[] { new { numberOfDays = 25, userId = 1, username = "admin", carryOverDays = (int?)3 }, new { numberOfDays = 20, userId = 2, username = "ann", carryOverDays = (int?)null }, new { numberOfDays = 0, userId = 3, username = "bob", carryOverDays = (int?)null } }
        });
        // ann is saved again for the same year, and bob's entry with 0 days is not saved.
        await PostAsync("SaveAnnualLeavesRequest", new { year = 2027, users = new[] { new { numberOfDays = 22, userId = 2, username = "ann" } } });

        var leaves = (await _server.Container.Resolve<DocumentDatabase>().GetAsync<AnnualLeave>(DocumentQuery.All, CancellationToken.None)).OrderBy(a => a.UserId).ToArray();
        // The admin keeps 25 days, with 3 carried over until the given date. ann's second save
        // replaces the first, with no carry-over and no expiry. bob's zero days store nothing.
        Assert.Equal([(1, 25, 3, new DateOnly(2027, 3, 31)), (2, 22, 0, default(DateOnly))],
            leaves.Select(a => (a.UserId, a.NumberOfDays, a.CarryOver.Days, a.CarryOver.ExpirationDate ?? default)));
    }

    private IGlobalAppSettingsSnapshot Snapshot() => _server.AppSettings.GetSnapshot();

    /// <summary>
    /// By default a weekly rule for team 7 with one recipient.
    /// </summary>
    private static EmailReportSettings Report(string id, int? teamId = 7, int? userId = null) =>
        new() { Id = id, TeamId = teamId, UserId = userId, IsWeeklySelected = true, Recipients = ["boss@example.com"] };

    /// <summary>
    /// The defaults make a valid rule, weekly with one recipient; the refusal tests change one
    /// field.
    /// </summary>
    private static object Rule(string? id, int? teamId = 7, int? userId = null, string[]? recipients = null, bool weekly = true) => new
    {
        mailReportId = id, teamId, userId, recipients = recipients ?? ["boss@example.com"], isDailySelected = false, isWeeklySelected = weekly,
        isMonthlySelected = false, isAnnualSelected = false, startTime = "08:30", emailReportType = 0, overtimeThreshold = 2
    };

    private async Task StoreAsync(EmailReportSettings[] reports, EmailReportStateSettings[] states, string? timeZone = null)
    {
        using var updater = await _server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
        updater.SetEmailReportingReports(reports);
        updater.SetEmailReportingStateReports(states);
        updater.Set("general.timeZone", timeZone);
        await updater.CommitAsync(CancellationToken.None);
    }

    private async Task<JsonElement> PostAsync(string requestName, object body, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var response = await _admin.PostAsJsonAsync("ui-api/requests/" + requestName, body);
        Assert.Equal(expected, response.StatusCode);
        // Non-OK responses are not read, and the returned element is a JSON null.
        return JsonDocument.Parse(expected == HttpStatusCode.OK ? await response.Content.ReadAsStringAsync() : "null").RootElement;
    }
}
