using Autofac;
using Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.ManicTime.Server.Mailing.Smtp;
using Oblatix.ManicTime.Server.Mailing.SummaryReportMail;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.TranslationServices;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.Mailing;

public static class ReportsEmailConfigurationExtensions
{
    /// <summary>
    /// The report mails: built from the day summaries, sent over SMTP now (ReportMail) or when due
    /// (the startup service runs ReportsEmailSender once a minute).
    /// </summary>
    public static ContainerBuilder RegisterReportsEmail(this ContainerBuilder builder)
    {
        // Every service is registered as a single instance, shared by each mail run and request,
        // so none may hold per-call state.
        builder.RegisterType<SmtpMailSender>().As<IMailSender>().SingleInstance();
        builder.RegisterType<Translation>().AsSelf().As<ITranslation>().SingleInstance();
        builder.RegisterType<DayWorkSummaryService>().SingleInstance();
        builder.RegisterType<ReportMailBuilder>().SingleInstance();
        builder.RegisterType<MailGenerator>().SingleInstance();
        builder.RegisterType<ReportMail>().SingleInstance();
        builder.RegisterType<UserContextFactory>().SingleInstance();
        builder.RegisterType<TenantAccessor>().As<ITenantAccessor>().SingleInstance();
        builder.RegisterType<ReportsEmailSender>().SingleInstance();
        // Registered as IStartupService; this is what starts the once-a-minute sending loop.
        builder.RegisterType<ReportsEmailStartupService>().As<IStartupService>().SingleInstance();

        return builder;
    }
}
