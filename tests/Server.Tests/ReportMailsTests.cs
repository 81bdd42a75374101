using System.Buffers;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading.Channels;
using Autofac;
using MimeKit;
using Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Server.Mailing.Smtp;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;
using Oblatix.ManicTime.Server.ProductivityAndCategories.Reports;
using Oblatix.ManicTime.Server.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Range;
using Oblatix.ManicTime.Server.Timesheets.EmailReports;
using Oblatix.ManicTime.Server.TranslationServices;
using Oblatix.ManicTime.Server.Workplaces;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.ProductivityAndCategories;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace Server.Tests;

/// <summary>
/// End-to-end tests of report mails: scheduled and send-now runs through a real SMTP server on
/// loopback, schedule arithmetic, recipient splitting and the figures in the built reports.
/// </summary>
public class ReportMailsTests
{
    /// <summary>
    /// Taken once from the UTC clock. ConfigureAsync sets the server time zone to UTC, so this date
    /// is also the server's report day.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.UtcNow);

    [Fact]
    public async Task ScheduledRunMailsTheDueRulesAndRecordsTheSendButNotAFailedOne()
    {
        // Only a port number is reserved here; no listener exists until LoopbackSmtp starts, so
        // the first send below fails to connect.
        var smtpPort = FreePort();
        using var server = new TestServer();
        await server.AddUserAsync("admin");
        var ann = await server.AddUserAsync("ann", "User");
        // Team 3 is the id the team rule points at, and ann is its only member.
        await server.Container.Resolve<DocumentDatabase>().UpdateAsync(new Team(3, "Sales") { Members = [new(ann.UserId)] }, CancellationToken.None);
        // The Wednesday of the previous week, e.g. Today Thursday 2026-12-10 gives week start
        // Monday 12-07, minus 5 days is 12-02.
        var lastWeek = Today.WeekStart(DayOfWeek.Monday).AddDays(-5);
        // Each day gets one active and one inactive hour: 2h at work and 50% active. Yesterday's
        // pair feeds the daily team mail and last week's pair the weekly mail.
        await StoreActivitiesAsync(server, ann.UserId, (Today.AddDays(-1), 9, 1, true), (Today.AddDays(-1), 10, 1, false), (lastWeek, 8, 1, true), (lastWeek, 9, 1, false));
        await ConfigureAsync(server, smtpPort,
            Rule("team", teamId: 3, daily: true, recipients: ["boss@example.com", "hr@example.com"]),
            Rule("ann", userId: ann.UserId, weekly: true, recipients: ["ann@example.com"]));
        var sender = server.Container.Resolve<ReportsEmailSender>();
        // Checks that scheduled sending is registered to start with the server; the test then
        // calls the sender directly instead of waiting for it.
        Assert.Contains(server.Container.Resolve<IEnumerable<IStartupService>>(), service => service is ReportsEmailStartupService);

        // Nothing listens on the SMTP port yet: the send fails and no state is recorded.
        await sender.SendMailsAsync((DateTimeSeconds)DateTime.UtcNow, CancellationToken.None);
        Assert.Empty(States(server));

        // Listens on the same port the settings point to.
        using var smtp = new LoopbackSmtp(smtpPort);
        await sender.SendMailsAsync((DateTimeSeconds)DateTime.UtcNow, CancellationToken.None);
        // One weekly mail for ann plus one message for each team recipient, because two recipients
        // stay under the Bcc threshold. Arrival order is not fixed, so mails are sorted by
        // address: ann, boss, hr.
        var mails = new[] { await smtp.NextAsync(), await smtp.NextAsync(), await smtp.NextAsync() }.OrderBy(mail => mail.To.ToString()).ToArray();

        Assert.Equal(["ann@example.com", "boss@example.com", "hr@example.com"], mails.Select(mail => mail.To.ToString()));
        Assert.Equal(["Weekly report: ann", "Daily report: Sales", "Daily report: Sales"], mails.Select(mail => mail.Subject));
        Assert.Contains("2h 0m", mails[1].HtmlBody);
        Assert.Contains("50%", mails[1].HtmlBody);
        Assert.Contains("50%", mails[0].HtmlBody);
        // Images are sent as inline parts that the HTML references by cid. Three parts carry a
        // Content-Id, the logo among them.
        Assert.Contains("cid:logo.png", mails[0].HtmlBody);
        Assert.Equal(3, mails[0].BodyParts.Count(part => part.ContentId != null));

        // The rules set no time of day, so the daily occurrence recorded is today 00:00 UTC.
        var midnight = new DateTimeOffset(Today.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeSeconds();
        var states = States(server);
        Assert.Equal(midnight, states.Single(state => state.Id == "team").DailyLastScheduledUtcTime!.Value.UnixSeconds);
        // The weekly occurrence is this week's Monday 00:00, i.e. days since Monday × 86400 s
        // before midnight. On a Thursday that is 3 × 86400 = 259200 s earlier.
        Assert.Equal(midnight - (Today.DayNumber - Today.WeekStart(DayOfWeek.Monday).DayNumber) * 86400L, states.Single(state => state.Id == "ann").WeeklyLastScheduledUtcTime!.Value.UnixSeconds);
        Assert.All(states, state => Assert.NotNull(state.DailyLastSentUtcTime ?? state.WeeklyLastSentUtcTime));

        // Sent occurrences are not due again.
        await sender.SendMailsAsync((DateTimeSeconds)DateTime.UtcNow, CancellationToken.None);
        // A short wait that ends in cancellation proves that no mail arrived.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => smtp.NextAsync(TimeSpan.FromSeconds(1)));
    }

    [Fact]
    public async Task SendNowMailsEachSelectedPeriodOfTheRule()
    {
        var smtpPort = FreePort();
        // Here the SMTP server listens before any send, so the first request can succeed.
        using var smtp = new LoopbackSmtp(smtpPort);
        using var server = new TestServer();
        await server.AddUserAsync("admin");
        await ConfigureAsync(server, smtpPort, Rule("mine", userId: 1, daily: true, weekly: true, recipients: ["admin@example.com"]));

        var response = await server.Client("admin").PostAsync("ui-api/requests/SendMailReportRequest", JsonContent("{\"mailReportId\":\"mine\"}"));

        Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
        // Both selected periods are mailed in one request, weekly before daily.
        Assert.Equal(["Weekly report: admin", "Daily report: admin"], [(await smtp.NextAsync()).Subject, (await smtp.NextAsync()).Subject]);
        // Send-now records no sent state, so the scheduled sends still go out.
        Assert.All(States(server), state => Assert.Null(state.DailyLastSentUtcTime));

        // With SSL enabled, a server that offers no STARTTLS gets nothing sent in plain text.
        using (var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
        {
            updater.Set("email.sslEnabled", true);
            await updater.CommitAsync(CancellationToken.None);
        }
        response = await server.Client("admin").PostAsync("ui-api/requests/SendMailReportRequest", JsonContent("{\"mailReportId\":\"mine\"}"));
        // The request fails instead of falling back to an unencrypted session.
        Assert.NotEqual(HttpStatusCode.OK, response.StatusCode);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => smtp.NextAsync(TimeSpan.FromSeconds(1)));
    }

    [Fact]
    public async Task DailyComparisonHasNoPeakHourWithoutProductiveTimeAndNoRemoteShareWithoutActiveTime()
    {
        using var server = new TestServer();
        // A day with zero in every time field.
        var day = new DayWorkSummary(Today, TimeSpanSeconds.Zero, TimeSpanSeconds.Zero, TimeSpanSeconds.Zero, null, TimeSpanSeconds.Zero, TimeSpanSeconds.Zero);
        var otherType = (ProductivityType)1;
        // The workplace summary has zero active time, so no remote share can be computed and the
        // report leaves it null.
        var report = new PersonalDailyMailReport(Today, null, [day], server.AppSettings.GetSnapshot(), server.Container.Resolve<Translation>(), [], [], [],
            [new UserHourGroupTime<ProductivityType>(Today, 10, otherType, 3600)], [new ProductivityTypeName(ProductivityType.Productive, "Productive")],
            [new DayWorkplaceSummary(Today, new WorkplaceActiveTime(TimeSpanSeconds.Zero), null)]);

        var today = report.GetComparisonData().Today!;

        Assert.Null(today.MostProductiveBetween);
        Assert.Null(today.RemotePercentage);
    }

    [Fact]
    public void ScheduleGivesTheLatestDueOccurrenceOrTheNextOneInTheTimeZone()
    {
        // Needs the system time zone database with IANA ids.
        var ljubljana = TimeZoneInfo.FindSystemTimeZoneById("Europe/Ljubljana");
        var daily = new Schedule(ScheduleFrequency.Daily, null, null, null, new TimeOnlyMinutes(8 * 60 + 30));
        // 08:30 in Ljubljana is 07:30 UTC in winter: not yet due, then due once for several missed days.
        Assert.Equal(Utc(2026, 12, 11, 7, 30), daily.GetNextScheduledUtcTime(Utc(2026, 12, 10, 7, 30), Utc(2026, 12, 11, 7, 0), ljubljana));
        // Last scheduled on the 10th and now the 13th at 09:00: the missed 11th and 12th collapse
        // into the single latest occurrence, 13th 07:30 UTC.
        Assert.Equal(Utc(2026, 12, 13, 7, 30), daily.GetNextScheduledUtcTime(Utc(2026, 12, 10, 7, 30), Utc(2026, 12, 13, 9, 0), ljubljana));
        // In summer Ljubljana is UTC+2, so 08:30 local is 06:30 UTC. At 06:00 it is not yet due
        // and the same day's occurrence is returned.
        Assert.Equal(Utc(2026, 7, 1, 6, 30), daily.GetNextScheduledUtcTime(Utc(2026, 6, 30, 6, 30), Utc(2026, 7, 1, 6, 0), ljubljana));

        var weekly = new Schedule(ScheduleFrequency.Weekly, null, null, new HashSet<DayOfWeek> { DayOfWeek.Monday }, TimeOnlyMinutes.Midnight);
        // With nothing scheduled before, the latest past Monday counts as due: 2026-12-16 is a
        // Wednesday, so Monday the 14th.
        Assert.Equal(Utc(2026, 12, 14), weekly.GetNextScheduledUtcTime(null, Utc(2026, 12, 16, 12), TimeZoneInfo.Utc));
        // The 14th is already done, so the following Monday is returned even though it lies in the
        // future.
        Assert.Equal(Utc(2026, 12, 21), weekly.GetNextScheduledUtcTime(Utc(2026, 12, 14), Utc(2026, 12, 16, 12), TimeZoneInfo.Utc));

        var monthly = new Schedule(ScheduleFrequency.Monthly, null, 1, null, TimeOnlyMinutes.Midnight);
        Assert.Equal(Utc(2026, 12, 1), monthly.GetNextScheduledUtcTime(Utc(2026, 11, 1), Utc(2026, 12, 15), TimeZoneInfo.Utc));

        var yearly = new Schedule(ScheduleFrequency.Yearly, 1, 1, null, TimeOnlyMinutes.Midnight);
        // A yearly rule for 1 January sent in 2026 is next due on 1 January 2027. With no previous
        // send, the 2026 occurrence is returned as due.
        Assert.Equal(Utc(2027, 1, 1), yearly.GetNextScheduledUtcTime(Utc(2026, 1, 1), Utc(2026, 12, 15), TimeZoneInfo.Utc));
        Assert.Equal(Utc(2026, 1, 1), yearly.GetNextScheduledUtcTime(null, Utc(2026, 12, 15), TimeZoneInfo.Utc));
    }

    [Fact]
    public void UpToTwentyRecipientsGetAMessageEachAndMoreGetOneBccMessage()
    {
        Mail MailTo(int count) => new()
        {
            From = new MailAddress("server@example.com"), Subject = "Report", HtmlContent = "<p>Report</p>",
            To = Enumerable.Range(1, count).Select(i => new MailAddress($"user{i}@example.com")).ToArray()
        };

        var three = MailTo(3).CreateMailMessages().ToArray();
        Assert.Equal(["user1@example.com", "user2@example.com", "user3@example.com"], three.Select(message => message.To.ToString()));
        Assert.All(three, message => Assert.Empty(message.Bcc));

        // Over twenty recipients, here 21, produce a single message with everyone in Bcc and To
        // left empty.
        var message = Assert.Single(MailTo(21).CreateMailMessages());
        Assert.Empty(message.To);
        Assert.Equal(21, message.Bcc.Count);
    }

    [Fact]
    public async Task ReportFiguresComeFromTheComputerUsageAndTheExpectedWorkHours()
    {
        using var server = new TestServer();
        await server.AddUserAsync("admin");
        var ann = await server.AddUserAsync("ann", "User");
        var bob = await server.AddUserAsync("bob", "User");
        await server.Container.Resolve<DocumentDatabase>().UpdateAsync(new Team(3, "Sales") { Members = [new(ann.UserId), new(bob.UserId)] }, CancellationToken.None);
        // A Monday, so the following days fall Tuesday to Sunday of the same week.
        var monday = new DateOnly(2026, 12, 7);
        // Ann works Monday 08:00–09:00 active, and Wednesday 09:00–10:30 active then 10:30–11:00
        // inactive.
        await StoreActivitiesAsync(server, ann.UserId, (monday, 8, 1, true), (monday.AddDays(2), 9, 1.5, true), (monday.AddDays(2), 10.5, 0.5, false));
        await StoreActivitiesAsync(server, bob.UserId, (monday.AddDays(1), 9, 1, true));
        // Port 25 is never contacted: this test only builds the reports.
        await ConfigureAsync(server, 25);
        using (var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
        {
            // 40 expected hours a week shows as 8h expected per working day in the figures below.
            updater.Set("workTime.expectedWorkHours", new { enabled = true, hours = 40 });
            await updater.CommitAsync(CancellationToken.None);
        }

        var builder = server.Container.Resolve<ReportMailBuilder>();

        // A daily report built on Thursday covers Wednesday, hence the subtitle 2026-12-09.
        var personal = (PersonalDailyReportMailModel)(await builder.BuildAsync(monday.AddDays(3), Rule("p", userId: ann.UserId), MailReportPeriod.Daily, false, CancellationToken.None))!;
        var day = personal.DailyReport;
        // 09:00–11:00 is 2h at work with 1.5h active, and overtime is 2h − 8h = −6h.
        Assert.Equal(("2h 0m", "1h 30m", "09:00", "11:00", "-6h 0m"), (day.Today!.TimeAtWork, day.Today.ActiveTime, day.Today.Started, day.Today.Ended, day.Today.Overtime));
        // Tuesday has no activity for ann, so the previous work day is Monday.
        Assert.Equal(("1h 0m", "08:00"), (day.PreviousWorkDay!.TimeAtWork, day.PreviousWorkDay.Started));
        // Here a later start does not count as better, and a later end does.
        Assert.Equal((true, false, true), (day.IsCurrentTimeAtWorkBetter, day.IsCurrentStartedBetter, day.IsCurrentEndedBetter));
        Assert.Equal("2026-12-09", personal.Subtitle);

        // Built on the Thursday of the next week, the weekly report covers 7–13 December. Mon, Tue
        // and Wed have activity (3 days), 4h in total of which 3.5h active gives 88%, and 4h − 2
        // members × 40h = −76h.
        var team = (TeamReportMailModel)(await builder.BuildAsync(monday.AddDays(10), Rule("t", teamId: 3), MailReportPeriod.Weekly, false, CancellationToken.None))!;
        var week = team.TeamRangeReport.Comparison;
        Assert.Equal(("3", "4h 0m", "88%", "-76h 0m"), (week.CurrentRange.NoOfWorkingDays, week.CurrentRange.TotalHours, week.CurrentRange.ActivePercentage, week.CurrentRange.Overtime));
        // The previous week has no data, so the productivity share shows as "-".
        Assert.Equal(("0", "0h 0m", "-"), (week.PreviousRange.NoOfWorkingDays, week.PreviousRange.TotalHours, week.PreviousRange.ProductivityPercentage));
        Assert.True(week.IsCurrentNoOfWorkingDaysBetter);
        Assert.False(week.IsProductivityDefined || week.IsWorkplaceDefined);
        Assert.Equal("Weekly report: Sales", team.Subject);

        // On Sunday the report covers Saturday, which has no activity. It is built only when the
        // fourth argument is true.
        Assert.Null(await builder.BuildAsync(monday.AddDays(6), Rule("p", userId: ann.UserId), MailReportPeriod.Daily, false, CancellationToken.None));
        Assert.NotNull(await builder.BuildAsync(monday.AddDays(6), Rule("p", userId: ann.UserId), MailReportPeriod.Daily, true, CancellationToken.None));
        // A rule for an unknown team builds nothing, even when the fourth argument is true.
        Assert.Null(await builder.BuildAsync(monday.AddDays(3), Rule("gone", teamId: 99), MailReportPeriod.Daily, true, CancellationToken.None));
    }

    private static DateTimeSeconds Utc(int year, int month, int day, int hour = 0, int minute = 0) => (DateTimeSeconds)new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc);

    /// <summary>
    /// Recipients default to a single address so every rule has someone to mail.
    /// </summary>
    private static EmailReportSettings Rule(string id, int? teamId = null, int? userId = null, bool daily = false, bool weekly = false, string[]? recipients = null) =>
        new() { Id = id, TeamId = teamId, UserId = userId, IsDailySelected = daily, IsWeeklySelected = weekly, Recipients = recipients ?? ["boss@example.com"] };

    /// <summary>
    /// SSL is off because the loopback server offers no STARTTLS. The UTC time zone makes the
    /// server's days match Today.
    /// </summary>
    private static async Task ConfigureAsync(TestServer server, int smtpPort, params EmailReportSettings[] rules)
    {
        using var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
        updater.Set("email.hostName", "127.0.0.1");
        updater.Set("email.port", smtpPort);
        updater.Set("email.sslEnabled", false);
        updater.Set("email.fromAddress", "server@example.com");
        updater.Set("general.timeZone", "UTC");
        updater.SetEmailReportingReports(rules);
        await updater.CommitAsync(CancellationToken.None);
    }

    private static EmailReportStateSettings[] States(TestServer server) => server.AppSettings.GetSnapshot(null, true).GetEmailReportingStateReports();

    /// <summary>
    /// One computer-usage timeline per user. Hour and Hours are fractional hours from the date's
    /// UTC midnight, and isActive separates active from merely present time.
    /// </summary>
    private static Task StoreActivitiesAsync(TestServer server, int userId, params (DateOnly Date, double Hour, double Hours, bool IsActive)[] activities) =>
        server.Container.Resolve<DocumentDatabase>().UpdateAsync(new Timeline
        {
            TimelineKey = $"usage-{userId}", OwnerId = userId, Schema = ChangeLogSchemas.ComputerUsage,
            Activities = activities.Select(activity =>
            {
                var start = new DateTimeOffset(activity.Date.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).AddHours(activity.Hour);
                return new TimelineActivity(new ActivityTimeInterval(start, start.AddHours(activity.Hours)), new EntityValues { ["name"] = "Session", ["isActive"] = activity.IsActive });
            }).ToList()
        }, CancellationToken.None);

    private static StringContent JsonContent(string json) => new(json, System.Text.Encoding.UTF8, "application/json");

    private static int FreePort()
    {
        // Port 0 lets the system choose an unused port. The listener is released when the method
        // returns, so the port can be bound again.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// A real SMTP server on loopback that keeps the messages it receives.
    /// </summary>
    private sealed class LoopbackSmtp : IDisposable
    {
        /// <summary>
        /// Unbounded, so SaveAsync never waits for a reader.
        /// </summary>
        private readonly Channel<MimeMessage> _messages = Channel.CreateUnbounded<MimeMessage>();
        private readonly CancellationTokenSource _stop = new();

        public LoopbackSmtp(int port)
        {
            var options = new SmtpServerOptionsBuilder().ServerName("localhost").Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, port))).Build();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(new Store(_messages.Writer));
            // Runs in the background until Dispose cancels _stop.
            _ = new SmtpServer.SmtpServer(options, services).StartAsync(_stop.Token);
        }

        public async Task<MimeMessage> NextAsync(TimeSpan? wait = null)
        {
            // Waits for a mail, 30 s by default. Short waits are used to show that none arrives,
            // in which case the read is cancelled.
            using var timeout = new CancellationTokenSource(wait ?? TimeSpan.FromSeconds(30));
            return await _messages.Reader.ReadAsync(timeout.Token);
        }

        public void Dispose() => _stop.Cancel();

        private class Store(ChannelWriter<MimeMessage> messages) : MessageStore
        {
            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                // The buffer holds the whole message data. It is parsed so tests can read headers,
                // HTML and parts.
                await messages.WriteAsync(await MimeMessage.LoadAsync(new MemoryStream(buffer.ToArray()), cancellationToken), cancellationToken);
                return SmtpResponse.Ok;
            }
        }
    }
}
