/*
 * Sends scheduled email reports for daily, weekly, monthly and yearly periods and records, per
 * report, when each period was last scheduled and sent. SendMailsAsync returns early when mailing
 * is disabled. With multitenancy on, it runs the per-tenant work inside a user context scope for
 * every user; otherwise it runs it once. Per tenant, GetPeriods decides which periods are due,
 * GenerateMailMessagesWithMailReportAsync builds one mail per due period, and
 * SendMailsForTenantAsync sends them, folds each success into an in-memory state list and commits
 * that list once at the end.
 */
using System.Net.Mail;
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Server.Timesheets.EmailReports;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Mailing;

public class ReportsEmailSender
{
    private readonly IMailSender              _mailSender;
    private readonly GlobalAppSettings        _appSettings;
    private readonly IUserDatabase            _userDatabase;
    private readonly IMultitenancySettings    _multitenancySettings;
    private readonly ILogger<ReportsEmailSender>         _logger;
    private readonly ITenantAccessor          _tenantAccessor;
    private readonly UserContextFactory       _userContextFactory;
    private readonly MailGenerator            _mailGenerator;
    private readonly IUserContextScopeFactory _userContextScopeFactory;
    private readonly ReportMailBuilder        _reportMailBuilder;

    public ReportsEmailSender(
        IMailSender                       mailSender,
        GlobalAppSettings                 appSettings,
        IUserDatabase                     userDatabase,
        IMultitenancySettings             multitenancySettings,
        ILogger<ReportsEmailSender>       logger,
        ITenantAccessor                   tenantAccessor,
        UserContextFactory                userContextFactory,
        MailGenerator                     mailGenerator,
        IUserContextScopeFactory          userContextScopeFactory,
        ReportMailBuilder                 reportMailBuilder
    )
    {
        _mailSender              = mailSender;
        _appSettings             = appSettings;
        _userDatabase            = userDatabase;
        _multitenancySettings    = multitenancySettings;
        _logger                  = logger;
        _tenantAccessor          = tenantAccessor;
        _userContextFactory      = userContextFactory;
        _mailGenerator           = mailGenerator;
        _userContextScopeFactory = userContextScopeFactory;
        _reportMailBuilder       = reportMailBuilder;
    }

