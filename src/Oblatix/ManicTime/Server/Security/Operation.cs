namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// What a signed-in user may be allowed to do on the server.
/// </summary>
public enum Operation
{
    EditSettings,
    CreateSetup,
    EditScreenshotsSettings,
    EditEmailReportsSettings,
    EditTimelines,
    ViewUsers
}
