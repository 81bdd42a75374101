using Oblatix.ManicTime.Server.ClientSettings.Dto;

namespace Oblatix.ManicTime.Shared.AppSettings;

public static partial class GlobalAppSettingsExtensions
{
    /// <summary>
    /// The client deployment file; its server password is stored protected (see DeploymentFilePassword.Protect).
    /// </summary>
    public static DeploymentFileDto? GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DeploymentFileDto>("deployment.file");

    /// <summary>
    /// Null removes the stored deployment file.
    /// </summary>
    public static void SetDeploymentContent(this IGlobalAppSettingsUpdater updater, DeploymentFileDto? content) => updater.Set("deployment.file", content);
}
