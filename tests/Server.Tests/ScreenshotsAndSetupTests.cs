using System.Net;
using System.Text;
using Autofac;
using Dapper;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Database;

namespace Server.Tests;

/// <summary>
/// Each test gets its own server, disposed afterwards.
/// </summary>
public class ScreenshotsAndSetupTests : IDisposable
{
    private readonly TestServer _server = new();

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task ScreenshotSettingsAreSavedAndReadBackAndDisablingKeepsTheRest()
    {
        using var admin = await AdminAsync();
        await PostOkAsync(admin, "ui-api/screenshotsSettings?screenshotsEnabled=true&path=/srv/shots&isPathDefault=false&daysLimitValue=30");
        Assert.Equal("{\"enabled\":true,\"dir\":\"/srv/shots\",\"keepDays\":30}", await admin.GetStringAsync("ui-api/screenshotsSettings"));

        // Disabling keeps the stored directory and retention days.
        await PostOkAsync(admin, "ui-api/screenshotsSettings?screenshotsEnabled=false&path=&isPathDefault=true");
        Assert.Equal("{\"enabled\":false,\"dir\":\"/srv/shots\",\"keepDays\":30}", await admin.GetStringAsync("ui-api/screenshotsSettings"));

        // With isPathDefault=true the given path is ignored, and the directory and retention days
        // are cleared.
        await PostOkAsync(admin, "ui-api/screenshotsSettings?screenshotsEnabled=true&path=/ignored&isPathDefault=true");
        Assert.Equal("{\"enabled\":true,\"dir\":null,\"keepDays\":null}", await admin.GetStringAsync("ui-api/screenshotsSettings"));
    }

    [Fact]
    public async Task UnderOpenIdConnectScreenshotSettingsShowOnlyEnabledAndAreNotSaved()
    {
        using var admin = await AdminAsync();
        await PostOkAsync(admin, "ui-api/screenshotsSettings?screenshotsEnabled=true&path=/srv/shots&isPathDefault=false&daysLimitValue=30");
        // Under OpenIdConnect, GET shows only the enabled flag, and the POST below changes
        // nothing: enabled stays true.
        await SetAsync(u => u.Set("authentication.type", "OpenIdConnect"));

        await PostOkAsync(admin, "ui-api/screenshotsSettings?screenshotsEnabled=false&path=&isPathDefault=true");
        Assert.Equal("{\"enabled\":true,\"dir\":null,\"keepDays\":null}", await admin.GetStringAsync("ui-api/screenshotsSettings"));
    }

