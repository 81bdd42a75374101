/*
 * Registers LicenseStatusService and LicenseSettingsWriter with Autofac as single instances.
 */
using Autofac;

public class ServicesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LicenseStatusService>().SingleInstance();
        builder.RegisterType<LicenseSettingsWriter>().SingleInstance();
    }
}
