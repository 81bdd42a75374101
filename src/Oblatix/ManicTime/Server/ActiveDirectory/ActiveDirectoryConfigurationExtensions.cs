/*
 * On Windows only, registers WindowsActiveDirectoryApi as one shared IActiveDirectoryApi;
 * elsewhere the builder is returned unchanged.
 */
using Autofac;

namespace Oblatix.ManicTime.Server.ActiveDirectory;

public static class ActiveDirectoryConfigurationExtensions
{
    public static ContainerBuilder RegisterActiveDirectory(this ContainerBuilder builder)
    {
        if (OperatingSystem.IsWindows())
        {
            builder.RegisterType<WindowsActiveDirectoryApi>()
                .As<IActiveDirectoryApi>()
                .SingleInstance();
        }

        return builder;
    }
}
