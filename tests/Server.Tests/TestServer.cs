using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Dapper;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Users;
using Server.Shell;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests;

/// <summary>
/// The server started as the program starts it, on a free loopback port with a new data folder and
/// random key material.
/// </summary>
public sealed class TestServer : IDisposable
{
    /// <summary>
    /// Runs once per test process, before the first use of any static member. The variables must be
    /// set before the loaders run, since the loaders read them. Each run therefore gets fresh
    /// random key material, and anything encrypted in one run is unreadable in the next.
    /// </summary>
    static TestServer()
    {
        Environment.SetEnvironmentVariable("SERVER_TRIPLE_DES_KEY", Convert.ToBase64String(RandomNumberGenerator.GetBytes(18)));
        Environment.SetEnvironmentVariable("SERVER_TRIPLE_DES_IV", Convert.ToBase64String(RandomNumberGenerator.GetBytes(6)));
        Environment.SetEnvironmentVariable("SERVER_AES_KEY", Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        Environment.SetEnvironmentVariable("SERVER_AES_IV", Convert.ToBase64String(RandomNumberGenerator.GetBytes(16)));
        KeyMaterialLoader.LoadKey();
        KeyMaterialLoader.LoadIv();
    }

    /// <summary>
    /// Makes sure the random key material is loaded (by the static constructor).
    /// </summary>
    public static void UseTestKeyMaterial()
    {
    }

    /// <summary>
    /// True only when this instance created the data folder. A folder passed in by the caller is
    /// left on disk after disposal.
    /// </summary>
    private readonly bool _ownsDataDir;

    public TestServer(string? dataDir = null)
    {
        _ownsDataDir = dataDir == null;
        // Format "N" gives 32 hex digits with no dashes, so every server gets its own folder under
        // the shared temp root.
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "server-tests", Guid.NewGuid().ToString("N"));
        AppSettings = new GlobalAppSettings(DataDir);
        Controller = new WebHostController(AppSettings, new FileLoggerWriter(AppSettings.GetSnapshot().LogsDir()), () => TimeSpan.Zero);
        // Port 0 lets the OS choose a free port. The returned Url is used as the client base
        // address.
        Url = Controller.Initialize<Startup>(new ServerStartupArguments { Url = "http://127.0.0.1:0", DataDir = DataDir }, [], start: true);
        // Reads a private field through reflection. If the field is renamed, GetField returns null
        // and this throws NullReferenceException.
        Services = (IServiceProvider)typeof(WebHostController).GetField("_serviceProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(Controller)!;
    }

    public string DataDir { get; }

    public GlobalAppSettings AppSettings { get; }

    public WebHostController Controller { get; }

    public string Url { get; }

    /// <summary>
    /// The server's Autofac container.
    /// </summary>
    public IServiceProvider Services { get; }

    /// <summary>
    /// Assumes the server's provider is Autofac's. Any other provider makes this cast throw.
    /// </summary>
    public IContainer Container => (IContainer)((AutofacServiceProvider)Services).LifetimeScope;

    /// <summary>
    /// A client signed in as the given user, or anonymous.
    /// </summary>
    public HttpClient Client(string? username = null)
    {
        var client = new HttpClient { BaseAddress = new Uri(Url) };
        if (username != null)
        {
            // The Basic credentials are the username followed by an empty password, e.g. "ann"
            // encodes "ann:".
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":")));
        }

        return client;
    }

    public async Task<ServerUser> AddUserAsync(string username, string userType = UserType.Admin)
    {
        await using var connection = await Container.Resolve<DatabaseConnectionProvider>().GetOpenConnectionAsync(CancellationToken.None);
        // The UserKey is the lowercased username, and the DisplayName repeats the username.
        // RETURNING * reads the new row back, including the generated UserId.
        return await connection.QuerySingleAsync<ServerUser>(
            "INSERT INTO [User] (UserType, UserKey, Username, DisplayName) VALUES (@userType, @key, @username, @username) RETURNING *",
            new { userType, key = username.ToLowerInvariant(), username });
    }

    public void Dispose()
    {
        // The server is stopped before its folder is deleted, so it no longer writes logs or data
        // there.
        Controller.Stop("Test finished");
        if (_ownsDataDir)
        {
            Directory.Delete(DataDir, true);
        }
    }
}
