using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Mailing.EmailReport;

namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// The settings document of the legacy server, stored once; MigrateToGlobalAppSettings moves it into
/// the global settings at start, and Migrated marks it done.
/// </summary>
public class ServerSettings
{
    public bool Migrated { get; set; }

    public string? ServerUrl { get; set; }

    /// <summary>
    /// Hours by which the day starts later.
    /// </summary>
    public int? ShiftDayStart { get; set; }

    public bool HourFormat24 { get; set; }
    public string? DateFormat { get; set; }
    public DayOfWeek? FirstDayOfWeek { get; set; }
    public string? DecimalSeparator { get; set; }
    public bool UseDecimalHourFormat { get; set; }

    public bool RequiredPresenceEnabled { get; set; }
    public TimeSpan? RequiredPresenceFrom { get; set; }
    public TimeSpan? RequiredPresenceTo { get; set; }

    public bool ExpectedUserWorkHoursEnabled { get; set; }
    public double ExpectedUserWorkHours { get; set; }

    /// <summary>
    /// Kept as stored.
    /// </summary>
    public JObject? ActiveTimeSettings { get; set; }

    public CustomWorkTimeSettings[]? CustomWorkTimeSettings { get; set; }

    public int? MinPasswordLength { get; set; }
    public int? MinPasswordCharacterGroups { get; set; }
    public TimeSpan? MinRepublishTime { get; set; }

    /// <summary>
    /// The client deployment file as XML.
    /// </summary>
    public string? Setup { get; set; }

    public LegacyScreenshotsSettings Screenshots { get; set; } = new();

    public LegacyMailingSettings? MailingSettings { get; set; }

    public class LegacyScreenshotsSettings
    {
        public bool Enabled { get; set; }
        public string? Dir { get; set; }
        public int? KeepDays { get; set; }
        public bool Blur { get; set; }
    }

    public class LegacyMailingSettings
    {
        public LegacyEmailReportWithStateDocument[]? MailReports { get; set; }

        public string? FromMail { get; set; }
        public string? FromMailAddress { get; set; }

        public string? PredefinedSmtpProviderId { get; set; }
        public string? HostName { get; set; }
        public int? Port { get; set; }
        public bool SslEnabled { get; set; }
        public string? Username { get; set; }

        /// <summary>
        /// Encrypted with TripleDesCipher, as the e-mail settings hold it.
        /// </summary>
        public string? Password { get; set; }
    }
}
