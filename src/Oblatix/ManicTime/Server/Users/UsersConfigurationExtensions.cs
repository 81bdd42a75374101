using Autofac;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Teams;
using Oblatix.ManicTime.Server.Users.Filtering;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.Users;

public static class UsersConfigurationExtensions
{
    /// <summary>
    /// The user service with the stores it keeps clean, and the user filters.
    /// </summary>
    public static ContainerBuilder RegisterUsers(this ContainerBuilder builder)
    {
        // Both the class and IUserService resolve to the same single instance.
        builder.RegisterType<UserService>().AsSelf().As<IUserService>().SingleInstance();
        builder.RegisterType<PasswordHasher>().SingleInstance();
        builder.RegisterType<TokenGenerator>().SingleInstance();
        builder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
        // Each store is also an IDocumentDatabase, so it is among the instances when all
        // IDocumentDatabase registrations are resolved.
        builder.RegisterType<ServerRoleDatabase>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<LeaveService>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<LeaveTypeDatabase>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<NotificationService>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<TagCombinationListDatabase>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<AssignmentUpdaterFactory>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<ScreenshotsDiagnosticsService>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        // The TeamSaved stream is the TeamDatabase singleton, which must stay registered as
        // itself.
        builder.Register<IObservable<TeamSaved>>(c => c.Resolve<TeamDatabase>()).SingleInstance();
        // These three have no SingleInstance, so each resolve builds a new one.
        builder.RegisterType<TeamMembersChecker>();
        builder.RegisterType<VisibleUsersChecker>();
        builder.RegisterType<ErrorHelper>();
        // Runs once after the container is built and replaces the static
        // Properties.Settings.Default; anything read before that sees the earlier value.
        builder.RegisterBuildCallback(scope => Properties.Settings.Default = new Properties.Settings(scope.Resolve<LicenseStatusService>()));
        return builder;
    }
}
