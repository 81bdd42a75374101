using Autofac;
using Autofac.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.ActiveDirectory;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.ServerTagging;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Controls.UserPickerDropdown;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Locking;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Web;

public static class AutofacConfiguratorFactory
{
    public static AutofacConfigurator Create(GlobalAppSettings appSettings, ServerStartupArguments startupArguments)
    {
        return new AutofacConfigurator(appSettings, startupArguments);
    }
}

/// <summary>
/// Builds the server's one Autofac container with every registration.
/// </summary>
public class AutofacConfigurator(GlobalAppSettings appSettings, ServerStartupArguments startupArguments)
{
    /// <summary>
    /// Returns a provider over the built container.
    /// </summary>
    public IServiceProvider Configure()
    {
        var builder = new ContainerBuilder();
        // Declared before the registrations so the WebHost factory can capture it. The factory
        // runs only when WebHost is resolved, after Build has assigned it.
        IContainer container = null!;

        // Brings in the logging services, including the ILoggerFactory that WebHost.Initialize
        // resolves.
        builder.Populate(new ServiceCollection().AddLogging());
        builder.RegisterInstance(appSettings);
        builder.RegisterInstance(startupArguments);
        // Not a single instance, so each resolve takes a fresh snapshot.
        builder.Register(c => c.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
        builder.Register(c => new WebHost(container, startupArguments, c.Resolve<StartupServiceController>())).As<IWebHost>().SingleInstance();
        builder.RegisterType<StartupServiceController>().SingleInstance();
        // Autofac returns IStartupService implementations in registration order, so storage
        // configuration comes before the legacy settings migration.
        builder.RegisterType<StorageConfigurationStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<LegacySettingsMigrationStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<LegacyServerSettingsDatabase>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<DocumentVersionProvider>().SingleInstance();
        // Picked once, here: the hashed provider on premises, the cloud provider otherwise.
        builder.RegisterType(HostEnvironment.Type == "OnPremises" ? typeof(HashedWebCatApiKeyProvider) : typeof(CloudWebCatApiKeyProvider)).As<IWebCatApiKeyProvider>().SingleInstance();
        builder.RegisterType<DatabaseConnectionProvider>().SingleInstance();
        builder.RegisterType<DocumentDatabase>().SingleInstance();
        builder.RegisterType<UserDatabase>().As<IUserDatabase>().SingleInstance();
        builder.RegisterType<FileXmlRepository>().SingleInstance();
        builder.RegisterType<HttpContextAccessor>().As<IHttpContextAccessor>().SingleInstance();
        // These two are built per resolve, unlike the singletons around them.
        builder.RegisterType<UserAccessor>().As<IUserAccessor>();
        builder.RegisterType<AuthorizationTokenAccessor>().As<IAuthorizationTokenAccessor>();
        builder.RegisterType<RequestTypeCache>().SingleInstance();
        builder.RegisterType<Mediator>();
        // Every closed IRequestHandler<,> in the main assembly is registered, so new handlers need
        // no line here.
        builder.RegisterAssemblyTypes(MainAssembly.Current).AsClosedTypesOf(typeof(IRequestHandler<,>));
        // One TimelineService instance serves all three services.
        builder.RegisterType<TimelineService>().AsSelf().As<ITimelineService>().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<TimelineLockService>().SingleInstance();
        builder.RegisterType<ServerTagTimelineService>().SingleInstance();
        builder.RegisterType<TagImportService>().SingleInstance();
        builder.RegisterModule<MyTimelinesModule>();
        builder.RegisterModule<ServicesModule>();
        builder.RegisterType<ClientSettingsService>().As<IClientSettingsService>().SingleInstance();
        builder.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
        builder.RegisterType<UserContextScopeFactory>().As<IUserContextScopeFactory>().SingleInstance();
        // Registered as itself too, which RegisterUsers needs for its TeamSaved stream.
        builder.RegisterType<TeamDatabase>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<AnnualLeaveDatabase>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<UserPickerUsersAndTeamsProvider>();
        // These come last, so for any service they register again their registration wins, as the
        // last one does in Autofac.
        builder.RegisterUsers();
        builder.RegisterPrimaryTeams();
        builder.RegisterReportsEmail();
        builder.RegisterActiveDirectory();

        container = builder.Build();
        return new AutofacServiceProvider(container);
    }
}
