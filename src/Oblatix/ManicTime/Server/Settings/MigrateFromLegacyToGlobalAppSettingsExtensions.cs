/*
 * Builds global app settings from a legacy ServerSettings object by chaining key-based updates.
 * Each call returns a DynamicSettings that the next call continues from, and defaultSettings is
 * passed along with every value. Client settings are written only when screenshot blurring was on
 * in the legacy data. Email reports are split into separate report and state lists stored under
 * two keys. Empty legacy strings are passed as null rather than as empty text.
 */
using Oblatix.ManicTime.Server.ClientSettings;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Mailing.EmailReport;
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Display;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Json;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.Server.Settings;

public static class MigrateFromLegacyToGlobalAppSettingsExtensions {
    public static DynamicSettings MigrateToGlobalAppSettings(this DynamicSettings dynamicSettings, ServerSettings serverSettings, DynamicSettings defaultSettings)
    {
        // Stays null when there are no mailing settings or no report list, and that null then
        // flows into both emailReporting keys below.
        var emailReports = serverSettings.MailingSettings?.MailReports?
            .Select(MailReportSettingsHelper.ToSaveFormat).ToArray();
        var clientSettingsDto = GetClientSettingsDto();
        // The clientSettings entry holds the default global settings as JSON and a single
        // "everyone" profile carrying the blur flag.
        if (clientSettingsDto != null)
        {
            dynamicSettings = dynamicSettings.Update("clientSettings", new ClientSettings.ClientSettings(
                null,
                false,
                JsonConvert.SerializeObject(ClientSettingsDto.CreateDefaultGlobal(), JsonSettings.Default),
                new[]
                {
                    new ClientSettingsProfile("everyone", null, null, JsonConvert.SerializeObject(clientSettingsDto, JsonSettings.Default), true, null)
                }));
        }
        
        // Legacy booleans are translated into enum values: HourFormat24 false gives Hour12, and
        // UseDecimalHourFormat true gives DecimalHours.
        var result = dynamicSettings
            .UpdateOrNull("environment.deviceName", GetDeviceNameFromUrl(serverSettings.ServerUrl), defaultSettings)
            .UpdateOrNull("display.dayStartShift", serverSettings.ShiftDayStart, defaultSettings)
            .UpdateOrNull("screenshots.enabled", serverSettings.Screenshots.Enabled, defaultSettings)
            .UpdateOrNull("screenshots.dir", serverSettings.Screenshots.Dir, defaultSettings)
            .UpdateOrNull("screenshots.keepDays", serverSettings.Screenshots.KeepDays, defaultSettings)
            .UpdateOrNull("display.hourFormat", serverSettings.HourFormat24 ? DisplayHourFormat.Hour24 : DisplayHourFormat.Hour12, defaultSettings)
            .UpdateOrNull("display.dateFormat", serverSettings.DateFormat, defaultSettings)
            .UpdateOrNull("general.firstDayOfWeek", serverSettings.FirstDayOfWeek, defaultSettings)
            .UpdateOrNull("display.decimalSeparator", serverSettings.DecimalSeparator, defaultSettings)
            .UpdateOrNull("display.statisticsTimeSpanFormat", serverSettings.UseDecimalHourFormat ? TimeSpanFormat.DecimalHours : TimeSpanFormat.HoursAndMinutes, defaultSettings)
            .UpdateOrNull("workTime.requiredPresence", new RequiredPresenceSettings
            {
                Enabled = serverSettings.RequiredPresenceEnabled,
                StartTimeOfDay = serverSettings.RequiredPresenceFrom,
                EndTimeOfDay = serverSettings.RequiredPresenceTo
            }, defaultSettings);

        // The enabled flag and the weekly hours are combined into one object under a single key.
        var dynamicSettingsWithWorkTime = result
            .UpdateOrNull("workTime.expectedWorkHours", new ExpectedWorkHoursSettings
            {
                Enabled = serverSettings.ExpectedUserWorkHoursEnabled,
                Hours = serverSettings.ExpectedUserWorkHours
            }, defaultSettings)
            .UpdateOrNull("workTime.activeTime", serverSettings.ActiveTimeSettings, defaultSettings)
            .UpdateOrNull("workTime.custom", serverSettings.CustomWorkTimeSettings, defaultSettings);

        // The legacy FromMail value feeds email.fromDisplayName, and FromMailAddress feeds
        // email.fromAddress.
        var dynamicSettingsWithEmailSettings = dynamicSettingsWithWorkTime
            .UpdateOrNull("email.fromDisplayName",
                serverSettings.MailingSettings == null || string.IsNullOrEmpty(serverSettings.MailingSettings.FromMail) ? null : serverSettings.MailingSettings.FromMail, defaultSettings)
            .UpdateOrNull("email.fromAddress",
                serverSettings.MailingSettings == null || string.IsNullOrEmpty(serverSettings.MailingSettings.FromMailAddress) ? null : serverSettings.MailingSettings.FromMailAddress, defaultSettings);

        // A Custom SMTP provider id is stored as null, so only predefined provider ids are kept.
        // The report tuples are split with Item1 as reports and Item2 as states, in the same
        // order.
        var dynamicSettingsWithMailingSettings = dynamicSettingsWithEmailSettings
            .UpdateOrNull("email.smtpProviderId",
                serverSettings.MailingSettings?.PredefinedSmtpProviderId == PredefinedSmtpProviderDic.Custom ? null : serverSettings.MailingSettings?.PredefinedSmtpProviderId, defaultSettings)
            .UpdateOrNull("email.port",
                serverSettings.MailingSettings?.Port, defaultSettings)
            .UpdateOrNull("email.hostName", serverSettings.MailingSettings == null || string.IsNullOrEmpty(serverSettings.MailingSettings.HostName) ? null : serverSettings.MailingSettings.HostName, defaultSettings)
            .UpdateOrNull("email.sslEnabled", serverSettings.MailingSettings?.SslEnabled, defaultSettings)
            .UpdateOrNull("email.username", serverSettings.MailingSettings == null || string.IsNullOrEmpty(serverSettings.MailingSettings.Username) ? null : serverSettings.MailingSettings.Username, defaultSettings)
            .UpdateOrNull("email.password", serverSettings.MailingSettings == null || string.IsNullOrEmpty(serverSettings.MailingSettings.Password) ? null : serverSettings.MailingSettings.Password, defaultSettings)
            .UpdateOrNull("emailReporting.reports", emailReports == null ? null : emailReports.Select(a=>a.Item1).ToArray(), defaultSettings)
            .UpdateOrNull("emailReportingState.reports", emailReports == null ? null : emailReports.Select(a=>a.Item2).ToArray(), defaultSettings)
            .UpdateOrNull("passwordPolicy.minLength", serverSettings.MinPasswordLength, defaultSettings)
            .UpdateOrNull("passwordPolicy.minCharacterGroups", serverSettings.MinPasswordCharacterGroups, defaultSettings)
        .UpdateOrNull("general.minRepublishTime", serverSettings.MinRepublishTime, defaultSettings)
        .UpdateOrNull("deployment.file", ClientSettingsDto.FromXmlDeploymentFile(serverSettings.Setup), defaultSettings);
        // The deployment file is converted from the legacy XML setup through
        // ClientSettingsDto.FromXmlDeploymentFile.
        return dynamicSettingsWithMailingSettings;

        // Returns a DTO only when screenshot blurring is enabled; the null result makes the caller
        // skip writing clientSettings entirely.
        ClientSettingsDto? GetClientSettingsDto()
        {
            if (!serverSettings.Screenshots.Blur)
            {
                return null;
            }

            // Starts from the default "everyone" settings, so only the blur flag differs from the
            // defaults.
            var dto = ClientSettingsDto.CreateDefaultEveryone();
            dto.Server.BlurScreenshots = serverSettings.Screenshots.Blur;
            return dto;
        }
    }

    /// <summary>
    /// Reduces a server URL to its host name to use as the device name.
    /// </summary>
    public static string? GetDeviceNameFromUrl(string? url)
    {

        // A missing URL yields no device name.
        if (url == null)
        {
            return null;
        }
        
        // A string that is not an absolute URI, such as a bare host name like "myserver", is
        // returned unchanged.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return url;
        }
        // For an absolute URL, the scheme, port and path are dropped and only the host is kept.
        return uri.Host;
    }
    
}
