using Autofac;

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
		
		return builder;
	}
}
