using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Autofac;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Server.Mailing;
using Oblatix.ManicTime.Server.Mailing.EmailReport;
using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Display;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Json;
using Oblatix.ManicTime.Shared.Time;

namespace Server.Tests;

/// <summary>
/// Covers migration of the legacy settings document, report state conversion and API key and
/// version providers.
/// </summary>
public class SettingsMigrationAndApiKeyTests
{
    [Fact]
    public async Task StoredLegacySettingsAreMigratedAtStartReadByTheServerAndNotMigratedAgain()
    {
        TestServer.UseTestKeyMaterial();
        var dataDir = Path.Combine(Path.GetTempPath(), "server-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataDir);
        // Without pooling, no connection keeps the database file open once this block ends.
        await using (var connection = new SqliteConnection($"Data Source={Path.Combine(dataDir, "server.db")};Pooling=false"))
        {
            // Builds the legacy document table by hand and stores one legacy settings document for
            // the server to migrate at start.
            await connection.ExecuteAsync("CREATE TABLE Document (Type TEXT NOT NULL, Id TEXT NOT NULL, Json TEXT NOT NULL, UpdatedUtcTime TEXT NOT NULL, PRIMARY KEY (Type, Id))");
            await connection.ExecuteAsync("INSERT INTO Document VALUES ('ServerSettings', '', @json, '2025-01-01')", new
            {
                json = JsonConvert.SerializeObject(new ServerSettings
                {
                    Screenshots = { Enabled = true, Dir = "/srv/shots", KeepDays = 30, Blur = true },
                    Setup = $"<File><Server><Url>https://time.example.com/</Url><Password>{TripleDesCipher.Encrypt("client-secret")}</Password></Server></File>",
                    MailingSettings = new()
                    {
                        FromMail = "Reports", FromMailAddress = "reports@example.com", HostName = "127.0.0.1", Port = 2525, Username = "mailer", Password = TripleDesCipher.Encrypt("smtp-secret"),
                        MailReports =
                        [
                            new() { Id = "r1", IsWeeklySelected = true, Recipients = "a@example.com\nb@example.com", StartTime = TimeSpan.FromHours(7), WeeklyLastSend = new DateTime(2025, 6, 2, 7, 0, 5) },
                            new() { Id = "r2", TeamId = 3, IsMonthlySelected = true, Recipients = "boss@example.com" }
                        ]
                    }
                }, JsonSettings.Default)
            });
        }

        try
        {
            using (var server = new TestServer(dataDir))
            {
                await server.AddUserAsync("admin");
                using var admin = server.Client("admin");
                Assert.Equal("{\"enabled\":true,\"dir\":\"/srv/shots\",\"keepDays\":30}", await admin.GetStringAsync("ui-api/screenshotsSettings"));

                var mailing = await admin.PostAsync("ui-api/requests/GetMailingSettingsRequest", new StringContent("{}", Encoding.UTF8, "application/json"));
                var reports = JsonDocument.Parse(await mailing.Content.ReadAsStringAsync()).RootElement.GetProperty("mailReports");
                Assert.Equal(["r1", "r2"], reports.EnumerateArray().Select(report => report.GetProperty("id").GetString()));
                // Newline-separated legacy recipients become an array.
                Assert.Equal("b@example.com", reports[0].GetProperty("recipients")[1].GetString());
                Assert.Equal(new DateTime(2025, 6, 2, 7, 0, 5), reports[0].GetProperty("weeklyLastSend").GetDateTimeOffset().DateTime);
                Assert.Equal(3, reports[1].GetProperty("teamId").GetInt32());

                var snapshot = server.AppSettings.GetSnapshot();
                var email = snapshot.GetEmailSettings();
                // With a legacy username and password, authentication comes out enabled, and the
                // SMTP password stays decryptable.
                Assert.Equal(("127.0.0.1", 2525, true, "smtp-secret"), (email.EmailHostName, email.EmailPort, email.EmailAuthEnabled, TripleDesCipher.Decrypt(email.EmailPassword)));
                // The legacy sender name becomes the display name of the from address.
                Assert.Equal("\"Reports\" <reports@example.com>", snapshot.GetFromMailAddress()!.ToString());
                var deployment = snapshot.GetDeploymentContent();
                // After unprotecting, the migrated deployment password is the plain legacy secret.
                DeploymentFilePassword.Protect(deployment, false);
                Assert.Equal(("https://time.example.com/", "client-secret"), (deployment!.Server!.Url, deployment.Server.Password));
                // The legacy blur flag moves into the single client settings profile.
                var everyone = Assert.Single(snapshot.GetClientSettings().Profiles!);
                Assert.True(JsonConvert.DeserializeObject<ClientSettingsDto>(everyone.Settings, JsonSettings.Default)!.Server!.BlurScreenshots);

                // This change must survive the restart below, showing that the migration does not
                // run a second time and overwrite it.
                await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false&path=&isPathDefault=true", null);
            }

            using (var restarted = new TestServer(dataDir))
            {
                Assert.False(restarted.AppSettings.GetSnapshot().GetScreenshotsSettings().Enabled);
            }
        }
        finally
        {
            Directory.Delete(dataDir, true);
        }
    }

    [Fact]
    public void MigrationMapsHourAndDecimalFormatsEmptySenderValuesTheCustomSmtpProviderAndMissingReports()
    {
        // The defaults file is copied beside the test assembly.
        var defaults = new DynamicSettings(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Oblatix", "ManicTime", "Shared", "AppSettings", "DefaultSettings.json")));
        // Stored sender values that an empty legacy sender must clear.
        var stored = new DynamicSettings(null).Update("email.fromAddress", "old@example.com").Update("email.fromDisplayName", "Old");
        DynamicSettings Migrate(ServerSettings legacy) => defaults.Merge(stored.MigrateToGlobalAppSettings(legacy, defaults));

        var plain = Migrate(new ServerSettings { HourFormat24 = true, ServerUrl = "https://time.example.com:8443/" });
        Assert.Equal(DisplayHourFormat.Hour24, plain.Get<DisplayHourFormat>("display.hourFormat"));
        Assert.Equal(TimeSpanFormat.HoursAndMinutes, plain.Get<TimeSpanFormat>("display.statisticsTimeSpanFormat"));
        Assert.Empty(plain.Get<EmailReportSettings[]>("emailReporting.reports")!);
        // With no legacy mailing settings, SSL comes out enabled and the report list is empty.
        Assert.True(plain.Get<bool>("email.sslEnabled"));
        // The device name is the host of the server URL without the port. Text that is not a URL
        // is returned unchanged.
        Assert.Equal("time.example.com", plain.Get<string>("environment.deviceName"));
        Assert.Equal("not a url", MigrateFromLegacyToGlobalAppSettingsExtensions.GetDeviceNameFromUrl("not a url"));

        var other = Migrate(new ServerSettings { UseDecimalHourFormat = true, MailingSettings = new() { FromMail = "", FromMailAddress = "", PredefinedSmtpProviderId = PredefinedSmtpProviderDic.Custom } });
        Assert.Equal(DisplayHourFormat.Hour12, other.Get<DisplayHourFormat>("display.hourFormat"));
        Assert.Equal(TimeSpanFormat.DecimalHours, other.Get<TimeSpanFormat>("display.statisticsTimeSpanFormat"));
        // Empty legacy sender values clear the stored ones, and the custom provider maps to no
        // provider id.
        Assert.Null(other.Get<string>("email.fromAddress"));
        Assert.Null(other.Get<string>("email.fromDisplayName"));
        Assert.Null(other.Get<string>("email.smtpProviderId"));
        Assert.Empty(other.Get<EmailReportStateSettings[]>("emailReportingState.reports")!);

        // A named legacy provider id is kept as it is.
        Assert.Equal("Gmail", Migrate(new ServerSettings { MailingSettings = new() { PredefinedSmtpProviderId = "Gmail" } }).Get<string>("email.smtpProviderId"));
    }

    [Fact]
    public void MigratedReportStateIsReadWithTheLegacyLocalSendTimesAsLastScheduledAndSent()
    {
        // Legacy send times are local times. The one value becomes both the last scheduled and the
        // last sent time, read back as its UTC equivalent.
        var lastSend = new DateTime(2025, 6, 1, 8, 0, 2);
        var (_, state) = MailReportSettingsHelper.ToSaveFormat(new LegacyEmailReportWithStateDocument { Id = "r", MonthlyLastSend = lastSend });
        var read = Assert.Single(new DynamicSettings(null).Update("emailReportingState.reports", new[] { state }).Get<EmailReportStateSettings[]>("emailReportingState.reports")!);

        Assert.Equal(new EmailReportStateSettings("r", MonthlyLastScheduledUtcTime: (DateTimeSeconds)lastSend, MonthlyLastSentUtcTime: (DateTimeSeconds)lastSend), read);
        Assert.Equal(lastSend.ToUniversalTime(), (DateTime)read.MonthlyLastSentUtcTime!.Value);
    }

    [Fact]
    public async Task OnPremisesTheRegisteredHashedKeyProviderGivesNoKeyWithOrWithoutALicenceStatus()
    {
        using var server = new TestServer();
        await InsertDocumentAsync(server, "a", "2025-03-04 10:00:00");
        // On premises the hashed provider is registered and gives no key, and a licence set to
        // None changes nothing.
        var provider = Assert.IsType<HashedWebCatApiKeyProvider>(server.Services.GetRequiredService<IWebCatApiKeyProvider>());
        Assert.Null(await provider.GetApiKeyAsync());

        using (var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
        {
            updater.SetClientSettings(updater.GetClientSettings() with { Global = "{\"Licensing\":{\"license\":\"None\"}}" });
            await updater.CommitAsync(CancellationToken.None);
        }

        Assert.Same(CurrentUser.NoneKeySelected, server.Container.Resolve<LicenseStatusService>().GetStatus());
        Assert.Null(await provider.GetApiKeyAsync());
    }

    [Fact]
    public async Task DocumentVersionIsTheSignedEarliestUpdateDayOfTheDocumentsOfType1LoadedOnce()
    {
        using var server = new TestServer();
        var registered = server.Container.Resolve<DocumentVersionProvider>();
        // The registered provider loads once: it stays null after documents are inserted.
        Assert.Null(await registered.GetVersionAsync());

        await InsertDocumentAsync(server, "a", "2025-03-04 10:00:00");
        await InsertDocumentAsync(server, "b", "2025-03-02 23:59:59");
        Assert.Null(await registered.GetVersionAsync());

        // A fresh provider sees them. The version is the Base64 of the Int32 day number of the
        // earliest update (2 March, at 23:59:59), a dot, then HMAC-SHA256 of those bytes keyed
        // with "analysis".
        var parts = (await new DocumentVersionProvider(server.Container.Resolve<DocumentDatabase>()).GetVersionAsync())!.Split('.');
        var day = Convert.FromBase64String(parts[0]);
        Assert.Equal(new DateOnly(2025, 3, 2).DayNumber, BitConverter.ToInt32(day));
        Assert.Equal(HMACSHA256.HashData("analysis"u8, day), Convert.FromBase64String(parts[1]));
    }

    [Fact]
    public async Task CloudKeyProviderReadsTheKeySettingAndRereadsItAfterASettingsChange()
    {
        using var server = new TestServer();
        // A new provider with no key set gives null, and it rereads the key after the commit.
        using var provider = new CloudWebCatApiKeyProvider(server.AppSettings, NullLogger<CloudWebCatApiKeyProvider>.Instance);
        Assert.Null(await provider.GetApiKeyAsync());

        using var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
        updater.Set("automaticCategoryAssignment.apiKey", "key-1");
        await updater.CommitAsync(CancellationToken.None);

        Assert.Equal("key-1", await provider.GetApiKeyAsync());
    }

    [Fact]
    public async Task WithTheJsonConsoleArgumentTheStartWritesConsoleLinesAsJsonObjects()
    {
        TestServer.UseTestKeyMaterial();
        var dataDir = Path.Combine(Path.GetTempPath(), "server-tests", Guid.NewGuid().ToString("N"));
        // Starts the built server as a separate process on a system-chosen port.
        using var process = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Server.dll"), "--json-console", "--url", "http://127.0.0.1:0", "--data", dataDir]) { RedirectStandardOutput = true })!;
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
            string? line;
            // Skips plain output lines up to the first JSON object.
            while ((line = await process.StandardOutput.ReadLineAsync(timeout.Token)) != null && !line.StartsWith('{'))
            {
            }

            var entry = JsonDocument.Parse(line!).RootElement;
            Assert.Equal("Info", entry.GetProperty("Type").GetString());
            Assert.StartsWith("Listening on http://127.0.0.1:", entry.GetProperty("Data").GetString());
        }
        finally
        {
            // Kills the whole process tree and waits for it to exit before the data directory is
            // deleted.
            process.Kill(true);
            await process.WaitForExitAsync();
            Directory.Delete(dataDir, true);
        }
    }

    private static async Task InsertDocumentAsync(TestServer server, string id, string updatedUtcTime)
    {
        await using var connection = await server.Container.Resolve<DatabaseConnectionProvider>().GetOpenConnectionAsync(CancellationToken.None);
        // Inserts a document of type '1' with the given update time.
        await connection.ExecuteAsync("INSERT INTO Document VALUES ('1', @id, '{}', @updatedUtcTime)", new { id, updatedUtcTime });
    }
}
