using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Server.Shell;

// Usage: Server [--url http://127.0.0.1:8080] [--data <data folder>] [--json-console]
var appTime = Stopwatch.StartNew();
var startupArguments = ServerStartupArguments.Parse(args);
// Chosen before anything is written to the console.
if (startupArguments.JsonConsole)
{
    ConsoleWriter.Output = new JsonSerializedConsoleWriterOutput();
}

KeyMaterialLoader.LoadKey();
KeyMaterialLoader.LoadIv();

var appSettings = new GlobalAppSettings(startupArguments.DataDir);
var fileLoggerWriter = new FileLoggerWriter(appSettings.GetSnapshot().LogsDir());
ApplicationLog.Writer = fileLoggerWriter;
var controller = new WebHostController(appSettings, fileLoggerWriter, () => appTime.Elapsed);

// When run as a Windows service, the service host starts the web host, so Initialize does not
// start it.
if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
{
    controller.Initialize<Startup>(startupArguments, [], start: false);
    ServiceBase.Run(new WebHostService(controller));
}
else
{
    using var stopRequested = new ManualResetEventSlim();
    using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnStopSignal);
    using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnStopSignal);

    var url = controller.Initialize<Startup>(startupArguments, [], start: true);
    ConsoleWriter.Info("Listening on " + url);
    // Blocks until SIGINT or SIGTERM arrives.
    stopRequested.Wait();
    controller.Stop("Stop signal received");

    void OnStopSignal(PosixSignalContext context)
    {
        // Setting Cancel keeps the runtime from ending the process, so that Stop and Shutdown
        // below still run.
        context.Cancel = true;
        stopRequested.Set();
    }
}

// Runs after either path returns.
controller.Shutdown();