    [Fact]
    public async Task SetupAndScreenshotSettingsRefuseUsersWithoutTheOperation()
    {
        // A ManicTime-role user lacks the operation, so every setup and screenshot endpoint
        // answers 403, including checkUser and the reset request.
        await _server.AddUserAsync("alice", "ManicTime");
        using var alice = _server.Client("alice");
        Assert.Equal(HttpStatusCode.Forbidden, (await alice.GetAsync("ui-api/screenshotsSettings")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await alice.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await alice.GetAsync("ui-api/setup")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await alice.PostAsync("ui-api/setup", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await alice.GetAsync("ui-api/setup/checkUser?clientUsername=alice&updateClientPassword=false")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await alice.PostAsync("ui-api/requests/ResetDeploymentFileSettingsToDefaultsRequest", Json("{}"))).StatusCode);
    }

    [Fact]
    public async Task SetupGetShowsTheStoredSettingsWithThePasswordProtected()
    {
        using var admin = await AdminAsync();
        var stored = await StoreDeploymentAsync("secret");

        var shown = JObject.Parse(await admin.GetStringAsync("ui-api/setup"))["server"]!["password"]!.ToString();

        // The password is shown in another protected form than the stored one. Decrypting it gives
        // back the stored value.
        Assert.NotEqual(stored, shown);
        Assert.Equal(stored, TripleDesCipher.Decrypt(shown));
    }

    [Fact]
    public async Task SetupPostDownloadsTheTrackerSettingsFileWithTheServerUrl()
    {
        using var admin = await AdminAsync();
        var stored = await StoreDeploymentAsync("secret");

        var response = await admin.PostAsync("ui-api/setup", null);

        Assert.Equal("attachment; filename=ManicTimeTrackerSettings.json", response.Content.Headers.ContentDisposition!.ToString());
        var file = JObject.Parse(await response.Content.ReadAsStringAsync());
        // The file carries the server's own URL without a trailing slash, the stored password, and
        // an override set to forbid.
        Assert.Equal(_server.Url.TrimEnd('/'), file["server"]!["url"]!.ToString());
        Assert.Equal(stored, file["server"]!["password"]!.ToString());
        Assert.Equal("forbid", file["_override"]!.ToString());
    }

    [Fact]
    public async Task CheckUserAnswersValidLockedOrInvalid()
    {
        using var admin = await AdminAsync();
        await _server.AddUserAsync("alice", "ManicTime");
        await _server.AddUserAsync("bob", "ManicTime");
        await using (var connection = await _server.Container.Resolve<DatabaseConnectionProvider>().GetOpenConnectionAsync(CancellationToken.None))
        {
            // A lock secret makes bob count as locked.
            await connection.ExecuteAsync("UPDATE [User] SET LockSecret = 'locked' WHERE UserKey = 'bob'");
        }

        async Task<string> Check(string username) => await admin.GetStringAsync($"ui-api/setup/checkUser?clientUsername={Uri.EscapeDataString(username)}&updateClientPassword=false");
        // Usernames match regardless of case. The admin account, an unknown name and an empty name
        // all answer Invalid.
        Assert.Equal("\"Valid\"", await Check("Alice"));
        Assert.Equal("\"Locked\"", await Check("bob"));
        Assert.Equal("\"Invalid\"", await Check("nobody"));
        Assert.Equal("\"Invalid\"", await Check("admin"));
        Assert.Equal("\"Invalid\"", await Check(""));

        await StoreDeploymentAsync("secret");
        // Under Windows authentication, neither the plain nor the domain-qualified name is valid.
        await SetAsync(u => u.Set("authentication.type", "Windows"));
        Assert.Equal("\"Invalid\"", await Check("alice"));
        Assert.Equal("\"Invalid\"", await Check("CORP\\alice"));
    }

    [Fact]
    public async Task ResetDeploymentRequestClearsTheStoredSettings()
    {
        using var admin = await AdminAsync();
        await StoreDeploymentAsync("secret");

        await PostOkAsync(admin, "ui-api/requests/ResetDeploymentFileSettingsToDefaultsRequest", Json("{}"));

        // Once reset, the setup GET has nothing to return and answers 204.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.GetAsync("ui-api/setup")).StatusCode);
    }

    [Fact]
    public void YeaProtectsAndUnprotectsThePasswordInPlace()
    {
        // Protecting needs key material.
        TestServer.UseTestKeyMaterial();
        var file = new DeploymentFileDto { Server = new ClientSettingsServerDto { Url = "http://host", Password = "secret" } };

        // true protects the password in place and false restores it, leaving the URL untouched. A
        // null file and a missing password are both accepted.
        DeploymentFilePassword.Protect(file, true);
        Assert.NotEqual("secret", file.Server.Password);
        Assert.Equal("http://host", file.Server.Url);
        DeploymentFilePassword.Protect(file, false);
        Assert.Equal("secret", file.Server.Password);

        DeploymentFilePassword.Protect(null, true);
        var noPassword = new DeploymentFileDto { Server = new ClientSettingsServerDto() };
        DeploymentFilePassword.Protect(noPassword, false);
        Assert.Null(noPassword.Server.Password);
    }

    private async Task<HttpClient> AdminAsync()
    {
        await _server.AddUserAsync("admin");
        return _server.Client("admin");
    }

    private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    private static async Task PostOkAsync(HttpClient client, string url, HttpContent? content = null)
    {
        var response = await client.PostAsync(url, content);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    private async Task SetAsync(Action<IGlobalAppSettingsUpdater> change)
    {
        using var updater = await _server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
        change(updater);
        await updater.CommitAsync(CancellationToken.None);
    }

    /// <summary>
    /// Stores a deployment file as the settings hold it: with the password protected.
    /// </summary>
    private async Task<string> StoreDeploymentAsync(string password)
    {
        var stored = TripleDesCipher.Encrypt(password);
        await SetAsync(u => u.SetDeploymentContent(new DeploymentFileDto { Server = new ClientSettingsServerDto { Password = stored } }));
        return stored;
    }
}
