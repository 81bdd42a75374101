namespace Oblatix.ManicTime.Server.Properties;

/// <summary>
/// The server's fixed values. UserLimit is not a setting: it is the seat count of the licence in
/// force, and without one in force there are no licensed seats. Default is made when the server's
/// container is built.
/// </summary>
internal class Settings(LicenseStatusService licenseStatusService)
{
    public static Settings Default { get; set; } = null!;

    public int UserLimit => licenseStatusService.GetStatus()?.Details.SeatCount ?? 0;
}
