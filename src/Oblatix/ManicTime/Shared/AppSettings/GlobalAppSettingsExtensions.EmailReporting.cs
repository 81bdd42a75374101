using Oblatix.ManicTime.Server.Mailing.Settings;

namespace Oblatix.ManicTime.Shared.AppSettings;

public static partial class GlobalAppSettingsExtensions
{
    public static bool GetMailingEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("emailReporting.enabled");

    /// <summary>
    /// An unset key reads as an empty array, so this never returns null.
    /// </summary>
    public static EmailReportSettings[] GetEmailReportingReports(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<EmailReportSettings[]>("emailReporting.reports") ?? [];

    public static void SetEmailReportingReports(this IGlobalAppSettingsUpdater updater, EmailReportSettings[] reports) => updater.Set("emailReporting.reports", reports);

    public static EmailReportStateSettings[] GetEmailReportingStateReports(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<EmailReportStateSettings[]>("emailReportingState.reports") ?? [];

    /// <summary>
    /// Replaces the whole stored array with the one given.
    /// </summary>
    public static void SetEmailReportingStateReports(this IGlobalAppSettingsUpdater updater, EmailReportStateSettings[] reports) => updater.Set("emailReportingState.reports", reports);

    /// <summary>
    /// The zone of general.timeZone (a system time zone id); the server's own zone when none is set.
    /// </summary>
    public static TimeZoneInfo GetTimeZoneInfoOrLocal(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<string>("general.timeZone") is { } id ? TimeZoneInfo.FindSystemTimeZoneById(id) : TimeZoneInfo.Local;
}
