using Oblatix.ManicTime.Shared.Screenshots.Settings;

namespace Oblatix.ManicTime.Shared.AppSettings;

public static partial class GlobalAppSettingsExtensions
{
    public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<ScreenshotsSettings>("screenshots")!;

    /// <summary>
    /// Writes only the enabled, dir and keepDays keys, while GetScreenshotsSettings reads the whole
    /// screenshots object.
    /// </summary>
    public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings settings)
    {
        updater.Set("screenshots.enabled", settings.Enabled);
        updater.Set("screenshots.dir", settings.Dir);
        updater.Set("screenshots.keepDays", settings.KeepDays);
    }

    public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled) => updater.Set("screenshots.enabled", enabled);
}
