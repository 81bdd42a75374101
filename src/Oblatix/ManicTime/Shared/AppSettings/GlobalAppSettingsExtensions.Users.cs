using Oblatix.ManicTime.Server.Settings;

namespace Oblatix.ManicTime.Shared.AppSettings;

public static partial class GlobalAppSettingsExtensions
{
    public static bool MultitenancyEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("multitenancy.enabled");

    /// <summary>
    /// An unset key reads as an empty list, so this never returns null.
    /// </summary>
    public static List<CustomWorkTimeSettings> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<List<CustomWorkTimeSettings>>("workTime.custom") ?? [];

    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTimeSettings> customWorkTimes) => updater.Set("workTime.custom", customWorkTimes);
}
