using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Web;

/// <summary>
/// The folder that the server's files are kept in: the data folder.
/// </summary>
public static class FileServer
{
    public static string? RootDir { get; private set; }

    public static void Initialize(GlobalAppSettings appSettings)
    {
        RootDir = appSettings.GetSnapshot().DataDir();
    }
}
