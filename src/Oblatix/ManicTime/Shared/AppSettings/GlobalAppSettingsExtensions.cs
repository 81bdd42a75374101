namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Typed readers and writers of the settings keys.
/// </summary>
public static partial class GlobalAppSettingsExtensions
{
    public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("environment.dataDir")!;

    /// <summary>
    /// Logs live in a logs folder under the data dir. Example: data dir D:\data gives D:\data\logs
    /// on Windows.
    /// </summary>
    public static string LogsDir(this IGlobalAppSettingsSnapshot snapshot) => Path.Combine(snapshot.DataDir(), "logs");

    public static DateOnly? MinActivityDate(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DateOnly?>("environment.minActivityDate");
}
