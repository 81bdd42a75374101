using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Autofac;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Server.Tests;

public sealed class LicenseTests : IDisposable
{
    private readonly TestServer _server = new();

    public void Dispose() => _server.Dispose();

    private async Task<HttpClient> AdminAsync()
    {
        // Each test calls this once, because it adds the admin.
        await _server.AddUserAsync("admin");
        return _server.Client("admin");
    }

    private static Task<HttpResponseMessage> PostAsync(HttpClient client, string licenseType, string? name = null, string? key = null)
    {
        return client.PostAsJsonAsync("ui-api/license", new { licenseType, licenseName = name, licenseKey = key });
    }

    private static async Task<string?> GetLicenseTypeAsync(HttpClient client)
    {
        var response = await client.GetAsync("ui-api/license");
        // NoContent, meaning no license or a non-admin caller, reads as null.
        return response.StatusCode == HttpStatusCode.NoContent ? null : (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("licenseType").GetString();
    }

    [Fact]
    public async Task GetAnswersNothingWhileNoLicenceIsStoredAndNothingToANonAdmin()
    {
        var admin = await AdminAsync();
        Assert.Equal(HttpStatusCode.NoContent, (await admin.GetAsync("ui-api/license")).StatusCode);

        await _server.AddUserAsync("bob", "Regular");
        await PostAsync(admin, "trial");
        // A non-admin gets NoContent even when a trial is stored.
        Assert.Equal(HttpStatusCode.NoContent, (await _server.Client("bob").GetAsync("ui-api/license")).StatusCode);
    }

    [Fact]
    public async Task CheckAnswersInvalidForAMadeUpKey()
    {
        // The name and key are sent with spaces around them. A made-up key is answered with 200
        // and "Invalid", not with an error status.
        var result = await (await AdminAsync()).GetFromJsonAsync<JsonElement>("ui-api/license/check?licenseName= Acme &licenseKey= ABCD-1234-EFGH ");

        Assert.Equal("Invalid", result.GetProperty("errorMessage").GetString());
    }

    [Fact]
    public async Task PostedTrialIsReadBackAsTheTrialWithNoSeats()
    {
        var admin = await AdminAsync();

        Assert.Equal(HttpStatusCode.OK, (await PostAsync(admin, "trial")).StatusCode);

        var license = await admin.GetFromJsonAsync<JsonElement>("ui-api/license");
        Assert.Equal("trial", license.GetProperty("licenseType").GetString());
        Assert.Equal(0, license.GetProperty("quantity").GetInt32());
        // A trial has no seats and no key.
        Assert.Equal(JsonValueKind.Null, license.GetProperty("licenseKey").ValueKind);
    }

    [Fact]
    public async Task PostChangesNothingForARefusedKeyAnUnknownTypeOrANonAdmin()
    {
        var admin = await AdminAsync();
        await _server.AddUserAsync("bob", "Regular");
        await PostAsync(admin, "trial");

        // Type "license" with a key that fails the check: 400, and the trial is kept.
        var refused = await PostAsync(admin, "license", "Acme", "ABCD-1234-EFGH");
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("The license key is not valid.", await refused.Content.ReadAsStringAsync());
        Assert.Equal("trial", await GetLicenseTypeAsync(admin));

        // An unknown type answers OK yet changes nothing.
        Assert.Equal(HttpStatusCode.OK, (await PostAsync(admin, "commercial", "Acme", "ABCD-1234-EFGH")).StatusCode);
        Assert.Equal("trial", await GetLicenseTypeAsync(admin));

        // A non-admin is refused before the key is looked at, and the trial is kept.
        Assert.Equal(HttpStatusCode.Forbidden, (await PostAsync(_server.Client("bob"), "license", "Acme", "ABCD")).StatusCode);
        Assert.Equal("trial", await GetLicenseTypeAsync(admin));
    }

    [Fact]
    public void LicenseKeyIsFormattedAndParsedBack()
    {
        // Create trims both parts, and Format joins them with ';'.
        var key = LicenseKey.Create(" Acme ", " ABCD-1234 ");
        Assert.Equal("Acme;ABCD-1234", key.Format());
        Assert.Equal(key, LicenseKey.Parse(key.Format()));
        // The empty key is "None" both ways. A blank key formats as empty text, and blank text
        // parses to null. Text without ';' throws.
        Assert.Equal("None", LicenseKey.Empty.Format());
        Assert.Equal(LicenseKey.Empty, LicenseKey.Parse("None"));
        Assert.Equal("", LicenseKey.Create("Acme", " ").Format());
        Assert.Null(LicenseKey.Parse(" "));
        Assert.Throws<IndexOutOfRangeException>(() => LicenseKey.Parse("Acme"));
    }

    [Fact]
    public async Task StatusComesFromTheStoredKeyAndAStoredKeyMustPassTheCheck()
    {
        var status = _server.Container.Resolve<LicenseStatusService>();

        await StoreAsync("None");
        // "None" gives the NoneKeySelected status itself, the same instance.
        Assert.Same(CurrentUser.NoneKeySelected, status.GetStatus());

        await StoreAsync("Acme;ABCD-1234");
        // A made-up key gives a null status, not NoneKeySelected.
        Assert.Null(status.GetStatus());
    }

    private async Task StoreAsync(string license)
    {
        using var updater = await _server.AppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
        // The license text goes into the Licensing section of the global client settings, where
        // the status is read from.
        var global = new DynamicSettings(null).Update(nameof(ClientSettingsDto.Licensing), new ClientSettingsLicensingDto { License = license });
        updater.SetClientSettings(updater.GetClientSettings() with { Global = global.Serialize() });
        await updater.CommitAsync(CancellationToken.None);
    }
}