    /// <summary>
    /// Entry point for one run; utcNow is passed down unchanged so every due-period check and state
    /// timestamp in the run uses the same instant.
    /// </summary>
    public async Task SendMailsAsync(DateTimeSeconds utcNow, CancellationToken cancellationToken)
    {
        // This snapshot is only used for the enabled check; settings are read again inside
        // SendMailsForTenantAsync once the user scope is active.
        var appSettings = _appSettings.GetSnapshot();

        if (!appSettings.GetMailingEnabled())
        {
            return;
        }

        if (_multitenancySettings.Enabled)
        {
            var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

            foreach (var user in users)
            {
                // The context is created outside the scope. An exception here is not caught by
                // SendMailsForTenantAsync, so it ends the loop for the remaining users.
                var context = await _userContextFactory.CreateAsync(user, cancellationToken).ConfigureAwait(false);

                // The scope stays open until SendMailsForTenantAsync finishes, so settings
                // snapshots, updaters and _tenantAccessor used inside resolve against this user.
                using (_userContextScopeFactory.Create(context))
                {
                    await SendMailsForTenantAsync(utcNow, cancellationToken).ConfigureAwait(false);
                }
            }
        }
        else
        {
            await SendMailsForTenantAsync(utcNow, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Every exception is logged and swallowed here, so one failing tenant does not stop the
    /// multitenant loop from reaching the next user.
    /// </summary>
    private async Task SendMailsForTenantAsync(DateTimeSeconds utcNow, CancellationToken cancellationToken)
    {
        try
        {
            // Read once, updated in memory after each sent mail and written back in a single
            // commit after the loop.
            var emailReportingStateReports = _appSettings.GetSnapshot().GetEmailReportingStateReports();

            var messagesWithReports = await GenerateMailMessagesWithMailReportAsync(utcNow, cancellationToken).ConfigureAwait(false);

            foreach (var messageWithReport in messagesWithReports)
            {
                try
                {
                    await _mailSender.SendAsync(messageWithReport.Mail, false, cancellationToken).ConfigureAwait(false);
                }
                catch (MailSendException exception)
                {
                    // Only MailSendException is handled per message; any other exception from
                    // SendAsync goes to the outer catch, and then no state is committed for this
                    // tenant in this run.
                    _logger.LogError(exception, $"Error sending mail for tenant '{_tenantAccessor.Tenant.UserId}'.");

                    // If nobody received the mail, the state is left alone, so the period's
                    // scheduled time stays in the past and it is due again on the next run. If at
                    // least one recipient got it, the period is marked as sent.
                    if (!exception.SuccessfullySentTo.Any())
                    {
                        continue;
                    }
                }

                // A missing entry gets a fresh state with the report's Id. The entry is then
                // replaced in the list by Id and the list is sorted by Id. A report with two due
                // periods in one run, such as daily and weekly, therefore keeps both updates,
                // because the second lookup finds the entry written by the first.
                var updatedState =
                    emailReportingStateReports.FirstOrDefault(settings => settings.Id == messageWithReport.Settings.Id)
                    ?? new EmailReportStateSettings(messageWithReport.Settings.Id);

                updatedState = SetMailReportSettingLastSavedDate(
                    updatedState,
                    messageWithReport.ReportPeriod,
                    utcNow);

                // ReSharper disable once AccessToModifiedClosure
                emailReportingStateReports = emailReportingStateReports
                    .Where(settings => settings.Id != updatedState.Id)
                    .Append(updatedState)
                    .OrderBy(settings => settings.Id)
                    .ToArray();
            }

            if (_multitenancySettings.Enabled)
            {
                // The updater is obtained with CancellationToken.None, while the commit still
                // observes the caller's token.
                using var updater = await _appSettings.GetUpdaterAsync(CancellationToken.None).ConfigureAwait(false);

                updater.SetEmailReportingStateReports(emailReportingStateReports.ToArray());

                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Without multitenancy the state is written through the global-scope updater
                // instead.
                using var updater = await _appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);

                updater.SetEmailReportingStateReports(emailReportingStateReports.ToArray());

                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, $"Error sending mails for tenant '{_tenantAccessor.Tenant.UserId}'.");
        }
    }

    /// <summary>
    /// Returns one entry per due period per configured report. A report with no due periods
    /// contributes nothing.
    /// </summary>
    private async Task<MailMessagesWithMailReport[]> GenerateMailMessagesWithMailReportAsync(
        DateTimeSeconds    utcNow,
        CancellationToken  cancellationToken
    )
    {
        var result         = new List<MailMessagesWithMailReport>();
        var appSettings    = _appSettings.GetSnapshot();
        var firstDayOfWeek = appSettings.GetGeneralFirstDayOfWeek();
        var emailReports   = appSettings.GetEmailReportingReports();

        var emailReportStateSettings = appSettings.GetEmailReportingStateReports();

        var fromAddress = appSettings.GetFromMailAddress();

        var tzInfo = appSettings.GetTimeZoneInfoOrLocal();

        foreach (var emailReport in emailReports)
        {
            // SingleOrDefault throws if the state holds two entries with the same Id;
            // SendMailsForTenantAsync keeps Ids unique when it rewrites the list.
            var periods = GetPeriods(
                emailReport,
                emailReportStateSettings.SingleOrDefault(a => a.Id == emailReport.Id),
                utcNow,
                tzInfo,
                firstDayOfWeek);

            foreach (var reportPeriod in periods)
            {
                // The report date is today's calendar date in the configured time zone. For
                // example, 23:30 UTC in a UTC+2 zone gives the next day's date.
                var model = await _reportMailBuilder.BuildAsync(
                        DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeFromUtc(utcNow, tzInfo)),
                        emailReport,
                        reportPeriod.Period,
                        false,
                        cancellationToken)
                    .ConfigureAwait(false);

                // A null model produces no mail and no state update, so the period stays due for
                // later runs.
                if (model is null)
                {
                    continue;
                }

                var messageWithReport = new MailMessagesWithMailReport(
                    mail:         _mailGenerator.GenerateMailMessages(fromAddress, emailReport.Recipients, model),
                    settings:     emailReport,
                    reportPeriod: reportPeriod);

                result.Add(messageWithReport);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Returns a copy via a with expression. The period's scheduled slot, not utcNow, becomes the
    /// last scheduled time, so the next computation continues from that slot, while utcNow is
    /// stored as the send time.
    /// </summary>
    private EmailReportStateSettings SetMailReportSettingLastSavedDate(
        EmailReportStateSettings reportState,
        ReportPeriod             reportPeriod,
        DateTimeSeconds          utcNow
    )
    {
        DateTimeSeconds lastScheduled = reportPeriod.NextScheduledUtcTime;
        DateTimeSeconds lastSent      = utcNow;

        // MailReportPeriod.Annual maps to the Yearly fields. Any other unlisted value throws,
        // which the outer catch in SendMailsForTenantAsync logs.
        return reportPeriod.Period switch
        {
            MailReportPeriod.Daily => reportState with
            {
                DailyLastScheduledUtcTime = lastScheduled,
                DailyLastSentUtcTime      = lastSent
            },
            MailReportPeriod.Weekly => reportState with
            {
                WeeklyLastScheduledUtcTime = lastScheduled,
                WeeklyLastSentUtcTime      = lastSent
            },
            MailReportPeriod.Monthly => reportState with
            {
                MonthlyLastScheduledUtcTime = lastScheduled,
                MonthlyLastSentUtcTime      = lastSent
            },
            MailReportPeriod.Annual => reportState with
            {
                YearlyLastScheduledUtcTime = lastScheduled,
                YearlyLastSentUtcTime      = lastSent
            },
            _ => throw new ArgumentException($"Invalid value: {reportPeriod.Period}", nameof(reportPeriod.Period))
        };
    }

    /// <summary>
    /// Checks each selected frequency independently, so the result has at most one period per
    /// frequency and at most four in total.
    /// </summary>
    private ReportPeriod[] GetPeriods(
        EmailReportSettings       rule,
        EmailReportStateSettings? state,
        DateTimeSeconds           utcNow,
        TimeZoneInfo              timeZoneInfo,
        DayOfWeek                 firstDayOfWeek
    )
    {
        var periods = new List<ReportPeriod>();

        if (rule.IsDailySelected)
        {
            var schedule = new Schedule(
                ScheduleFrequency.Daily,
                null,
                null,
                null,
                TimeOnlyMinutes.FromTimeSpan((TimeSpanMinutes)rule.TimeOfDay));

            // Counting starts from the last scheduled slot, or from the rule's UpdatedUtcTime when
            // no state exists yet. For example, if the schedule returns Tue 08:00, the period is
            // due at a utcNow of Tue 09:00 but not at Tue 07:00.
            var nextScheduled = schedule.GetNextScheduledUtcTime(
                state?.DailyLastScheduledUtcTime ?? rule.UpdatedUtcTime,
                utcNow,
                timeZoneInfo);

            // Strictly earlier: a slot equal to utcNow waits for a later run.
            if (nextScheduled < utcNow)
            {
                periods.Add(new ReportPeriod(MailReportPeriod.Daily, nextScheduled));
            }
        }

        if (rule.IsWeeklySelected)
        {
            // The weekly report fires on the configured first day of the week at the rule's time
            // of day.
            var schedule = new Schedule(
                ScheduleFrequency.Weekly,
                null,
                null,
                new HashSet<DayOfWeek>
                {
                    firstDayOfWeek
                },
                TimeOnlyMinutes.FromTimeSpan((TimeSpanMinutes)rule.TimeOfDay));

            var nextScheduled = schedule.GetNextScheduledUtcTime(
                state?.WeeklyLastScheduledUtcTime ?? rule.UpdatedUtcTime,
                utcNow,
                timeZoneInfo);

            if (nextScheduled < utcNow)
            {
                periods.Add(new ReportPeriod(MailReportPeriod.Weekly, nextScheduled));
            }
        }

        if (rule.IsMonthlySelected)
        {
            // Same check for the monthly schedule, keyed on the Monthly state fields.
            var schedule = new Schedule(
                ScheduleFrequency.Monthly,
                null,
                1,
                null,
                TimeOnlyMinutes.FromTimeSpan((TimeSpanMinutes)rule.TimeOfDay));

            var nextScheduled = schedule.GetNextScheduledUtcTime(
                state?.MonthlyLastScheduledUtcTime ?? rule.UpdatedUtcTime,
                utcNow,
                timeZoneInfo);

            if (nextScheduled < utcNow)
            {
                periods.Add(new ReportPeriod(MailReportPeriod.Monthly, nextScheduled));
            }
        }

        if (rule.IsYearlySelected)
        {
            // Same check for the yearly schedule, which is stored as MailReportPeriod.Annual.
            var schedule = new Schedule(
                ScheduleFrequency.Yearly,
                1,
                1,
                null,
                TimeOnlyMinutes.FromTimeSpan((TimeSpanMinutes)rule.TimeOfDay));

            var nextScheduled = schedule.GetNextScheduledUtcTime(
                state?.YearlyLastScheduledUtcTime ?? rule.UpdatedUtcTime,
                utcNow,
                timeZoneInfo);

            if (nextScheduled < utcNow)
            {
                periods.Add(new ReportPeriod(MailReportPeriod.Annual, nextScheduled));
            }
        }

        return periods.ToArray();
    }
}
