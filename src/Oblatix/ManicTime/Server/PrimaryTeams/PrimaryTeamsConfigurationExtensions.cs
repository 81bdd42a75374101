using Autofac;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public static class PrimaryTeamsConfigurationExtensions
{
	public static ContainerBuilder RegisterPrimaryTeams(this ContainerBuilder builder)
	{
		// All three are single instances, so the observer and the startup service share one
		// scheduler.
		builder.RegisterType<PrimaryTeamSavedObserver>().SingleInstance();
		builder.RegisterType<PrimaryTeamUpdater>().SingleInstance();
		builder.RegisterType<PrimaryTeamUpdaterScheduler>().SingleInstance();
		builder.RegisterType<PrimaryTeamsStartupService>().As<IStartupService>().SingleInstance();
		
		return builder;
	}
}
