/*
 * On non-Windows hosts, sets up ASP.NET Core data protection so its key ring is kept through the
 * Autofac-resolved FileXmlRepository, with the framework's own XML encryption turned off. On
 * Windows nothing is added.
 */
using Autofac;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.DependencyInjection;
using System;

static class DataProtectionSetup
{
    public static void AddAutofacKeyRepository(this IServiceCollection services, IContainer autofacContainer)
    {
        if (!OperatingSystem.IsWindows())
        {
            services
                .AddDataProtection()
                .AddKeyManagementOptions(
                    x =>
                        {
                            // Key XML reaches the repository unencrypted here; FileXmlRepository
                            // encrypts it itself through KeyMaterialStore.
                            x.XmlEncryptor = new NullXmlEncryptor();
                            x.XmlRepository = autofacContainer.Resolve<FileXmlRepository>();
                        });
        }
    }
}
