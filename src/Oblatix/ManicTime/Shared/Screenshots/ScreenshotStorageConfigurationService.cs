namespace Oblatix.ManicTime.Shared.Screenshots;

public class ScreenshotStorageConfigurationService
{
    /// <summary>
    /// Where screenshots are stored when the settings name no other place.
    /// </summary>
    public static string DefaultProviderName { get; set; } = "LocalDisk";
}
