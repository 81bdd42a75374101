using Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Models;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Range;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Range.Models;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Daily;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Daily.Report;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Daily.Report.Models;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Range;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Range.Models;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;
using Oblatix.ManicTime.Server.TranslationServices;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// Builds a rule's report mail for a period: a team report when the rule names a team, else a
/// personal one. A daily report shows the day before today beside the previous work day; the others
/// show the last whole week, month or year beside the one before. Productivity and workplace are not
/// defined in this server.
/// </summary>
public class ReportMailBuilder(GlobalAppSettings appSettings, DayWorkSummaryService dayWorkSummaryService, TeamDatabase teamDatabase, IUserDatabase userDatabase, Translation translation)
{
    /// <summary>
    /// Null when the rule's team or user is gone or, unless sendWithoutData, when no one worked in the
    /// reported period.
    /// </summary>
    public async Task<IMailTemplateViewModel?> BuildAsync(DateOnly today, EmailReportSettings report, MailReportPeriod period, bool sendWithoutData, CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot();
        var users = await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        // SingleOrDefault throws if two teams share the id; a missing team leaves team null.
        var team = report.TeamId == null ? null : (await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).SingleOrDefault(team => team.Id == report.TeamId);
        // With a team, members are its users; without TeamId, only the rule's user. A TeamId whose
        // team is gone matches no one.
        var members = users.Where(user => team?.Members.Any(member => member.UserId == user.UserId) ?? (report.TeamId == null && user.UserId == report.UserId)).ToArray();
        // A team with no members goes on; only a gone team or user ends here.
        if (team == null && members.Length == 0)
        {
            return null;
        }

        // One period back from the start of today's period. Today on the 15th, Monthly gives the
        // 1st of last month; Daily gives yesterday.
        var currentStart = Step(period switch
        {
            MailReportPeriod.Daily => today,
            MailReportPeriod.Weekly => today.WeekStart(snapshot.GetGeneralFirstDayOfWeek()),
            MailReportPeriod.Monthly => today.MonthStart(),
            _ => new DateOnly(today.Year, 1, 1)
        }, -1);
        // The day before the next period starts: for Monthly, last month's last day; for Daily,
        // the same day as the start.
        var currentEnd = Step(currentStart, 1).AddDays(-1);
        // A daily report looks up to a month back for the previous work day.
        var previousStart = period == MailReportPeriod.Daily ? currentStart.AddDays(-31) : Step(currentStart, -1);

        var summaries = new List<(ServerUser User, DayWorkSummary[] Days)>();
        foreach (var member in members)
        {
            // One query per member, run one after another, covering previous and current periods
            // together.
            summaries.Add((member, await dayWorkSummaryService.GetAsync(member.UserId, previousStart, currentEnd, cancellationToken).ConfigureAwait(false)));
        }

        // Days of all members are pooled, so the sums and dates below are team-wide.
        var days = summaries.SelectMany(summary => summary.Days).ToArray();
        var current = TeamPeriodSummary.Create(days.Where(day => day.Date >= currentStart));
        // Only the reported period is checked; work in the previous period alone does not send the
        // mail.
        if (!sendWithoutData && current.WorkTime == TimeSpanSeconds.Zero)
        {
            return null;
        }

        // Falls back from team name to display name, username, then an empty string.
        var name = team?.Name ?? members[0].DisplayName ?? members[0].Username ?? "";
        // Weekly reads the key "summaryReportMail.weekly".
        var subject = $"{translation.Translate("summaryReportMail." + period.ToString().ToLowerInvariant())}: {name}";
        var subtitle = period == MailReportPeriod.Daily ? $"{currentStart:yyyy-MM-dd}" : $"{currentStart:yyyy-MM-dd} – {currentEnd:yyyy-MM-dd}";
        // The latest earlier day on which any member worked; null when none fell in the range
        // read.
        var previousWorkDate = days.Where(day => day.Date < currentStart && day.WorkTime > TimeSpanSeconds.Zero).Select(day => (DateOnly?)day.Date).Max();
        // For Daily, a null previous work date matches no day.
        var previous = TeamPeriodSummary.Create(days.Where(day => period == MailReportPeriod.Daily ? day.Date == previousWorkDate : day.Date < currentStart));

        if (period == MailReportPeriod.Daily && team == null)
        {
            // Without a team, summaries holds just the rule's user, so index 0 is that user.
            var dailyReport = new PersonalDailyMailReport(currentStart, previousWorkDate, summaries[0].Days, snapshot, translation, [], [], [], [], [], []);
            return new PersonalDailyReportMailModel(subject, name, subtitle, period,
                PersonalReportMailDailyComparisonModel.Create(dailyReport.GetComparisonData(), snapshot, false, false, translation));
        }

        if (period == MailReportPeriod.Daily)
        {
            // Single throws unless each member has exactly one summary dated the reported day.
            var violations = summaries
                .Select(summary => (summary.User, Day: summary.Days.Single(day => day.Date == currentStart)))
                .Where(member => member.Day.WorkTime < member.Day.ExpectedWorkTime)
                .Select(member => TeamReportDailyUserWorkTimeViolationModel.Create(
                    new TeamReportUserWorkTimeViolations(member.User.DisplayName ?? member.User.Username ?? "", member.Day.WorkTime, member.Day.ExpectedWorkTime),
                    snapshot.GetDisplayDecimalSeparator()))
                .ToArray();
            // The previous day is left out when nobody worked in the look-back range.
            return new TeamDailyReportMailModel(subject, name, subtitle, period,
                TeamReportMailDailyComparisonModel.Create(new TeamReportTeamDailyComparison(current, previousWorkDate == null ? null : previous), snapshot, false, false, translation),
                violations);
        }

        if (team == null)
        {
            // Personal range reports compare overtime and active percentage only.
            return new PersonalRangeReportMailModel(subject, name, subtitle, period, PersonalReportMailComparisonModel.Create(
                new PersonalDayWorkSummaryReportComparison(new(current.Overtime, current.ActivePct), new(previous.Overtime, previous.ActivePct)),
                null!, null!, false, false, translation));
        }

        return new TeamReportMailModel(subject, name, subtitle, period, new TeamReportRangeMailModel(TeamReportMailRangeComparisonModel.Create(
            new TeamDashboardDayWorkSummaryReportPeriodicalComparison(current, previous), null, null, snapshot, false, false, translation)), translation);

        // Each period starts on the 1st for Monthly and Annual, so AddMonths and AddYears never
        // clamp a day.
        DateOnly Step(DateOnly date, int count) => period switch
        {
            MailReportPeriod.Daily => date.AddDays(count),
            MailReportPeriod.Weekly => date.AddDays(7 * count),
            MailReportPeriod.Monthly => date.AddMonths(count),
            _ => date.AddYears(count)
        };
    }
}
